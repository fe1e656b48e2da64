/*
 * Walks the WPF visual tree, either upward to the nearest ancestor of a given type, or downward
 * depth-first to collect or find descendants by type and Name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace 边缘网关lite版配置工具.FUNC
{
    internal class controlFinder
    {
        public static T findParent<T>(DependencyObject obj) where T : DependencyObject
        {
            // The search starts from the parent, so obj itself is never returned even if it is a
            // T; reaching the root of the tree returns null.
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            if (parent == null)
            {
                return default;
            }
            else if (parent is T)
            {
                return parent as T;
            }
            else
            {
                return findParent<T>(parent);
            }
        }

        public static List<T> findChildList<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> list = new List<T>();
            for (var i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // An empty or null name matches every T, and the search continues below each
                // match, so nested T elements are all returned in pre-order.
                if ((child is T) && (((T)child).Name == name || string.IsNullOrEmpty(name)))
                {
                    list.Add((T)child);
                }
                list.AddRange(findChildList<T>(child, name));
            }
            return list;
        }

        public static T FindChild<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                // Returns the first match in depth-first order, checking each child before
                // descending into it.
                if (child != null && child is T && ((T)child).Name.Equals(name)) return (T)child;

                var childItem = FindChild<T>(child, name);

                if (childItem != null) return childItem;
            }
            return null;
        }
    }
}
