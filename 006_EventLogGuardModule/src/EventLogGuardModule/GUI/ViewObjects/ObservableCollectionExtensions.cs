/*
 * Compares two ObservableCollections of IConfig items by their ConfigEquals results, in two ways.
 * CollectionEquals ignores order, while CollectionEqualsFCR compares position by position; both
 * return false at once when the counts differ.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EventLogGuardModule.GUI.ViewObjects
{
    internal static class ObservableCollectionExtensions
    {
        internal static bool CollectionEquals<T>(this ObservableCollection<T> First, ObservableCollection<T> Second) where T : IConfig<T>
        {
            if (First.Count != Second.Count)
            {
                return false;
            }

            // Each First item needs some ConfigEquals match anywhere in Second; matches are not
            // used up, so one Second item may serve several First items.
            foreach (T FirstItem in First)
            {
                // These are regular, non fcr collections - no order dependency
                bool Found = false;
                foreach (T SecondItem in Second)
                {
                    if (FirstItem.ConfigEquals(SecondItem))
                    {
                        Found = true;
                        break;
                    }
                }

                if (!Found)
                {
                    return false;
                }
            }

            return true;
        }

        internal static bool CollectionEqualsFCR<T>(this ObservableCollection<T> First, ObservableCollection<T> Second) where T : IConfig<T>
        {
            if (First.Count != Second.Count)
            {
                return false;
            }

            // Equal counts make Second[Loop] valid; [a, b] and [b, a] are unequal here although
            // CollectionEquals accepts them.
            for (int Loop = 0; Loop < First.Count; Loop++)
            {
                // These are fcr collections - order dependent
                bool Found = false;
                T FirstItem = First[Loop];
                T SecondItem = Second[Loop];

                if (FirstItem.ConfigEquals(SecondItem))
                {
                    Found = true;
                }


                if (!Found)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
