/*
 * Searches the visual tree below a parent depth-first for the first element of type T, optionally
 * with a matching Name, and returns null if none matches or the parent is null.
 */
using System.Windows;
using System.Windows.Media;

namespace BluetoothManager.Class.UI
{
    public static class Find
    {
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : FrameworkElement
        {
            if (parent == null) return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                {
                    if (string.IsNullOrEmpty(childName) || typedChild.Name == childName)
                        return typedChild;
                }

                // The search still goes into a T whose name did not match, so a matching
                // descendant of it can be returned.
                T foundChild = FindChild<T>(child, childName);
                if (foundChild != null)
                    return foundChild;
            }

            return null;
        }
    }
}
