namespace QuareFen.Wpf.Controls.Ribbon
{
    using System.Windows;

    /// <summary>
    /// A Fluent icon presenter that overrides the IsEnabled metadata for its own type. The override
    /// attaches a change callback that takes no action.
    /// </summary>
    public class MSFluentIconPresenter : Fluent.IconPresenter
    {
        static MSFluentIconPresenter()
        {
            UIElement.IsEnabledProperty.OverrideMetadata(
              typeof(MSFluentIconPresenter),
              new UIPropertyMetadata(OnIsEnabledChanged));
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
