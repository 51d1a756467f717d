/*
 * Computes a left indent for tree view items. The converter takes a TreeViewItem, asks GetDepth
 * for its nesting level, and returns a Thickness whose left side is Length times that level. The
 * level is found by climbing the visual tree past non-item elements to each enclosing
 * TreeViewItem, stopping at the TreeView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace DarkBlendTheme
{
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;
            // Any value that is not a TreeViewItem, null included, gets a zero margin.
            if (item == null)
                return new Thickness(0);

            // For example, Length 19 at depth 2 gives a left margin of 38.
            return new Thickness(this.Length * item.GetDepth(), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Recursive: each enclosing TreeViewItem adds one, and a top-level item directly under the
        /// TreeView is 0. The loop body returns on its first pass, so it acts as an if.
        /// </summary>
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
            {
                return GetDepth(parent) + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);
            // Climbing stops at a TreeViewItem or a TreeView. Reaching the TreeView gives null
            // through the as cast, and so does running off the top of the tree; GetDepth treats
            // both as top level.
            while (!(parent is TreeViewItem || parent is TreeView))
            {
                if (parent == null) return null;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
    }
}
