/*
 * Shows a callout once for the element it is attached to. On attach it waits for the element's
 * first layout pass. Then, at application-idle priority, it copies its own properties into a new
 * CalloutSettings and hands them to the callout service, with the element as placement target,
 * before asking the service to show a popup. Subclasses can block the callout through CanShowPopup
 * or replace ShowCallout.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using CommonServiceLocator;
using QuareFen.Wpf.Controls.Callouts;
using QuareFen.Wpf.Controls.Popups;

namespace QuareFen.Wpf.Controls.Behaviors
{
	public class CalloutBehavior : Behavior<FrameworkElement>
	{
		public static readonly DependencyProperty CalloutTemplateProperty =
			DependencyProperty.Register(nameof(CalloutTemplate), typeof(DataTemplate), typeof(CalloutBehavior), new PropertyMetadata(null));

		public static readonly DependencyProperty ContentProperty =
			DependencyProperty.Register(nameof(Content), typeof(object), typeof(CalloutBehavior), new PropertyMetadata(null));

		public static readonly DependencyProperty CalloutStyleProperty =
			DependencyProperty.Register(nameof(CalloutStyle), typeof(Style), typeof(CalloutBehavior), new PropertyMetadata(null));

		private readonly ICalloutService<CalloutSettings> calloutService;

		/// <summary>
		/// XAML needs a parameterless constructor, and this one resolves the service from the
		/// global ServiceLocator; the second constructor lets a caller pass a service in.
		/// </summary>
		public CalloutBehavior() : this(ServiceLocator.Current.GetInstance<ICalloutService<CalloutSettings>>())
		{
		}

		public CalloutBehavior(ICalloutService<CalloutSettings> calloutService)
		{
			this.calloutService = calloutService;
		}

		public DataTemplate CalloutTemplate
		{
			get => (DataTemplate)GetValue(CalloutTemplateProperty);
			set => SetValue(CalloutTemplateProperty, value);
		}

		public object Content
		{
			get => GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		public Style CalloutStyle
		{
			get => (Style)GetValue(CalloutStyleProperty);
			set => SetValue(CalloutStyleProperty, value);
		}

		/// <summary>
		/// The options from here down are plain CLR properties, not dependency properties, so they
		/// take literal values in XAML but cannot be binding targets; ConfigureSettings copies them
		/// unchanged.
		/// </summary>
		public PlacementMode DesiredPlacement { get; set; }
		public PopupOpenClose PopupOpenClose { get; set; }
		public PopupAnimation PopupAnimation { get; set; }
		public bool AutoCenter { get; set; }
		public double HorizontalOffset { get; set; }
		public double VerticalOffset { get; set; }
		public bool UseLegacyOppositePlacementOnly { get; set; }
		public bool UseAbsolutePositioning { get; set; }
		
		public bool SurpassOffScreenNudge { get; set; }

		/// <summary>
		/// Overwrites every field of settings with this behavior's current values, including null
		/// for an unset template, style or content.
		/// </summary>
		public void ConfigureSettings(CalloutSettings settings)
		{
			settings.DesiredPlacement = DesiredPlacement;
			settings.PopupOpenClose = PopupOpenClose;
			settings.PopupAnimation = PopupAnimation;
			settings.AutoCenter = AutoCenter;
			settings.HorizontalOffset = HorizontalOffset;
			settings.VerticalOffset = VerticalOffset;
			settings.UseLegacyOppositePlacementOnly = UseLegacyOppositePlacementOnly;
			settings.UseAbsolutePositioning = UseAbsolutePositioning;
			settings.SurpassOffScreenNudge = SurpassOffScreenNudge;
			settings.Style = CalloutStyle;
			settings.CalloutTemplate = CalloutTemplate;
			settings.Content = Content;
		}

		/// <summary>
		/// Checked only once, in OnAttached; returning false means LayoutUpdated is never hooked
		/// and no callout is shown for this element.
		/// </summary>
		protected virtual bool CanShowPopup()
		{
			return true;
		}

		protected override void OnAttached()
		{
			if (CanShowPopup())
			{
				AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
			}

			base.OnAttached();
		}

		protected virtual Task ShowCallout()
		{
			var settings = new CalloutSettings();
			ConfigureSettings(settings);
			calloutService.PreparePopup(settings, AssociatedObject);
			calloutService.TryShowPopup();

			return Task.CompletedTask;
		}

		private void AssociatedObject_LayoutUpdated(object sender, EventArgs e)
		{
			// LayoutUpdated fires after every layout pass, so the handler detaches itself first
			// and the callout is requested only once per attach.
			AssociatedObject.LayoutUpdated -= AssociatedObject_LayoutUpdated;
			// ApplicationIdle defers the call until the dispatcher has no higher-priority work
			// queued, such as further layout or rendering.
			Dispatcher.InvokeAsync(async () => await ShowCallout(), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}
	}
}
