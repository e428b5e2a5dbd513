/*
 * Searches the WPF visual tree in two directions: upward to the nearest ancestor of a type, or
 * downward, depth first, for the first descendant of a type, the first named descendant, or every
 * descendant carrying a given Tag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RENRELOR.MultiCompany.Helpers
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// Tests current itself before walking parents, so an element that already is a T is
        /// returned. Returns null for a null start, or when the root is passed without a match.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current) where T : DependencyObject
        {
            for (; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is T)
                {
                    return (T)current;
                }
            }            
            return null;
        }

        /// <summary>
        /// Not an extension method, so it is called as
        /// VisualTreeHelperExtensions.FindVisualChild&lt;T&gt;(x). Each child is tested before its
        /// own subtree, which gives a pre-order depth-first search.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T result)
                    return result;

                var result2 = FindVisualChild<T>(child);
                if (result2 != null)
                    return result2;
            }
            return null;
        }

        /// <summary>
        /// The name comparison is the ordinal, case-sensitive string ==, and the first match in
        /// pre-order wins.
        /// </summary>
        public static T FindChildByName<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T element && element.Name == name)
                    return element;

                var result = FindChildByName<T>(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Keeps descending below matched elements, so nested matches are all returned in
        /// pre-order. Tag is compared with Equals, so a boxed 5 matches 5 but not "5", and a null
        /// tag never matches.
        /// </summary>
        public static List<T> FindChildrenByTag<T>(this DependencyObject parent, object tag) where T : FrameworkElement
        {
            var result = new List<T>();
            if (parent == null)
                return result;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T element && element.Tag != null && element.Tag.Equals(tag))
                    result.Add(element);

                result.AddRange(FindChildrenByTag<T>(child, tag));
            }
            return result;
        }
    }
}
