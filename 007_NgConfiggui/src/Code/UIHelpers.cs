/*
 * Helper methods that walk WPF element trees in both directions. TryFindParent climbs to the
 * nearest ancestor of a given type. It prefers logical parents and falls back to visual ones.
 * VisualUpwardSearch climbs visual parents for Visual or Visual3D objects and logical parents
 * otherwise. VisualDownwardSearch collects descendants of a type without looking inside a match.
 * TreeLogic relies on these last two to locate TreeViewItem containers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace NgConfig.gui.Code
{
    public static class UIHelpers
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, never child itself, by recursing through
        /// GetParentObject; null once the top of the tree is reached.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = GetParentObject(child);

            // we've reached the end of the tree
            if (parentObject == null)
                return null;

            // check if the parent matches the type we're looking for
            var parent = parentObject as T;
            if (parent == null)
                parent = TryFindParent<T>(parentObject);
            return parent;
        }

        /// <summary>
        /// Content elements are handled first and return before VisualTreeHelper is reached, since
        /// VisualTreeHelper only accepts Visual or Visual3D objects; a null logical parent falls
        /// back to FrameworkContentElement.Parent.
        /// </summary>
        private static  DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
                return null;
            if(child is ContentElement)
            {

                DependencyObject logicalParent = ContentOperations.GetParent((ContentElement)child);
                if (logicalParent != null)
                    return logicalParent;
                FrameworkContentElement frameworkContentElement = child as FrameworkContentElement;
                if (frameworkContentElement == null)
                    return null;
                return frameworkContentElement.Parent;
            }

            // For framework elements the logical Parent is preferred, and the visual parent is
            // used only when it is null.
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null)
                    return parent;
            }
            return VisualTreeHelper.GetParent(child);
        }

        

        /// <summary>
        /// Collects descendants of type T depth-first in child order, but does not search inside a
        /// match, so for a TreeViewItem it returns its nearest item children and not their
        /// children; non-visual sources are walked through the logical tree.
        /// </summary>
        public static List<T> VisualDownwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            var ret = new List<T>();
            if (source is Visual || source is Visual3D)
            {

                int children = VisualTreeHelper.GetChildrenCount(source);
                for (int i = 0; i < children; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(source, i);
                    if (child is T)
                    {
                        ret.Add(child as T);
                    }
                    else
                        ret.AddRange(VisualDownwardSearch<T>(child));

                }
            }
            else
            {
                foreach (DependencyObject child in LogicalTreeHelper.GetChildren(source))
                {
                    if (child is T)
                    {
                        ret.Add(child as T);
                    }
                    else
                        ret.AddRange(VisualDownwardSearch<T>(child));

                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike TryFindParent, this returns source itself when it is already a T, and otherwise
        /// climbs visual or logical parents until a T is found or null is reached.
        /// </summary>
        public static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            DependencyObject returnVal = source;
            while (returnVal != null && !(returnVal is T))
            {
                if (returnVal is Visual || returnVal is Visual3D)
                {
                    returnVal = VisualTreeHelper.GetParent(returnVal);
                }
                else
                    returnVal = LogicalTreeHelper.GetParent(returnVal);
            }
            return returnVal as T;
        }


    }
}
