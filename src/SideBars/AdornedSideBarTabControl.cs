/*
 * Adds a bindable AdornerTemplate (a DataTemplate, null by default) to MSTabControl for derived
 * side-bar tab controls.
 */
using System.Windows;

namespace QuareFen.Wpf.Controls.SideBars
{
    public class AdornedSideBarTabControl : MSTabControl
    {
        public static readonly DependencyProperty AdornerTemplateProperty =
            DependencyProperty.Register("AdornerTemplate", typeof(DataTemplate), typeof(AdornedSideBarTabControl),
            new PropertyMetadata(null));

        public DataTemplate AdornerTemplate
        {
            get { return (DataTemplate)GetValue(AdornerTemplateProperty); }
            set { SetValue(AdornerTemplateProperty, value); }
        }
    }
}
