/*
 * Searches the visual tree for ancestors or descendants of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace PDFConverter.Helper
{
    public static class TreeHelper
    {
        /// <summary>
        /// 查找最近的T类型父元素
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so child itself is never returned. Reaching the
            // root without a match gives null.
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// 查找第一个T类型子元素
        /// </summary>
        public static T SearchVisualTree<T>(DependencyObject root) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                // The search is depth-first. If root holds A, which holds a T called B, and then a
                // T called C, B is returned before C. Root itself is not tested.
                var found = child as T ?? SearchVisualTree<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
