/*
 * Compares strings in natural order, treating runs of digits as numbers so that "file2" sorts
 * before "file10". Compare walks both strings in step: letters compare case-insensitively, and
 * other non-digit characters compare by code. Where both sides hold a digit, CompareNum compares
 * the whole runs and moves both indices to each run's last digit. ScanNumEnd supplies where a run
 * ends and where its leading zeros stop. Only the sign of a result is meaningful, since character
 * comparisons return raw CompareTo values.
 */
using System;

namespace ns
{
    public static class StringLogicalComparer
    {
        public static int Compare(string s1, string s2)
        {
            // Null sorts before everything, including an empty string; an empty string sorts
            // before any non-empty one.
            if (s1 == null && s2 == null)
            {
                return 0;
            }

            if (s1 == null)
            {
                return -1;
            }

            if (s2 == null)
            {
                return 1;
            }

            if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
            {
                return 0;
            }

            if (s1.Equals(string.Empty))
            {
                return -1;
            }

            if (s2.Equals(string.Empty))
            {
                return 1;
            }

            // A string starting with neither a letter nor a digit sorts first regardless of what
            // follows, e.g. "_b" before "a".
            bool s1Char = char.IsLetterOrDigit(s1, 0);
            bool s2Char = char.IsLetterOrDigit(s2, 0);

            if (s1Char && !s2Char)
            {
                return 1;
            }

            if (!s1Char & s2Char)
            {
                return -1;
            }

            int start1 = 0;
            int start2 = 0;

            do
            {
                bool s1Num = char.IsDigit(s1, start1);
                bool s2Num = char.IsDigit(s2, start2);


                if (!s1Num && !s2Num)
                {
                    bool ch1 = char.IsLetter(s1, start1);
                    bool ch2 = char.IsLetter(s2, start2);
                    // Two letters compare ignoring case, so "a" against "B" gives a negative
                    // result; two symbols compare by code. A symbol against a letter puts the
                    // symbol first.
                    if ((ch1 & ch2) || (!ch1 && !ch2))
                    {
                        int thisCriterion;
                        if (ch1 & ch2)
                        {
                            thisCriterion = char.ToLower(s1[start1]).CompareTo(char.ToLower(s2[start2]));
                        }
                        else
                        {
                            thisCriterion = s1[start1].CompareTo(s2[start2]);
                        }
                        if (thisCriterion != 0)
                        {
                            return thisCriterion;
                        }
                    }
                    else
                    {
                        if (!ch1 && ch2)
                        {
                            return -1;
                        }
                        else
                        {
                            if (ch1 && !ch2)
                            {
                                return 1;
                            }
                        }
                    }
                }
                else
                {
                    if (s1Num & s2Num)
                    {
                        int thisCriterion = CompareNum(s1, ref start1, s2, ref start2);


                        if (thisCriterion != 0)
                        {
                            return thisCriterion;
                        }
                    }
                    else
                    {
                        // A digit against a non-digit puts the digit side first, e.g. "a1" before
                        // "ab".
                        if (s1Num)
                        {
                            return -1;
                        }
                        else
                        {
                            if (s2Num)
                            {
                                return 1;
                            }
                        }
                    }
                }

                start1++;
                start2++;

                // Strings that end together are equal; a string that runs out first is a prefix
                // and sorts first, e.g. "ab" before "abc".
                if (start1 >= s1.Length && start2 >= s2.Length)
                {
                    return 0;
                }

                if (start1 >= s1.Length)
                {
                    return -1;
                }
            } while (start2 < s2.Length);

            // The loop exits here only when s2 ran out while s1 still has characters.
            return 1;
        }

        /// <summary>
        /// Orders digit runs by significant length, then digit by digit, then puts the run with
        /// more leading zeros first. "12" against "9" gives 1, two significant digits against one.
        /// "007" against "7" ties on digits; its run length of 3 beats 1, giving -1.
        /// </summary>
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            int nzStart1 = i1, nzStart2 = i2;
            int end1 = i1, end2 = i2;

            ScanNumEnd(s1, i1, ref end1, ref nzStart1);
            ScanNumEnd(s2, i2, ref end2, ref nzStart2);

            int start1Orig = i1;
            i1 = end1 - 1;

            int start2Orig = i2;
            i2 = end2 - 1;
            int nzLength1 = end1 - nzStart1;
            int nzLength2 = end2 - nzStart2;

            if (nzLength1 < nzLength2)
            {
                return -1;
            }
            else
            {
                if (nzLength1 > nzLength2)
                {
                    return 1;
                }
            }

            int i, j;
            // The significant lengths are equal here, so j stays inside s2's run, and comparing
            // digit characters matches comparing their values. An all-zero run has no significant
            // digits and skips the loop.
            for (i = nzStart1, j = nzStart2; i <= i1; i++, j++)
            {
                int result = s1[i].CompareTo(s2[j]);
                if (result != 0)
                {
                    return result;
                }
            }

            int length1 = end1 - start1Orig;
            int length2 = end2 - start2Orig;

            if (length1 == length2)
            {
                return 0;
            }
            else
            {
                if (length1 > length2)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Scan the characters of s starting from start until there are no more digits.
        /// Report the last character that is a digit, and report the first character of 
        /// any leading zero sequence. 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="nzStart"></param>
        private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart)
        {
            // end comes back one past the final digit, and nzStart at the first digit after the
            // leading zeros: for "0045x" from 0, nzStart is 2 and end is 4. The break keeps
            // IsDigit from reading past the string.
            nzStart = start;
            end = start;

            bool countZeros = true;
            while (char.IsDigit(s, end))
            {
                // Only leading zeros move nzStart; the first non-zero digit stops counting, so the
                // zero in "405" stays significant.
                if (countZeros && s[end].Equals('0'))
                {
                    nzStart++;
                }
                else
                {
                    countZeros = false;
                }
                end++;
                if (end >= s.Length)
                {
                    break;
                }
            }
        }
    }
}
