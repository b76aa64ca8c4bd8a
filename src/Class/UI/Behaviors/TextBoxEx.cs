/*
 * Adds an attached bool property that clears input when it turns true. If FindVisualParent finds a
 * ComboBox for the element, that ComboBox's text and selection are cleared; otherwise a loaded
 * TextBox has its text emptied. The callback runs only when the value changes, so the property
 * must go back to false before it can clear again.
 */
using BluetoothManager.Class.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace BluetoothManager.Class.UI.Behaviors
{
    public class TextBoxEx
    {
        public static bool GetClearText(DependencyObject obj) => (bool)obj.GetValue(ClearTextProperty);

        public static void SetClearText(DependencyObject obj, bool value) => obj.SetValue(ClearTextProperty, value);

        public static readonly DependencyProperty ClearTextProperty =
            DependencyProperty.RegisterAttached("ClearText", typeof(bool), typeof(TextBoxEx), new PropertyMetadata(false, ClearTextChanged));

        private static void ClearTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var comboBox = dependencyObject.FindVisualParent<ComboBox>();

                if (comboBox != null)
                {
                    comboBox.Text = string.Empty;
                    comboBox.SelectedItem = null;
                }
                else if (dependencyObject is TextBox textBox && textBox.IsLoaded)
                {
                    textBox.Text = string.Empty;
                }
            }
        }
    }
}
