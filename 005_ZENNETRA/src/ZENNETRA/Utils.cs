using System;
using System.Collections.Generic;
using System.Windows.Threading;
using static ZENNETRA.Data.MachineFolder;

namespace ZENNETRA
{
    static class Utils
    {
        /// <summary>
        /// This returns each substring that occurs in theString, ignoring case, with no duplicates
        /// and in the order of substrings. Results are lowercased, so "Foo" and "foo" produce one
        /// entry.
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
        /// This works like UniqueSubstrings but matches against any string in theStrings, and each
        /// substring is added at most once.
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
        /// Only direct subtags are appended. For example, value "A" with subtags "x" and "y" gives
        /// "A (x) (y)".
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
        /// <summary>
        /// The value after the first colon of the first line starting with selector in a pasted fault
        /// report, without spaces and "[M]" (outside MainWindow, so it runs without WPF).
        /// </summary>
        internal static string readFcr(string str, string selector)
        {
            // We hebben minimaal 30 karakters nodig
            if (str.Length < 30)
                return "";

            // Carriage returns are dropped so that splitting on newline alone works for both
            // Windows and Unix line endings.
            str = str.Replace("\r", "");

            string[] arr = str.Split('\n');
            string main_system_name = "";
            // Scans the lines in order and stops at the first one that starts with the selector,
            // so only the first matching line counts; the value is whatever follows its first
            // colon.
            for (int i = 0; i <= arr.GetUpperBound(0); i++)
            {
                if (arr[i].IndexOf(selector) == 0)
                {
                    main_system_name = arr[i].Split(new char[] { ':' })[1].TrimStart(new char[] { ' ' });
                    break;
                }
            }

            // All spaces and the "[M]" marker are removed, so "Main System : AB 12[M]" yields
            // "AB12" before the caller upper-cases it.
            main_system_name = main_system_name.Replace(" ", "");
            main_system_name = main_system_name.Replace("[M]", "");

            return main_system_name;
        }
    }
}
