/*
 * Extends ToggleButton with a cancellable click and a post-toggle notification. OnClick first
 * raises PreviewClick; only if no handler marks it handled does the base toggle run, followed by
 * Activate. UpdateVisualStates drives four visual state groups (common, check, focus and
 * background) from IsEnabled, IsPressed, IsMouseOver, IsChecked and IsFocused. It runs after
 * template application, each click, enabled change, mouse enter, mouse leave and left-button
 * release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// The button with two states: not checked and checked
    /// </summary>
    public class MSToggleButton
        : System.Windows.Controls.Primitives.ToggleButton
    {
        #region Public dependency properties

        /// <summary>
        /// Registered without metadata, so its default is the default CornerRadius, with all
        /// corners zero.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius), typeof(MSToggleButton));

        /// <summary>
        /// Raised at the start of every click; a handler that sets Handled cancels the toggle, the
        /// Click event from the base class, and Activate.
        /// </summary>
        public static readonly RoutedEvent PreviewClickEvent =
            EventManager.RegisterRoutedEvent("PreviewClick", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(MSToggleButton));

        /// <summary>
        /// Handlers use EventHandler&lt;RoutedEventArgs&gt; rather than RoutedEventHandler, so
        /// subscribers must match that delegate type.
        /// </summary>
        public static readonly RoutedEvent ActivateEvent =
            EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble,
                                             typeof(EventHandler<RoutedEventArgs>),
                                             typeof(MSToggleButton));

        #endregion

        #region Public events

        /// <summary>
        /// Occurs on each valid <see cref="E:System.Windows.Controls.Button.Click" />.
        /// </summary>
        public event RoutedEventHandler PreviewClick
        {
            add { AddHandler(PreviewClickEvent, value); }
            remove { RemoveHandler(PreviewClickEvent, value); }
        }

        /// <summary>
        /// Occurs on each valid toggle button click (check/uncheck).
        /// </summary>
        public event EventHandler<RoutedEventArgs> Activate
        {
            add { AddHandler(ActivateEvent, value); }
            remove { RemoveHandler(ActivateEvent, value); }
        }

        #endregion

        #region Constructors

        public MSToggleButton()
        {
            // The base state logic runs on an enabled change too, and knows no checked-disabled
            // look, so the states are set again after it.
            IsEnabledChanged += (sender, e) => UpdateVisualStates();
        }

        #endregion

        #region Public properties

        /// <summary> Gets or sets corner radius. </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Loads the template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateVisualStates();
        }

        /// <summary>
        /// Later groups do not depend on earlier ones, so all four state calls always run, in this
        /// order.
        /// </summary>
        internal void UpdateVisualStates()
        {
            //VisualState
            if (!IsEnabled)
            {
                // A disabled button keeps a separate checked look; Pressed and MouseOver are
                // ignored while disabled.
                if (IsChecked == true)
                    VisualStateManager.GoToState(this, "DisabledChecked", true);
                else
                    VisualStateManager.GoToState(this, "Disabled", true);
            }
            else if (IsPressed)
                VisualStateManager.GoToState(this, "Pressed", true);
            else if (IsMouseOver)
            {
                if (IsChecked == true)
                    VisualStateManager.GoToState(this, "MouseOverChecked", true);
                else
                    VisualStateManager.GoToState(this, "MouseOver", true);
            }
            else
            {
                // no visual feedback from any special state
                VisualStateManager.GoToState(this, "Normal", true);
            }

            //CheckState
            if (IsChecked == true)
                VisualStateManager.GoToState(this, "Checked", true);
            else if (IsChecked == false)
                VisualStateManager.GoToState(this, "Unchecked", true);
            else if (!VisualStateManager.GoToState(this, "Indeterminate", true))
            {   // if "Indeterminate" not defined, use state
                // GoToState returns false when the template defines no state with that name, so a
                // null IsChecked falls back to the Unchecked look.
                VisualStateManager.GoToState(this, "Unchecked", true);
            }

            //FocuseState
            if (IsFocused && IsEnabled)
            {
                // Focused is shown only while enabled, so a focused but disabled button looks
                // unfocused.
                VisualStateManager.GoToState(this, "Focused", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unfocused", true);
            }

            //BackgroundState
            if (IsMouseOver || IsPressed)
                VisualStateManager.GoToState(this, "BackgroundVisible", false);
            else
                VisualStateManager.GoToState(this, "BackgroundHidden", false);
        }

        #endregion

        #region Toggling

        /// <summary>
        /// Lets other code in the assembly run the full click path, PreviewClick included, without
        /// mouse or key input.
        /// </summary>
        internal void OnToggleInternal()
        {
            OnClick();
        }

        protected override void OnClick()
        {
            var args = new RoutedEventArgs(PreviewClickEvent, this);
            RaiseEvent(args);
            
            // Only an unhandled PreviewClick reaches the base OnClick, which toggles IsChecked, so
            // Activate always sees the new check state.
            if (!args.Handled)
            {
                base.OnClick();
                RaiseEvent(new RoutedEventArgs(ActivateEvent, this));
                // States are refreshed after the toggle, since the check state and its combined
                // looks have changed.
                UpdateVisualStates();
            }
        }

        #endregion

        #region Events

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateVisualStates();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateVisualStates();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Releasing the button clears IsPressed, so the states are recomputed after the base
            // has handled the release.
            UpdateVisualStates();
        }

        #endregion
    }
}
