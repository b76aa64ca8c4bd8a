/*
 * Chooses between two templates by the IsRadioOn flag of a MainViewModel item, and other items get
 * the base selector's result. WPF calls it when the content is applied, not when IsRadioOn changes
 * later.
 */
using System.Windows;
using System.Windows.Controls;

namespace BluetoothManager.Class.ViewModels
{
    public class TemplateSelector : DataTemplateSelector
    {
        public DataTemplate RadioOnTemplate { get; set; }
        public DataTemplate RadioOffTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is MainViewModel viewModel)
            {
                return viewModel.IsRadioOn ? RadioOnTemplate : RadioOffTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }

}
