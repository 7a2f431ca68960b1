/*
 * Declares a Button subtype that adds no members or behaviour of its own.
 */
namespace QuareFen.Wpf.Controls
{
    public class TitleBarButton : System.Windows.Controls.Button
    {
    }
}
