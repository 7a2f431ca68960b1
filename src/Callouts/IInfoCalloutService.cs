using System.Threading.Tasks;

namespace QuareFen.Wpf.Controls.Callouts
{
    public interface IInfoCalloutService : ICalloutService<InfoCalloutSettings>
    {
        /// <summary>
        /// Called by the application once it is ready; until then no info callout is shown.
        /// </summary>
        Task EnablePopups();
    }
}
