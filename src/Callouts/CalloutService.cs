/*
 * Builds callout popups from CalloutSettings and tracks the ones it has opened. PreparePopup
 * builds a single pending popup, replacing any earlier one, but only when the target is in a
 * window and visible. TryShowPopup then opens that popup, adds it to the active set and completes
 * synchronously. CloseAll and Close(callout) close popups and drop them from the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using QuareFen.Wpf.Controls.Popups;

namespace QuareFen.Wpf.Controls.Callouts
{
    public class CalloutService : ICalloutService<CalloutSettings>
    {
        /// <summary>
        /// This is not cleared after showing, so calling TryShowPopup again reopens the same popup,
        /// and the HashSet keeps it listed only once.
        /// </summary>
        CalloutPopup pendingPopup;
        readonly HashSet<CalloutPopup> activePopups = new HashSet<CalloutPopup>();

        public event EventHandler<InfoCalloutEventArgs> PopupShown;
        public event EventHandler<InfoCalloutEventArgs> PopupClosed;

        public void PreparePopup(CalloutSettings settings, FrameworkElement placementTarget)
        {
            // If the target is detached or hidden, nothing is created and any earlier pending
            // popup stays pending.
            if (Window.GetWindow(placementTarget) != null && placementTarget.IsVisible)
            {
                pendingPopup = CreatePopup(settings, placementTarget);
            }
        }

        public Task TryShowPopup()
        {
            // Nothing is shown until a PreparePopup call has succeeded.
            if (pendingPopup == null)
            {
                return Task.CompletedTask;
            }

            pendingPopup.IsOpen = true;
            activePopups.Add(pendingPopup);
            return Task.CompletedTask;
        }

        public void CloseAll()
        {
            foreach (var activePopup in activePopups)
            {
                activePopup.IsOpen = false;
            }

            activePopups.Clear();
        }

        public void Close(Callout callout)
        {
            // Matches by Callout reference. A callout that no tracked popup holds is ignored.
            var currentActivePopup = activePopups.FirstOrDefault(cp => cp.Callout == callout);
            if (currentActivePopup != null)
            {
                currentActivePopup.IsOpen = false;
                activePopups.Remove(currentActivePopup);
            }
        }

        protected CalloutPopup CreatePopup(CalloutSettings settings, FrameworkElement placementTarget)
        {
            // Copies each setting to the property of the same name, except that Style goes to
            // CalloutStyle and CalloutTemplate to ContentTemplate.
            return new CalloutPopup
            {
                Placement = settings.DesiredPlacement,
                PopupOpenClose = settings.PopupOpenClose,
                PopupAnimation = settings.PopupAnimation,
                AutoCenter = settings.AutoCenter,
                HorizontalOffset = settings.HorizontalOffset,
                VerticalOffset = settings.VerticalOffset,
                UseLegacyOppositePlacementOnly = settings.UseLegacyOppositePlacementOnly,
                SurpassOffScreenNudge = settings.SurpassOffScreenNudge,
                UseAbsolutePositioning = settings.UseAbsolutePositioning,
                CalloutStyle = settings.Style,
                ContentTemplate = settings.CalloutTemplate,
                Content = settings.Content,
                PlacementTarget = placementTarget
            };
        }
    }
}
