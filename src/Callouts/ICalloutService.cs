using System.Threading.Tasks;
using System.Windows;

namespace QuareFen.Wpf.Controls.Callouts
{
    /// <summary>
    /// Prepares a callout for a placement target and then tries to show it.
    /// </summary>
    public interface ICalloutService<TSettings>
    {
        void PreparePopup(TSettings settings, FrameworkElement placementTarget);

        Task TryShowPopup();
    }
}
