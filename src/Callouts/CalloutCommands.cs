/*
 * Two shared routed commands, for closing a callout and for its learn-more action.
 */
using System.Windows.Input;

namespace QuareFen.Wpf.Controls.Callouts
{
    public static class CalloutCommands
    {
        public static readonly RoutedCommand CloseCommand = new RoutedCommand();
        public static readonly RoutedCommand LearnMoreCommand = new RoutedCommand();
    }
}
