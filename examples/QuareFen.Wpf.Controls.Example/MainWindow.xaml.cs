using System.Windows;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // More tabs than the strip has room for, so its scroll buttons have work to do.
            for (int i = 1; i <= 15; i++)
            {
                Tabs.Items.Add(new TabItem { Header = $"Document {i}", Content = $"The content of document {i}." });
            }
        }

        // InfoPopupView is a Popup: it opens beside the element it is placed against.
        private void ShowInfoPopup(object sender, RoutedEventArgs e)
        {
            var popup = new InfoPopupView { PopupText = "An InfoPopupView beside its button.", StaysOpen = false };
            popup.PlacementTarget = (UIElement)sender;
            popup.IsOpen = true;
        }
    }
}
