/*
 * Highlights the custom search words in list item text by walking the WPF visual tree.
 * FindListViewItem descends from a root to each ListBoxItem, and HighlightText descends from there
 * to each TextBlock, rebuilding its inlines so that words matching the search get their own
 * coloured Run.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZENNETRA
{
    class Highlighting
    {
        /// <summary>
        /// An empty search does nothing, so earlier highlighting stays. A node is tested as a
        /// ListBoxItem only while looping over its children, so childless items are skipped, and
        /// the walk continues into an item's descendants.
        /// </summary>
        public static void FindListViewItem(DependencyObject obj, string _CustomTag)
        {
            if (_CustomTag.Length > 0)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    ListBoxItem lvItem = obj as ListBoxItem;
                    if (lvItem != null)
                    {
                        HighlightText(lvItem, _CustomTag);
                    }
                    FindListViewItem(VisualTreeHelper.GetChild(obj, i), _CustomTag);
                }
            }
        }

        private static void HighlightText(object itx, string _CustomTag)
        {
            if (itx != null)
            {
                if (itx is TextBlock)
                {
                    // Words keep their original case because the regex ignores case.
                    string[] split = _CustomTag.Split(' ');
                    // A search containing brackets, parentheses or plus signs is left
                    // unhighlighted, since those would change the regex.
                    if (!_CustomTag.Contains("[") &&
                        !_CustomTag.Contains("]") &&
                        !_CustomTag.Contains("(") &&
                        !_CustomTag.Contains(")") &&
                        !_CustomTag.Contains("+"))
                    {
                        string regex = "";
                        if (split.Length > 0)
                        {
                            // One capturing alternative per word; e.g. "web prod" gives
                            // (web)|(prod). Later empty words from repeated or trailing spaces are
                            // skipped.
                            regex = "(" + split[0] + ")";
                            for (int i = 1; i < split.Length; ++i)
                            {
                                if (split[i] != "")
                                {
                                    regex += "|(" + split[i] + ")";
                                }
                            }
                        }
                        // Other regex metacharacters can make the constructor throw before the
                        // text block is changed; the catch then leaves it as it was.
                        try
                        {
                            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
                            TextBlock textBlock = itx as TextBlock;
                            // An empty search rebuilds the inlines as one plain string, dropping
                            // earlier highlight runs.
                            if (_CustomTag.Length == 0)
                            {
                                string old = textBlock.Text;
                                textBlock.Inlines.Clear();
                                textBlock.Inlines.Add(old);
                            }
                            else
                            {
                                // Because the groups capture, Regex.Split returns the matched
                                // words as their own elements between the unmatched pieces.
                                string[] substrings = r.Split(textBlock.Text);
                                textBlock.Inlines.Clear();
                                foreach (var substring in substrings)
                                {
                                    // Each piece is retested, so only matched words get the fixed
                                    // highlight brush and the rest are added as plain text.
                                    if (r.Match(substring).Success)
                                    {
                                        Run runx = new Run(substring);
                                        var bc = new BrushConverter();
                                        runx.Background = bc.ConvertFromString(@"#B6FFF500") as SolidColorBrush;
                                        textBlock.Inlines.Add(runx);
                                    }
                                    else
                                    {
                                        textBlock.Inlines.Add(substring);
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                        }
                    }
                }
                else
                {
                    // Any node that is not a TextBlock is searched through its visual children.
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itx as DependencyObject); i++)
                    {
                        HighlightText(VisualTreeHelper.GetChild(itx as DependencyObject, i), _CustomTag);
                    }
                }
            }
        }
    }
}
