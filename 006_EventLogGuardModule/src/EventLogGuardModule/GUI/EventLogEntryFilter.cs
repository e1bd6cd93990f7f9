using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EventLogGuardModule.GUI.ViewObjects;
using EventLogEntry = EventLogGuardModule.Portal.Sessions.GetEventLogEntries.EventLogEntry;

namespace EventLogGuardModule.GUI
{
    /// <summary>
    /// The filter of ShowEventsWindow's entry list, kept apart from the window so that it also runs without WPF; the
    /// window fills it from its controls for each entry.
    /// </summary>
    internal class EventLogEntryFilter
    {
        /// <summary>
        /// Splits a configured message into %...% wildcard tokens and the literal runs between
        /// them; the second alternative can also produce empty matches, which EntryMatches skips.
        /// </summary>
        private static readonly Regex MainSearchRegex = new Regex(@"(%(.+?)%)|(([^%](.*?))*)", RegexOptions.Compiled);

        /// <summary>The source chosen in the window; only its entries are shown.</summary>
        internal string SourceName;

        /// <summary>The configured source of that name, if any.</summary>
        internal ViewSource SelectedSource;

        /// <summary>true: only configured entries, false: only entries not configured, null: all.</summary>
        internal bool? Configured;

        /// <summary>"All Levels" or an entry type such as "Error".</summary>
        internal string Level = "All Levels";

        /// <summary>Comma-separated event IDs, included or excluded as IncludeEventIDs says.</summary>
        internal string EventIDs;

        internal bool IncludeEventIDs = true;

        /// <summary>Text the message must contain.</summary>
        internal string Message;

        /// <summary>
        /// Entries from other sources are always rejected. The checks then run in order (configured
        /// state, level, event ID list, message text), and each one only runs if the earlier ones
        /// passed.
        /// </summary>
        internal bool Accepts(EventLogEntry Entry)
        {
            if (Entry.SourceName == SourceName)
            {
                bool Accept = true; // Matches all entries from now on

                // An entry counts as configured only when the selected source has an event with
                // its ID, and one of that event's FCRs has the same entry type and a description
                // that matches the message through EntryMatches. Without a matching source, every
                // entry counts as not configured.
                if (Configured != null)
                {
                    bool Found = false;
                    if (SelectedSource != null)
                    {
                        ViewEvent ViewEvent = SelectedSource.Events.FirstOrDefault((ViewEvent a) => { return a.EventID == Entry.EventID; });
                        if (ViewEvent != null)
                        {
                            foreach (ViewEventFcr Fcr in ViewEvent.Fcrs)
                            {
                                if (Fcr.EventType == Entry.EntryType)
                                {
                                    Found = EntryMatches(Entry.EventID, Fcr.Description, Entry.Message);
                                    if (Found)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    Accept = (Configured == true) ? Found : !Found;
                }

                if (Accept)
                {
                    // The level is compared with the combo box text, so the item captions must
                    // stay the same as the EntryType strings.
                    Accept &= (Level == "All Levels") || (Entry.EntryType == Level);
                }

                if (Accept && !string.IsNullOrEmpty(EventIDs))
                {
                    // IDs are compared as exact strings, so "100, 200" does not match 200 because
                    // of the leading space. Empty items never match.
                    string[] EventIDList = EventIDs.Split(new char[] { ',' });
                    bool Found = false;
                    foreach (string EventID in EventIDList)
                    {
                        if (Entry.EventID.ToString() == EventID)
                        {
                            Found = true;
                            break;
                        }
                    }
                    Accept = IncludeEventIDs ? Found : !Found;
                }

                if (Accept)
                {
                    // Case-insensitive substring search; an empty box accepts everything.
                    Accept = string.IsNullOrEmpty(Message) || Entry.Message.ToLower().Contains(Message.ToLower());
                }

                return Accept;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Messages are matched after line breaks are folded into single spaces and each line is
        /// trimmed. Literal parts of the configured text must then appear in order,
        /// case-insensitively, and %...% parts act as wildcards.
        /// </summary>
        private static bool EntryMatches(int EventID, string ConfiguredMessage, string EntryMessage)
        {
            string[] ConfiguredMessageLines = ConfiguredMessage.Split(new char[] { '\r', '\n' });
            string ConfiguredMessageClean = string.Empty;
            for (int y = 0; y < ConfiguredMessageLines.Length; y++)
            {
                if (!string.IsNullOrEmpty(ConfiguredMessageLines[y]))
                {
                    // The check uses the split index, not whether text was already added, so a
                    // message starting with a blank line gets a leading space. Trim on the tokens
                    // later removes it.
                    if (y > 0)
                    {
                        ConfiguredMessageClean += " ";
                    }
                    ConfiguredMessageClean += ConfiguredMessageLines[y].Trim();
                }
            }

            string[] EntryMessageLines = EntryMessage.Split(new char[] { '\r', '\n' });
            string EntryMessageClean = string.Empty;
            for (int y = 0; y < EntryMessageLines.Length; y++)
            {
                if (!string.IsNullOrEmpty(EntryMessageLines[y]))
                {
                    if (y > 0)
                    {
                        EntryMessageClean += " ";
                    }
                    EntryMessageClean += EntryMessageLines[y].Trim();
                }
            }

            string EntryMessageCleanLower = EntryMessageClean.ToLower();

            MatchCollection Matches = MainSearchRegex.Matches(ConfiguredMessageClean);
            List<string> MatchStringsLower = new List<string>(Matches.Count);
            List<string> MatchStrings = new List<string>(Matches.Count);
            foreach (Match Match in Matches)
            {
                if (!string.IsNullOrEmpty(Match.Value))
                {
                    MatchStringsLower.Add(Match.Value.ToLower().Trim());
                    MatchStrings.Add(Match.Value.Trim());
                }
            }

            int LastPosition = 0;
            bool Matched = true;
            for (int Loop = 0; Loop < MatchStringsLower.Count; Loop++)
            {
                string MatchString = MatchStringsLower[Loop];
                // Wildcard tokens are skipped; they only separate the literal parts.
                if (!string.IsNullOrEmpty(MatchString) && MatchString[0] != '%')
                {
                    int NewPosition = -1;
                    if (Loop == MatchStringsLower.Count - 1)
                    {
                        // Last match doesn't have to be the exact same string position after position
                        NewPosition = EntryMessageCleanLower.LastIndexOf(MatchString);
                    }
                    else
                    {
                        NewPosition = EntryMessageCleanLower.IndexOf(MatchString, LastPosition);
                    }

                    // Only the first token may match at position 0. Later tokens must start
                    // strictly after the end of the previous one. For example, "a%x%b" needs "b"
                    // after "a" plus at least one character. A configured text made only of
                    // wildcards always matches.
                    if (((NewPosition == 0) && (Loop == 0)) || (NewPosition > LastPosition))
                    {
                        LastPosition = NewPosition + MatchString.Length;
                    }
                    else
                    {
                        Matched = false;
                        break;
                    }
                }
            }

            return Matched;
        }
    }
}
