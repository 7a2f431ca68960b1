/*
 * Queues info callouts and shows them one at a time through a single active-popup slot.
 * PreparePopup queues a callout unless its id is already saved as Seen or already queued.
 * TryShowPopup, EnablePopups and the closing of the active popup each wait 100 ms, then show the
 * first queued entry whose target is visible in an active window. Nothing opens until EnablePopups
 * has been called. A gracefully closed callout is saved as Seen, and queued entries that track
 * visibility call TryShowPopup again when their target appears or their window activates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.ErrorHandling;
using QuareFen.Wpf.Controls.Popups;
using QuareFen.Wpf.Controls.Popups.Helpers;

namespace QuareFen.Wpf.Controls.Callouts
{
	public class InfoCalloutService : IInfoCalloutService, ICalloutService<InfoCalloutSettings>
	{
		/// <summary>
		/// Shared by TryShowPopup and OnCalloutPopupClosed; both check activePopup again after the
		/// delay because another path may have shown a popup in the meantime.
		/// </summary>
		private const int ShowDelayMs = 100;

		private readonly IInfoPopupSettingsService infoPopupSettingsService;
		private readonly ILogger logger;
		/// <summary>
		/// Non-null while a callout is open or waiting for its minimized window to be restored;
		/// while it is set, no other callout is shown.
		/// </summary>
		private CalloutPopup activePopup = null;
		/// <summary>
		/// Set once by EnablePopups and never cleared; until then callouts still queue, but
		/// TryShowPopup shows nothing.
		/// </summary>
		private bool popupsEnabled;
		
		private readonly SimplePriorityQueue<PendingPopup, InfoCalloutPriority> pendingPopups = new SimplePriorityQueue<PendingPopup, InfoCalloutPriority>();

		public InfoCalloutService(IInfoPopupSettingsService infoPopupSettingsService, ILogger logger)
		{
			this.infoPopupSettingsService = infoPopupSettingsService;
			this.logger = logger;
		}

		public event EventHandler<InfoCalloutEventArgs> PopupShown;
		public event EventHandler<InfoCalloutEventArgs> PopupClosed;

		public bool IsPopupAlreadySeen(string popupId)
		{
			var popupState = infoPopupSettingsService.ReadPopupState(popupId);
			return popupState == InfoPopupState.Seen;
		}

		public void PreparePopup(InfoCalloutSettings settings, FrameworkElement placementTarget)
		{
			if (IsPopupAlreadySeen(settings.Id)) return;
			// A second request with an id already in the queue is ignored, so the first settings
			// and placement target win.
			if (pendingPopups.All(p => p.Settings.Id != settings.Id))
			{
				// TryShowPopup is passed in so that a tracking entry can retry when its target
				// becomes visible or its window is activated.
				var pendingPopup = new PendingPopup(logger, settings, placementTarget, TryShowPopup);
				pendingPopups.Add(pendingPopup, settings.Priority);
			}
		}

		public async Task TryShowPopup()
		{
			if (activePopup == null && popupsEnabled)
			{
				await Task.Delay(ShowDelayMs);
				if (activePopup == null)
				{
					var pendingPopup = GetNextPendingPopup();
					if (pendingPopup != null)
					{
						ShowPopup(pendingPopup.Settings, pendingPopup.PlacementTarget);
					}
				}
			}
		}

		public async Task EnablePopups()
		{
			// Only the first call enables popups and tries to show one; later calls do nothing.
			if (!popupsEnabled)
			{
				popupsEnabled = true;
				await TryShowPopup();
			}
		}

		public void CloseAll()
		{
			// A popup still waiting for its window to be restored was never opened and raises no
			// Closed, so its slot is freed here.
			if (activePopup != null && !activePopup.IsOpen)
			{
				activePopup = null;
			}

			// The slot is freed in CalloutPopup_Closed when the open popup reports that it closed.
			if (activePopup != null)
			{
				activePopup.IsOpen = false;
			}
		}

		private void ShowPopup(InfoCalloutSettings settings, FrameworkElement placementTarget)
		{
			var calloutPopup = new InfoCalloutPopup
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
				PlacementTarget = placementTarget,
				Title = settings.Title,
				Text = settings.Text,
				PopupId = settings.Id,
				HelpUrl = settings.HelpUrl
			};

			FocusManager.SetIsFocusScope(calloutPopup, true);
			// The slot is claimed before the window check, so no other callout can start while the
			// window stays minimized.
			activePopup = calloutPopup;

			// Wait until our app is not minimized, because we want to show the popup on the foreground directly
			var placementWindow = Window.GetWindow(placementTarget);
			if (placementTarget != null)
			{
				if (placementWindow.WindowState != WindowState.Minimized)
				{
					calloutPopup.IsOpen = true;
					calloutPopup.Closed += CalloutPopup_Closed;
					PopupShown?.Invoke(activePopup, new InfoCalloutEventArgs { FeatureId = calloutPopup.PopupId });
				}
				else
				{
					// Declared before it is assigned so the lambda can refer to itself and detach
					// from StateChanged once the window is restored.
					EventHandler stateChangedHandler = null;
					stateChangedHandler = (sender, e) =>
					{
						// The handler stays attached if the popup was cleared or replaced in the
						// meantime, but then does nothing.
						if (activePopup != calloutPopup) return;
						if (sender is Window owner && owner.WindowState != WindowState.Minimized)
						{
							placementWindow.StateChanged -= stateChangedHandler;
							calloutPopup.IsOpen = true;
							calloutPopup.Closed += CalloutPopup_Closed;
							PopupShown?.Invoke(activePopup, new InfoCalloutEventArgs { FeatureId = calloutPopup.PopupId });
						}
					};
					placementWindow.StateChanged += stateChangedHandler;
					// A window closed while minimized is never restored, so the slot is freed with it.
					placementWindow.Closed += (sender, e) =>
					{
						if (activePopup == calloutPopup) activePopup = null;
					};
				}
			}
		}

		private void CalloutPopup_Closed(object sender, PopupClosedEventArgs e)
		{
			if (sender is InfoCalloutPopup popup)
			{
				popup.Closed -= CalloutPopup_Closed;
				// The handler is detached first so each popup is processed once, and the async
				// follow-up runs without being awaited.
				OnCalloutPopupClosed(popup, e).Forget(NullErrorHandler.Instance);
			}
		}

		/// <summary>
		/// Raises PopupClosed, frees the slot, saves Seen for graceful closes, then after the delay
		/// shows the next eligible entry if nothing else has taken the slot.
		/// </summary>
		private async Task OnCalloutPopupClosed(InfoCalloutPopup popup, PopupClosedEventArgs e)
		{
			PopupClosed?.Invoke(popup, new InfoCalloutEventArgs { FeatureId = popup.PopupId });
			activePopup = null;

			// Only persist in settings if graceful closing
			if (e.IsGraceful)
			{
				var popupId = popup.PopupId;
				infoPopupSettingsService.SavePopupState(popupId, InfoPopupState.Seen).Forget(logger);
			}

			// Check if other popups need to be shown
			await Task.Delay(ShowDelayMs);
			if (activePopup == null)
			{
				var pendingPopup = GetNextPendingPopup();
				if (pendingPopup != null)
				{
					ShowPopup(pendingPopup.Settings, pendingPopup.PlacementTarget);
				}
			}
		}

		private PendingPopup GetNextPendingPopup()
		{
			PendingPopup result = null;

			// Iterates a copy because entries are removed from the queue inside the loop.
			var pendingPopupsSnapShot = pendingPopups.ToArray();
			foreach (var pendingPopup in pendingPopupsSnapShot)
			{
				if (pendingPopup != null)
				{
					var window = Window.GetWindow(pendingPopup.PlacementTarget);

					// Eligible means the target is visible and its window is the active one; the
					// first eligible entry is removed, unhooked and returned.
					if (pendingPopup.PlacementTarget.IsVisible && window?.IsActive == true)
					{
						result = pendingPopup;
						pendingPopups.Remove(pendingPopup, pendingPopup.Settings.Priority);
						pendingPopup.CleanHooks();
						break;
					}

					// Ineligible entries that do not track visibility are dropped after one
					// chance, while tracking entries stay queued. Example: with A (hidden, not
					// tracking), B (hidden, tracking) and C (visible, active window), A is
					// removed, B is kept and C is returned.
					if (!pendingPopup.Settings.TrackPlacementTargetVisibility)
					{
						pendingPopups.Remove(pendingPopup, pendingPopup.Settings.Priority);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// One queued request holding settings and a target; for tracking requests it also holds
		/// hooks that call the service's TryShowPopup back.
		/// </summary>
		private class PendingPopup
		{
			private readonly ILogger logger;
			private readonly Func<Task> onCanPopupBeShown;

			public PendingPopup(ILogger logger, InfoCalloutSettings settings, FrameworkElement placementTarget, Func<Task> onCanPopupBeShown)
			{
				this.logger = logger;
				this.onCanPopupBeShown = onCanPopupBeShown;

				Settings = settings;
				PlacementTarget = placementTarget;

				// Only certain popups that pass a window or control can track placementTarget visibility in windows activation
				if (Settings.TrackPlacementTargetVisibility)
				{
					PlacementTarget.IsVisibleChanged += PlacementTarget_IsVisibleChanged;

					// The window is looked up once, here, so a target that is not yet in a window
					// gets no Activated hook.
					var targetWindow = Window.GetWindow(placementTarget);
					if (targetWindow != null)
					{
						targetWindow.Activated += PlacementTargetWindow_Activated;
					}
				}
			}

			public InfoCalloutSettings Settings { get; }
			public FrameworkElement PlacementTarget { get; }

			public void CleanHooks()
			{
				PlacementTarget.IsVisibleChanged -= PlacementTarget_IsVisibleChanged;

				var targetWindow = Window.GetWindow(PlacementTarget);
				if (targetWindow != null)
				{
					targetWindow.Activated -= PlacementTargetWindow_Activated;
				}
			}

			private void PlacementTargetWindow_Activated(object sender, EventArgs e)
			{
				if (PlacementTarget.IsVisible)
				{
					onCanPopupBeShown.Invoke().Forget(logger);
				}
			}

			private void PlacementTarget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
			{
				var targetWindow = Window.GetWindow(PlacementTarget);

				// If the placement target has become visible AND window is active
				if (((bool)e.NewValue) && targetWindow.IsActive)
				{
					onCanPopupBeShown.Invoke().Forget(logger);
				}
			}
		}
	}
}
