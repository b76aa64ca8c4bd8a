/*
 * Walks a WPF element tree to find the nearest parent or child of a requested type. Parent lookup
 * prefers the logical parent and falls back to the visual tree, while child lookup searches
 * depth-first.
 */
using System.Windows;
using System.Windows.Media;

namespace BluetoothManager.Class.Extensions;

public static class DependencyObjectExtensions
{
    public static T? FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
    {
        var parentObject = obj.GetParentObject();
        if (parentObject == null) return null;

        // Recurses upward until a parent matches T or the root yields null.
        return parentObject is T parent ? parent : parentObject.FindVisualParent<T>();
    }

    public static DependencyObject? GetParentObject(this DependencyObject? child)
    {
        if (child is null) return null;

        // A ContentElement is not a Visual, so it is resolved through content and logical parents
        // only.
        if (child is ContentElement contentElement)
            return ContentOperations.GetParent(contentElement) ??
                   (contentElement as FrameworkContentElement)?.Parent;

        if (child is FrameworkElement frameworkElement)
        {
            var parent = frameworkElement.Parent;
            // A null logical parent falls through to the visual parent.
            if (parent != null)
                return parent;
        }

        return VisualTreeHelper.GetParent(child);
    }

    public static childItem? FindVisualChild<childItem>(this DependencyObject obj) where childItem : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
        {
            var child = VisualTreeHelper.GetChild(obj, i);
            // Depth-first: a child's whole subtree is searched before its next sibling.
            if (child != null && child is childItem item) return item;
            else
            {
                var childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
        }

        return null;
    }
}
