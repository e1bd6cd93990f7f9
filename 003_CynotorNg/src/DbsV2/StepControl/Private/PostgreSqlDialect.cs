using System.Text.RegularExpressions;
using Cynotor.Ng.DbsV2.ConnectionPool;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    /// <summary>
    /// Rewrites the T-SQL forms of the Query_SS_* statements for PostgreSQL: OUTPUT ... INTO becomes
    /// a data-modifying WITH, UPDATE ... OUTPUT becomes RETURNING, TOP (n) becomes LIMIT n and the
    /// table hints are dropped. Any other statement is returned unchanged.
    /// </summary>
    internal static class PostgreSqlDialect
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // insert into T (c) output list into T2 (c2) values (v)
        private static readonly Regex InsertOutputInto = new Regex(@"^insert into (\S+) (\([^)]*\)) output (.*) into (\S+) (\([^)]*\))\s*values (\(.*\))$", Options);
        // delete from T output list into T2 (c2) where condition
        private static readonly Regex DeleteOutputInto = new Regex(@"^delete from (\S+) output (.*) into (\S+) (\([^)]*\))\s*where (.*)$", Options);
        // ... update T set assignments output list where condition
        private static readonly Regex UpdateOutput = new Regex(@"^(.*)update (\S+) set (.*?) output (.*?) where (.*)$", Options);
        private static readonly Regex Top = new Regex(@"select top \((\d+)\) (.*?) order by ([^)]*)\)", Options);

        /// <summary>
        /// True when the pool or transaction runs on PostgreSQL.
        /// </summary>
        internal static bool IsPostgreSql(object poolOrTransaction)
        {
            return cynotor.ng.dbsV2.connectionpool.GetDatabaseType(poolOrTransaction) == DatabaseType.PostgreSQL;
        }

        internal static string FromTSql(string sql)
        {
            sql = sql.Replace(" with (rowlock,readpast)", string.Empty);
            sql = Top.Replace(sql, "select $2 order by $3 limit $1)");

            Match m = InsertOutputInto.Match(sql);
            if (m.Success)
                return string.Format("with inserted as (insert into {0} {1} values {2} returning *) insert into {3} {4} select {5} from inserted",
                                     m.Groups[1].Value, m.Groups[2].Value, m.Groups[6].Value, m.Groups[4].Value, m.Groups[5].Value, m.Groups[3].Value);

            m = DeleteOutputInto.Match(sql);
            if (m.Success)
                return string.Format("with deleted as (delete from {0} where {1} returning *) insert into {2} {3} select {4} from deleted",
                                     m.Groups[1].Value, m.Groups[5].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[2].Value);

            // The rows are taken only while still free, so two pickers that chose the same row
            // cannot both get it (T-SQL skips rows locked by the other picker instead).
            m = UpdateOutput.Match(sql);
            if (m.Success)
                return string.Format("{0}update {1} set {2} where ({3}) and inuse=0 returning {4}",
                                     m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[5].Value, m.Groups[4].Value.Replace("inserted.", string.Empty));

            return sql;
        }
    }
}
