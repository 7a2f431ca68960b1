// Stand-in for MahApps.Metro's BooleanBoxes, written from what QuareFen.Wpf.Controls calls: TrueBox and FalseBox.
namespace MahApps.Metro.ValueBoxes
{
    /// <summary>Shared boxed booleans, so that metadata defaults do not box again.</summary>
    public static class BooleanBoxes
    {
        public static readonly object TrueBox = true;
        public static readonly object FalseBox = false;
    }
}
