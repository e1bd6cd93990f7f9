using System;
using System.Threading;
using Npgsql;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// The local PostgreSQL test database (.ci/run creates it and the ODBC DSN "cynotor_test").
    /// </summary>
    public static class Db
        {
        public const string Dsn = "cynotor_test";
        public const string User = "cynotor";
        public const string Password = "cynotor";
        public const string Server = "127.0.0.1/cynotor_test";
        public const string Npgsql = "Host=127.0.0.1;Database=cynotor_test;Username=cynotor;Password=cynotor;Pooling=false";

        /// <summary>Runs SQL straight on the server, for setting up and checking tables.</summary>
        public static object Sql(string sql)
            {
            using (var connection = new NpgsqlConnection(Npgsql))
                {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar();
                }
            }

        public static void Wait(WaitHandle handle, string what)
            {
            Assert.True(handle.WaitOne(20000), "timed out waiting for " + what);
            }
        }
    }
