/*
 * Extends TabControl so a tab strip too long for its area can be scrolled with two template
 * buttons: by a fixed pixel step, by one tab or by one viewport, depending on ScrollMode.
 * OnApplyTemplate wires the buttons and defers fetching the ScrollViewer part to the next layout
 * pass. After that, scroll and size changes keep the buttons' enabled state and the selected tab's
 * visibility current. Scrolling from the buttons and from ScrollIntoView ends in
 * AdjustScrollBarOffset, which clamps the step to the scrollable range, moves the ScrollViewer
 * offset and animates the header panel. Tab positions come from transforming each container into
 * header-panel coordinates and comparing them with the ScrollViewer offset and viewport: along X
 * when the strip is docked top or bottom, along Y otherwise.
 */
using QuareFen.Wpf.Controls.Animations;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// A customized TabControl.
    /// </summary>
    [TemplatePart(Name = ScrollViewerPartName, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = LeftScrollButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = RightScrollButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartSelectedContentHostName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "headerPanel", Type = typeof(TabPanel))]
    public class MSTabControl : TabControl
    {
        #region Constants

        /// <summary>
        /// The ScrollViewer part is not fetched in OnApplyTemplate but on the first LayoutUpdated
        /// after it, in ResolveScrollViewerOnLayoutUpdated.
        /// </summary>
        private const string ScrollViewerPartName = "ScrollViewerElement";

        private const string LeftScrollButtonPartName = "LeftScrollButtonElement";

        private const string RightScrollButtonPartName = "RightScrollButtonElement";

        private const string PartSelectedContentHostName = "PART_SelectedContentHost";

        /// <summary>
        /// Distance in device-independent pixels moved by one button click in Pixel mode; it is
        /// still clamped by the coerce methods, so a click near either end may move less.
        /// </summary>
        private const double StepAmount = 16;

        /// <summary>
        /// Used only by ScrollOneItemForward: a tab whose far edge sticks out past the viewport by
        /// less than this many pixels still counts as visible and is skipped.
        /// </summary>
        private const double PartiallyVisibleThreshold = 6;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="ScrollMode"/> dependency property.
        /// </summary>
        /// <value>The identifier for the <see cref="ScrollMode"/> dependency property.</value>
        public static readonly DependencyProperty ScrollModeProperty =
         DependencyProperty.Register("ScrollMode",
          typeof(TabControlScrollMode),
          typeof(MSTabControl),
          new PropertyMetadata(TabControlScrollMode.Pixel));

        /// <summary>
        /// Gets or sets the scrolling mode of the tab control.
        /// </summary>
        public TabControlScrollMode ScrollMode
        {
            get { return (TabControlScrollMode)this.GetValue(ScrollModeProperty); }
            set { this.SetValue(ScrollModeProperty, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned in OnApplyTemplate, which also keeps its Click subscription. The previous
        /// button is unhooked before a new template's button replaces it.
        /// </summary>
        internal ButtonBase LeftScrollButton { get; set; }

        internal ButtonBase RightScrollButton { get; set; }

        /// <summary>
        /// Null until the first layout pass after a template is applied. Most members check it
        /// before use, and every scroll path bails out while it is null.
        /// </summary>
        internal ScrollViewer ScrollViewer { get; set; }

        /// <summary>
        /// The template's "headerPanel" part. All tab positions are measured relative to this
        /// element, and it is the element the scroll animation moves.
        /// </summary>
        private TabPanel TabStrip { get; set; }

        /// <summary>
        /// Left or Right placement makes the strip vertical, so every measurement switches from X,
        /// width and horizontal offset to Y, height and vertical offset.
        /// </summary>
        private bool IsPanelHorizontal
        {
            get
            {
                return (TabStripPlacement == Dock.Top) || (TabStripPlacement == Dock.Bottom);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) calls <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// In simplest terms, this means the method is called just before a UI element
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template children can only be looked up after the base has applied the template.
            base.OnApplyTemplate();
            this.TabStrip = this.GetTemplateChild("headerPanel") as TabPanel;

            // Unhooking the old button first means applying a new template never leaves two
            // subscriptions, or a handler on a button that is no longer shown.
            if (this.LeftScrollButton != null)
            {
                this.LeftScrollButton.Click -= this.OnLeftScrollButtonClick;
            }

            this.LeftScrollButton = this.GetTemplateChild(LeftScrollButtonPartName) as ButtonBase;

            if (this.LeftScrollButton != null)
            {
                this.LeftScrollButton.Click += this.OnLeftScrollButtonClick;
            }

            if (this.RightScrollButton != null)
            {
                this.RightScrollButton.Click -= this.OnRightScrollButtonClick;
            }

            this.RightScrollButton = this.GetTemplateChild(RightScrollButtonPartName) as ButtonBase;

            if (this.RightScrollButton != null)
            {
                this.RightScrollButton.Click += this.OnRightScrollButtonClick;
            }

            // The handler removes itself on its first run, so each template application resolves
            // the ScrollViewer exactly once, after layout has produced it.
            this.LayoutUpdated += this.ResolveScrollViewerOnLayoutUpdated;
            // At this point ScrollViewer may still be null or left over from an earlier template;
            // with null both buttons are disabled until the layout handler runs again.
            this.UpdateScrollButtonsState();
            this.BringSelectedItemIntoView();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Scrolls the <see cref="T:System.Windows.Control.TabControl"/> until the specified object is visible.
        /// </summary>
        /// <param name="item">
        /// The object to bring into view.
        /// </param>
        public void ScrollIntoView(object item)
        {
            // IndexOf returns -1 for an item not in Items, including a null SelectedItem, and that
            // case does nothing.
            int itemIndex = this.Items.IndexOf(item);

            if ((itemIndex != -1) && (this.ScrollViewer is object))
            {
                // ContainerFromIndex yields null when no container has been generated yet, so
                // calling this before layout silently does nothing; BringSelectedItemIntoView
                // defers its call for that reason.
                FrameworkElement container = this.ItemContainerGenerator.ContainerFromIndex(itemIndex) as FrameworkElement;

                if (container is object)
                {
                    ViewportRelation containerDirectionalVisibility = this.CalculateContainerDirectionalVisibility(container);

                    // The visibility test reports which side the tab lies on, and
                    // BringContainerIntoView uses that side to align either the tab's leading or
                    // trailing edge with the viewport.
                    if (containerDirectionalVisibility != ViewportRelation.InView)
                    {
                        this.BringContainerIntoView(container, containerDirectionalVisibility);
                    }
                }
            }
        }

        #endregion

        #region Visual/Logical helpers

        /// <summary>
        /// Runs after each template application and each ScrollViewer size change, so the selected
        /// tab is scrolled back into view when the strip is resized.
        /// </summary>
        internal void BringSelectedItemIntoView()
        {
            Action bringIntoView = new Action(() => this.ScrollIntoView(this.SelectedItem));
            if (this.SelectedIndex != -1)
            {
                // The call is posted twice: first at the default priority, then at Loaded
                // priority. The scroll therefore runs after work already queued and after pending
                // layout, when containers and their sizes exist. Nothing is posted when no tab is
                // selected.
                this.Dispatcher.BeginInvoke(new Action(() => this.Dispatcher.BeginInvoke(bringIntoView, DispatcherPriority.Loaded)));
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Event handler called before keyboard focus changes.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            object selectedItem = this.SelectedItem;

            if (selectedItem is object)
            {
                // Only focus moving onto the selected tab's own container is intercepted; focus
                // aimed at any other element, including elements inside the tab's content, passes
                // through.
                DependencyObject container = this.ItemContainerGenerator.ContainerFromItem(selectedItem);

                if ((container is object) && (e.Source == container))
                {
                    // Marked handled before the base handler runs, so handlers that ignore handled
                    // events do not see this focus change.
                    e.Handled = true;
                }
            }

            base.OnPreviewGotKeyboardFocus(e);
        }

        /// <summary>
        /// Called when the left scroll button has been clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event.
        /// </param>
        [Obsolete("This method will be removed.")]
        protected virtual void OnLeftScrollButtonClick(object sender, RoutedEventArgs e)
        {
            // Without a resolved ScrollViewer a click does nothing. AdjustScrollBarOffset
            // dereferences ScrollViewer without its own check, so this guard matters.
            if (this.ScrollViewer is object)
            {
                switch (this.ScrollMode)
                {
                    case TabControlScrollMode.Pixel:
                        this.AdjustScrollBarOffset(-StepAmount);
                        break;

                    case TabControlScrollMode.Item:
                        this.ScrollOneItemBack();
                        break;

                    default:
                        // Any ScrollMode value other than Pixel and Item falls here and pages back
                        // by a full viewport.
                        this.ScrollOneViewportBack();
                        break;
                }
            }
        }

        /// <summary>
        /// Called when the right scroll button has been clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event.
        /// </param>
        [Obsolete("This method will be removed.")]
        protected virtual void OnRightScrollButtonClick(object sender, RoutedEventArgs e)
        {
            // Mirrors the left handler. Pixel mode passes +StepAmount, and any mode other than
            // Pixel or Item pages forward one viewport.
            if (this.ScrollViewer is object)
            {
                switch (this.ScrollMode)
                {
                    case TabControlScrollMode.Pixel:
                        this.AdjustScrollBarOffset(StepAmount);
                        break;

                    case TabControlScrollMode.Item:
                        this.ScrollOneItemForward();
                        break;

                    default:
                        this.ScrollOneViewportForward();
                        break;
                }
            }
        }

        #endregion

        #region Private methods

        private void ResolveScrollViewerOnLayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribing first makes this a one-shot handler: layout passes fire often, and the
            // part only needs resolving once per template.
            this.LayoutUpdated -= this.ResolveScrollViewerOnLayoutUpdated;

            if (this.ScrollViewer is object)
            {
                // Old ScrollViewer events are detached so a replaced template's viewer no longer
                // drives this control.
                this.ScrollViewer.SizeChanged -= this.ScrollViewer_SizeChanged;
                this.ScrollViewer.ScrollChanged -= this.ScrollViewer_ScrollChanged;
            }

            this.ScrollViewer = this.GetTemplateChild(ScrollViewerPartName) as ScrollViewer;

            if (this.ScrollViewer is object)
            {
                this.ScrollViewer.SizeChanged += this.ScrollViewer_SizeChanged;
                this.ScrollViewer.ScrollChanged += this.ScrollViewer_ScrollChanged;
                this.UpdateScrollButtonsState();
                // With KeyboardNavigationMode.Once, the Tab key treats the scroll viewer and all
                // its tabs as a single stop.
                this.SetTabStripTabNavigationMode(KeyboardNavigationMode.Once);
                this.ScrollTabStripToStartBound();
            }
        }

        /// <summary>
        /// Called after template application, on every ScrollChanged and when a scroll animation
        /// completes. It keeps the buttons enabled only while there is room to scroll in that
        /// direction.
        /// </summary>
        private void UpdateScrollButtonsState()
        {
            if (this.LeftScrollButton is object)
            {
                this.LeftScrollButton.IsEnabled = this.CanScrollBack();
            }

            if (this.RightScrollButton is object)
            {
                this.RightScrollButton.IsEnabled = this.CanScrollForward();
            }
        }

        /// <summary>
        /// Forward scrolling is possible while the viewport's far edge differs from the strip's far
        /// edge (its size plus both margins). Example: offset 200 + viewport 300 − width 500 = 0
        /// gives false; at offset 100 the result is −100, which gives true.
        /// </summary>
        private bool CanScrollForward()
        {
            if ((this.ScrollViewer is object) && (this.TabStrip is object))
            {
                if (this.IsPanelHorizontal)
                {
                    return
                        (this.ScrollViewer.HorizontalOffset + this.ScrollViewer.ViewportWidth -
                         this.TabStrip.ActualWidth - this.TabStrip.Margin.Left - this.TabStrip.Margin.Right) != 0;
                }

                return
                    (this.ScrollViewer.VerticalOffset + this.ScrollViewer.ViewportHeight -
                   this.TabStrip.ActualHeight - this.TabStrip.Margin.Top - this.TabStrip.Margin.Bottom) != 0;
            }

            return false;
        }

        /// <summary>
        /// Back scrolling is possible whenever the offset along the strip's axis is above zero.
        /// Without a ScrollViewer both directions report false, which disables both buttons.
        /// </summary>
        private bool CanScrollBack()
        {
            if (this.ScrollViewer is object)
            {
                if (this.IsPanelHorizontal)
                {
                    return this.ScrollViewer.HorizontalOffset > 0;
                }

                return this.ScrollViewer.VerticalOffset > 0;
            }

            return false;
        }

        /// <summary>
        /// Sets the tabstrip tab navigation.
        /// </summary>
        /// <param name="mode">
        /// The mode.
        /// </param>
        private void SetTabStripTabNavigationMode(KeyboardNavigationMode mode)
        {
            if (this.ScrollViewer is object)
            {
                // Sets the attached KeyboardNavigation.TabNavigation value on the ScrollViewer, so
                // Tab-key movement applies to the viewer and the tabs inside it.
                KeyboardNavigation.SetTabNavigation(this.ScrollViewer, mode);
            }
        }

        /// <summary>
        /// Only horizontal strips are moved. Offset 0 puts the strip at its start, so the first
        /// tabs show.
        /// </summary>
        private void ScrollTabStripToStartBound()
        {
            if (this.ScrollViewer is object)
            {
                // Vertical strips keep whatever vertical offset they have.
                if ((this.TabStripPlacement == Dock.Top) || (this.TabStripPlacement == Dock.Bottom))
                {
                    Action scroll = new Action(() => this.ScrollViewer.ScrollToHorizontalOffset(0));
                    // Posted twice, with the inner post at SystemIdle, so the reset runs only
                    // after the queued work and layout at higher priorities have been processed.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        this.Dispatcher.BeginInvoke(scroll, DispatcherPriority.SystemIdle)));
                }
            }
        }

        /// <summary>
        /// Adjusts the scrollbar offset by a specified positive or negative value.
        /// </summary>
        /// <param name="adjustment">
        /// The adjustment.
        /// </param>
        private void AdjustScrollBarOffset(double adjustment)
        {
            // Forward steps are clamped to the space left after the viewport. Example: strip width
            // 500, offset 100, viewport 300 leaves 100, so a 300-pixel page becomes 100. After
            // this clamp a positive value cannot go negative, so at most one of the two branches
            // changes it.
            if (adjustment > 0)
            {
                adjustment = this.CoerceScrollForward(adjustment);
            }

            // Back steps are clamped to the current offset. Example: at offset 10, a −16 step
            // becomes −10, so the strip stops at its start.
            if (adjustment < 0)
            {
                adjustment = -this.CoerceScrollBack(-adjustment);
            }

            // Without the header panel there is no strip to slide, so nothing is scrolled.
            if (this.TabStrip is null)
            {
                return;
            }
             
           // Precondition: ScrollViewer is non-null here. Every caller checks it directly or
           // through its own caller before reaching this method.
           if (this.IsPanelHorizontal)
            {
                // The ScrollViewer offset moves by the full clamped step at once; the animation
                // below only affects how the header panel is drawn.
                this.ScrollViewer.ScrollToHorizontalOffset(adjustment + this.ScrollViewer.HorizontalOffset);
           
                double currentTranslation = 0.0;

                if (this.TabStrip.RenderTransform is object)
                {
                    // The header panel's current render translation along X is read by
                    // transforming the origin. It is added to the step, so a click during a
                    // running animation starts from where the panel is drawn.
                    currentTranslation = this.TabStrip.RenderTransform.Transform(new Point()).X;
                }

                adjustment = adjustment + currentTranslation;

                // The animation is built with the AnimationExtensions helpers. When it completes
                // it refreshes the buttons' enabled state, because the final offset is known by
                // then.
                AnimationExtensions.Create()
                    .Animate(this.TabStrip)
                    .EnsureDefaultTransforms()
                    .MoveX(new double[] { 0, adjustment, 0.5, 0 })
                    .Easings(Animations.Easings.SlideUp1)
                    .AdjustSpeed()
                    .OnComplete(this.UpdateScrollButtonsState)
                    .PlayIfPossible(this);
            }
            else
            {
                // Same sequence as the horizontal branch, using the vertical offset, the Y
                // translation and MoveY.
                this.ScrollViewer.ScrollToVerticalOffset(adjustment + this.ScrollViewer.VerticalOffset);

                double currentTranslation = 0.0;

                if (this.TabStrip.RenderTransform is object)
                {
                    currentTranslation = this.TabStrip.RenderTransform.Transform(new Point()).Y;
                }

                adjustment = adjustment + currentTranslation;

                AnimationExtensions.Create()
                    .Animate(this.TabStrip)
                    .EnsureDefaultTransforms()
                    .MoveY(new double[] { 0, adjustment, 0.5, 0 })
                    .Easings(Animations.Easings.SlideUp1)
                    .AdjustSpeed()
                    .OnComplete(this.UpdateScrollButtonsState)
                    .PlayIfPossible(this);
            }
        }

        /// <summary>
        /// Coerces the scroll value if it's forward of what we want.
        /// </summary>
        /// <param name="desiredScroll">
        /// The desired scroll.
        /// </param>
        /// <returns>
        /// The coerced scroll value.
        /// </returns>
        private double CoerceScrollForward(double desiredScroll)
        {
            // Returns the requested forward step limited to the range [0, remaining], where
            // remaining is the strip size plus both margins minus offset and viewport. Example:
            // width 500, offset 200, viewport 300 gives remaining 0, so any step becomes 0.
            if ((this.ScrollViewer is object) && (this.TabStrip is object))
            {
                if (this.IsPanelHorizontal)
                {
                    return
                        Math.Max(
                         Math.Min(
                          (this.TabStrip.ActualWidth + this.TabStrip.Margin.Left + this.TabStrip.Margin.Right) -
                          this.ScrollViewer.HorizontalOffset - this.ScrollViewer.ViewportWidth, desiredScroll), 0);
                }

                return Math.Max(
                   Math.Min((this.TabStrip.ActualHeight + this.TabStrip.Margin.Top + this.TabStrip.Margin.Bottom) -
                    this.ScrollViewer.VerticalOffset - this.ScrollViewer.ViewportHeight, desiredScroll), 0);
            }

            // Without a ScrollViewer or a header panel the request is returned unchanged.
            return desiredScroll;
        }

        /// <summary>
        /// Coerces the scroll value if it's backwards of what we want.
        /// </summary>
        /// <param name="desiredScroll">
        /// The desired scroll.
        /// </param>
        /// <returns>
        /// The coerced scroll value.
        /// </returns>
        private double CoerceScrollBack(double desiredScroll)
        {
            // Limits a back step, passed as a positive number, to [0, current offset]. Example:
            // offset 40 and request 300 yields 40.
            if (this.ScrollViewer is object)
            {
                if (this.IsPanelHorizontal)
                {
                    return Math.Max(0, Math.Min(this.ScrollViewer.HorizontalOffset, desiredScroll));
                }

                return Math.Max(0, Math.Min(this.ScrollViewer.VerticalOffset, desiredScroll));
            }

            return desiredScroll;
        }

        /// <summary>
        /// Scrolls one tab item back.
        /// </summary>
        private void ScrollOneItemBack()
        {
            // The header panel is needed here because tab positions are measured in its
            // coordinates.
            if (this.HasItems && (this.ScrollViewer is object) && (this.TabStrip is object))
            {
                TabItem container = null;

                if (this.IsPanelHorizontal)
                {
                    // The containers are walked in reverse, skipping every tab whose leading edge
                    // is at or past the current offset. The first tab kept is the nearest one that
                    // starts before the viewport. Example: at offset 120, tabs starting at 200,
                    // 160 and 80 lead to the tab at 80.
                    container =
                        this.GetContainers<TabItem>()
                            .Reverse()
                            .SkipWhile(
                             item =>
                                {
                                    double itemLeftEdge = 0.0;

                                    // TransformToVisual throws ArgumentException when the tab and
                                    // the panel share no visual ancestor, for example before the
                                    // tab is connected. The edge then stays 0, which places the
                                    // tab at the strip's start.
                                    try
                                    {
                                        itemLeftEdge =
                                            item.TransformToVisual(this.TabStrip)
                                                .Transform(new Point())
                                                .X;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }

                                    // we want to skip all items that are completely(1) or partially(2) visible, as we want to scroll all the way back to the next complete item
                                    // (1) relative offset is greater than zero and lower than the viewport width
                                    //    (in other words, its left edge is visible and entirely on viewport side)
                                    // (2) its left edge is not visible because it is located before the viewport left edge,
                                    //    but its right edge is visible because it is offsetted further than the viewport left edge 
                                    return (itemLeftEdge >= this.ScrollViewer.HorizontalOffset);
                                }).FirstOrDefault();
                }
                else
                {
                    container =
                        this.GetContainers<TabItem>()
                            .Reverse()
                            .SkipWhile(
                             item =>
                                {
                                    double itemTopEdge = 0.0;

                                    try
                                    {
                                        itemTopEdge =
                                            item.TransformToVisual(this.TabStrip)
                                                .Transform(new Point())
                                                .Y;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }

                                    // we want to skip all items that are completely(1) or partially(2) visible, as we want to scroll all the way back to the next complete item
                                    // (1) relative offset is greater than zero and lower than the viewport width
                                    //    (in other words, its left edge is visible and entirely on viewport side)
                                    // (2) its left edge is not visible because it is located before the viewport left edge,
                                    //    but its right edge is visible because it is offsetted further than the viewport left edge 
                                    return (itemTopEdge >= this.ScrollViewer.VerticalOffset);
                                }).FirstOrDefault();
                }

                if (container is object)
                {
                    // BeforeViewport makes BringContainerIntoView align the chosen tab's leading
                    // edge with the viewport's leading edge.
                    this.BringContainerIntoView(container, ViewportRelation.BeforeViewport);
                }

            }
        }

        /// <summary>
        /// Scrolls the viewport backwards.
        /// </summary>
        private void ScrollOneViewportBack()
        {
            if (this.HasItems && (this.ScrollViewer is object))
            {
                if (this.IsPanelHorizontal)
                {
                    // Paging back requests a full viewport; AdjustScrollBarOffset trims it at the
                    // start of the strip.
                    this.AdjustScrollBarOffset(-this.ScrollViewer.ViewportWidth);
                }
                else
                {
                    this.AdjustScrollBarOffset(-this.ScrollViewer.ViewportHeight);
                }
            }
        }

        /// <summary>
        /// Scrolls the viewport forwards.
        /// </summary>
        private void ScrollOneViewportForward()
        {
            if (this.HasItems && (this.ScrollViewer is object))
            {
                if (this.IsPanelHorizontal)
                {
                    // Paging forward requests a full viewport; AdjustScrollBarOffset trims it so
                    // the strip's end is not passed.
                    this.AdjustScrollBarOffset(this.ScrollViewer.ViewportWidth);
                }
                else
                {
                    this.AdjustScrollBarOffset(this.ScrollViewer.ViewportHeight);
                }
            }
        }

        /// <summary>
        /// Scrolls forwards one item.
        /// </summary>
        private void ScrollOneItemForward()
        {
            if (this.HasItems && (this.ScrollViewer is object) && (this.TabStrip is object))
            {
                TabItem container = null;

                if (this.IsPanelHorizontal)
                {
                    // Tabs are walked in container order, skipping each one whose far edge ends
                    // less than PartiallyVisibleThreshold past the viewport's far edge. Example:
                    // offset 100, viewport 300 and a tab at 350 with width 100 give 450 − 400 = 50
                    // ≥ 6, so that tab is chosen.
                    container =
                        this.GetContainers<TabItem>()
                            .SkipWhile(
                             item =>
                                {
                                    double itemLeftEdge = 0.0;

                                    try
                                    {
                                        itemLeftEdge =
                                            item.TransformToVisual(this.TabStrip)
                                                .Transform(new Point())
                                                .X;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }

                                    // Both strip margins are added, which matches the forward
                                    // measures in CanScrollForward and CoerceScrollForward.
                                    return
                                        (itemLeftEdge + item.ActualWidth + this.TabStrip.Margin.Left + this.TabStrip.Margin.Right - 
                                         this.ScrollViewer.HorizontalOffset - this.ScrollViewer.ViewportWidth) < PartiallyVisibleThreshold;
                                }).FirstOrDefault();
                }
                else
                {
                    container =
                        this.GetContainers<TabItem>()
                            .SkipWhile(
                             item =>
                                {
                                    double itemTopEdge = 0.0;

                                    try
                                    {
                                        itemTopEdge =
                                            item.TransformToVisual(this.TabStrip)
                                                .Transform(new Point())
                                                .Y;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }

                                    return
                                        (itemTopEdge + item.ActualHeight + this.TabStrip.Margin.Top + this.TabStrip.Margin.Bottom -
                                         this.ScrollViewer.VerticalOffset - this.ScrollViewer.ViewportHeight) < PartiallyVisibleThreshold;
                                }).FirstOrDefault();                    
                }

                // When every tab is skipped, FirstOrDefault gives null and nothing scrolls.
                if (container is object)
                {
                    // AfterViewport makes BringContainerIntoView align the chosen tab's trailing
                    // edge with the viewport's far edge.
                    this.BringContainerIntoView(container, ViewportRelation.AfterViewport);
                }
            }
        }

        /// <summary>
        /// Turns a tab's position into a signed step for AdjustScrollBarOffset: negative to bring a
        /// leading edge back to the viewport start, positive to bring a trailing edge up to the
        /// viewport end. Any relation other than BeforeViewport is treated as AfterViewport.
        /// </summary>
        private void BringContainerIntoView(FrameworkElement container, ViewportRelation currentRelativePosition)
        {
            if (this.TabStrip is object)
            {
                double offsetToFirstPosition = 0.0;

                if (this.IsPanelHorizontal)
                {
                    double itemLeft = 0.0;

                    try
                    {
                        itemLeft =
                            container.TransformToVisual(this.TabStrip)
                                .Transform(new Point())
                                .X;
                    }
                    catch (ArgumentException)
                    {
                    }

                    double itemRight = itemLeft + container.ActualWidth;

                    if (currentRelativePosition == ViewportRelation.BeforeViewport)
                    {
                        // Example: a tab at 80 with offset 120 and no margins gives −40, a
                        // 40-pixel step back that lines the tab up with the viewport start.
                        offsetToFirstPosition = (itemLeft - this.ScrollViewer.HorizontalOffset +
                                      this.TabStrip.Margin.Left + this.TabStrip.Margin.Right);
                    }
                    else
                    {
                        // Example: a tab at 400 with width 100 gives right edge 500; with offset
                        // 100 and viewport 300 the step is 500 − 100 − 300 = 100 forward.
                        offsetToFirstPosition = (itemRight - this.ScrollViewer.HorizontalOffset -
                                      this.ScrollViewer.ViewportWidth +
                                      this.TabStrip.Margin.Left + this.TabStrip.Margin.Right);
                    }
                }
                else
                {
                    double itemTop = 0.0;

                    try
                    {
                        itemTop =
                            container.TransformToVisual(this.TabStrip)
                                .Transform(new Point())
                                .Y;
                    }
                    catch (ArgumentException)
                    {
                    }

                    double itemBottom = itemTop + container.ActualHeight;

                    if (currentRelativePosition == ViewportRelation.BeforeViewport)
                    {
                        // Vertical counterpart of the BeforeViewport step: the tab's top minus the
                        // offset, plus the top and bottom margins.
                        offsetToFirstPosition = (itemTop - this.ScrollViewer.VerticalOffset +
                                      this.TabStrip.Margin.Top + this.TabStrip.Margin.Bottom);
                    }
                    else
                    {
                        // Vertical counterpart of the AfterViewport step: the tab's bottom edge
                        // minus the offset and the viewport height, plus the top and bottom
                        // margins.
                        offsetToFirstPosition = (itemBottom - this.ScrollViewer.VerticalOffset -
                                      this.ScrollViewer.ViewportHeight +
                                      this.TabStrip.Margin.Top + this.TabStrip.Margin.Bottom);
                    }
                }

                AdjustScrollBarOffset(offsetToFirstPosition);
            }
        }

        /// <summary>
        /// A resized viewport can hide the selected tab, so it is brought back into view. The work
        /// is deferred through the dispatcher, so it runs after the new size is laid out.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.BringSelectedItemIntoView();
        }

        /// <summary>
        /// Any offset change, whether from the buttons, ScrollIntoView or the start reset,
        /// refreshes the buttons' enabled state.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateScrollButtonsState();
        }

        /// <summary>
        /// Callers must have a ScrollViewer, because both helpers read its scroll bar visibility
        /// before any null check.
        /// </summary>
        private ViewportRelation CalculateContainerDirectionalVisibility(FrameworkElement container)
        {
            if (this.IsPanelHorizontal)
            {
                return this.CalculateContainerHorizontalVisibility(container);
            }

            return this.CalculateContainerVerticalVisibility(container);
        }

        private ViewportRelation CalculateContainerHorizontalVisibility(FrameworkElement container)
        {
            // A collapsed computed scroll bar is taken to mean there is nothing to scroll, so
            // every tab is reported in view.
            if (this.ScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Collapsed)
            {
                // nothing to do if scroll bars aren't visible
                return ViewportRelation.InView;
            }

            if (this.TabStrip is object)
            {
                double itemLeft = 0.0;

                try
                {
                    itemLeft =
                        container.TransformToVisual(this.TabStrip)
                            .Transform(new Point())
                            .X;
                }
                catch (ArgumentException)
                {
                }

                double itemRight = itemLeft + container.ActualWidth;

                // if item is before viewport
                if (itemLeft - this.ScrollViewer.HorizontalOffset < 0)
                {
                    return ViewportRelation.BeforeViewport;
                }

                // if item is after viewport
                if ((itemRight - this.ScrollViewer.HorizontalOffset) > this.ScrollViewer.ViewportWidth)
                {
                    return ViewportRelation.AfterViewport;
                }
            }

            return ViewportRelation.InView;
        }

        private ViewportRelation CalculateContainerVerticalVisibility(FrameworkElement container)
        {
            // Vertical counterpart, driven by the computed vertical scroll bar visibility.
            if (this.ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Collapsed)
            {
                // nothing to do if scroll bars aren't visible
                return ViewportRelation.InView;
            }

            if (this.TabStrip is object)
            {
                double itemTop = 0.0;

                try
                {
                    itemTop =
                        container.TransformToVisual(this.TabStrip)
                            .Transform(new Point())
                            .Y;
                }
                catch (ArgumentException)
                {
                }

                double itemBottom = itemTop + container.ActualHeight;

                // if item is before viewport
                if (itemTop - this.ScrollViewer.VerticalOffset < 0)
                {
                    return ViewportRelation.BeforeViewport;
                }

                // if item is after viewport
                if ((itemBottom - this.ScrollViewer.VerticalOffset) > this.ScrollViewer.ViewportHeight)
                {
                    return ViewportRelation.AfterViewport;
                }
            }

            return ViewportRelation.InView;
        }

        #endregion
    }
}
