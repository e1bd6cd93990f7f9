/*
 * Static helpers for tag text. Two of them report which of a set of substrings occur, ignoring
 * case, either in one string or in any string of a list. The third formats a tag's value followed
 * by its direct subtags.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using static ZENNETRA.Data.MachineFolder;

namespace ZENNETRA
{
    static class Utils
    {
        /// <summary>
        /// Returns each matching substring once, lower-cased, in the order of substrings;
        /// "Web-SQL01" with {"sql","SQL","web"} gives ["sql","web"], because the second "sql" is
        /// already in the result.
        /// </summary>
        public static List<String> UniqueSubstrings(String theString, String[] substrings)
        {
            List<String> returnList = new List<string>();

            foreach (String substring in substrings)
            {
                if (theString.ToLower().Contains(substring.ToLower()) && !returnList.Contains(substring.ToLower()))
                {
                    returnList.Add(substring.ToLower());
                }
            }
            return returnList;
        }
        /// <summary>
        /// Same rule across a list: a substring is added once if any string in theStrings contains
        /// it.
        /// </summary>
        public static List<String> UniqueSubstringsFromList(List<String> theStrings, String[] substrings)
        {
            List<String> returnList = new List<string>();

            foreach (String substring in substrings)
            {
                foreach (String t in theStrings)
                {
                    if (t.ToLower().Contains(substring.ToLower()) && !returnList.Contains(substring.ToLower()))
                    {
                        returnList.Add(substring.ToLower());
                    }
                }
            }
            return returnList;
        }
        /// <summary>
        /// Adds only one level of subtags: value A with subtags B and C gives "A (B) (C)".
        /// </summary>
        public static String GetTagValueWithSubtags(Tag thetag)
        {
            String returnstring = thetag.Value;
            foreach (Tag t in thetag.Tags)
            {
                returnstring += " (" + t.Value + ")";
            }
            return returnstring;
        }
    }
}
