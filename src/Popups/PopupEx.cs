/*
 * Extends the WPF Popup with its own placement search. Reflection handles for the base Popup's
 * non-public fields, properties and methods are resolved once in the static constructor. Metadata
 * overrides for PlacementTarget, the offsets, Child and Placement route their changes into
 * Reposition, which moves itself onto the dispatcher thread. Reposition either computes a fixed
 * screen point (RepositionAbsoluteInternal) or runs TryRepositionInternal. That method tries a
 * list of target/child interest-point pairings, keeps the one whose child rectangle overlaps the
 * monitor most, can clamp it back onto the screen, and moves the popup window with SetWindowPos.
 * The result is published as CurrentPlacement and NudgedTranslation and announced through
 * PlacementChanged or NudgedTranslationChanged.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

using QuareFen.Wpf.Windows.FrameworkFork;
using QuareFen.Wpf.Controls.Popups.Helpers;
using QuareFen.Wpf.Controls.Popups.Wrappers;

namespace QuareFen.Wpf.Controls.Popups
{
    /// <summary>
    /// A Popup that chooses among several candidate positions around its target. OnOpened must run
    /// before the device scale factors and the AutoResized hook are in place; until then the scale
    /// factors stay at 1.
    /// </summary>
    public class PopupEx : System.Windows.Controls.Primitives.Popup
    {
        #region Fields

        /// <summary>
        /// Base Popup metadata for each overridden property, captured before OverrideMetadata runs.
        /// The static change callbacks can then forward to the base callback when the sender is not
        /// a PopupEx.
        /// </summary>
        private static PropertyMetadata placementTargetPropertyMetadata;
        private static PropertyMetadata horizontalOffsetPropertyMetadata;
        private static PropertyMetadata verticalOffsetPropertyMetadata;
        private static PropertyMetadata childPropertyMetadata;
        private static PropertyMetadata placementPropertyMetadata;
        /// <summary>
        /// The public static PlacementTargetProperty field of the base Popup, looked up by name in
        /// the static constructor.
        /// </summary>
        private static FieldInfo placementTargetField;

        /// <summary>
        /// Each member is a distinct power of two, so several can be combined into one mask and
        /// tested against the BitVector32 exposed by _cacheValid.
        /// </summary>
        protected enum CacheBits
        {
            CaptureEngaged = 1,
            IsTransparent = 2,
            OnClosedHandlerReopen = 4,
            DropOppositeSet = 8,
            DropOpposite = 16,
            AnimateFromRight = 32,
            AnimateFromBottom = 64,
            HitTestable = 128,
            IsDragDropActive = 256,
            IsIgnoringMouseEvents = 512,
        }

        #region Non-public fields

        /// <summary>
        /// Used for comparisons where double precision issues.
        /// </summary>
        private const double Tolerance = 0.01;

        /// <summary>
        /// Private instance fields of the base Popup, found by name. GetField returns null when no
        /// field of that name exists, so every accessor that reads these depends on the names
        /// matching the Popup type loaded at run time.
        /// </summary>
        private static readonly FieldInfo popupRootFieldInfo;
        private static readonly FieldInfo secHelperFieldInfo;
        private static readonly FieldInfo positionInfoFieldInfo;
        private static readonly FieldInfo cacheValidFieldInfo;

        /// <summary>
        /// Non-public base properties, read and written through the public IsTransparent and
        /// DropOpposite wrappers below.
        /// </summary>
        private static readonly PropertyInfo isTransparentPropertyInfo;
        private static readonly PropertyInfo dropOppositePropertyInfo;

        /// <summary>
        /// Non-public base properties that are set from the chosen child corner in
        /// TryRepositionInternal.
        /// </summary>
        private static readonly PropertyInfo animateFromRightPropertyInfo;
        private static readonly PropertyInfo animateFromBottomPropertyInfo;

        /// <summary>
        /// Non-public base methods. onWindowResizeMethodInfo is only turned into a delegate so
        /// OnOpened can detach the base handler from AutoResized; the other two are called through
        /// the public wrappers GetMouseRect and pushTextRenderingMode.
        /// </summary>
        private static readonly MethodInfo getMouseRectMethodInfo;
        private static readonly MethodInfo onWindowResizeMethodInfo;
        private static readonly MethodInfo pushTextRenderingModeMethodInfo;

        /// <summary>
        /// The placement target's origin in its visual root's coordinates, as seen on the last
        /// LayoutUpdated. A reposition is queued only when this point changes, so layout passes
        /// that leave the target in place cost nothing.
        /// </summary>
        private Point lastRelativePlacement;

        /// <summary>
        /// Device pixels per device-independent unit, taken from M11 and M22 of the popup window's
        /// TransformToDevice in OnOpened. At 150% scaling M11 is 1.5, so a 30-pixel nudge is
        /// reported as 20 units; the default of 1 leaves values unchanged before the popup has
        /// opened.
        /// </summary>
        private double scaleFactorX = 1;
        private double scaleFactorY = 1;

        /// <summary>
        /// BitVector32 is a struct, so the getter hands back an unboxed copy. Changing a bit only
        /// takes effect if the modified copy is written back through the setter.
        /// </summary>
        protected BitVector32 _cacheValid
        {
            get
            {
                // Unboxes the current value of the base Popup's private field on every read.
                return (BitVector32)cacheValidFieldInfo.GetValue(this);
            }
            set
            {
                // Boxes the vector and stores it back into the base Popup's field.
                cacheValidFieldInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Builds a fresh wrapper around the base field on every read, so it always reflects the
        /// base Popup's current helper. Callers that use it several times keep one local copy.
        /// </summary>
        private PopupSecurityHelperWrapper _secHelper
        {
            get
            {
                return new PopupSecurityHelperWrapper(secHelperFieldInfo.GetValue(this));
            }
        }

        /// <summary>
        /// Like _secHelper, each read wraps the current field value. Callers test Value for null,
        /// since the popup root may not exist yet.
        /// </summary>
        internal PopupRootSecurityCriticalDataForSetWrapper _popupRoot
        {
            get
            {
                return new PopupRootSecurityCriticalDataForSetWrapper(popupRootFieldInfo.GetValue(this));
            }
        }

        /// <summary>
        /// The getter wraps whatever object the base field holds, which may be null;
        /// GetPlacementTargetInterestPoints checks Instance for that. The setter stores the wrapped
        /// Instance back into the field.
        /// </summary>
        private PositionInfo _positionInfo
        {
            get
            {
                return new PositionInfo(positionInfoFieldInfo.GetValue(this));
            }
            set
            {
                // Writes only the underlying object, not the wrapper.
                positionInfoFieldInfo.SetValue(this, value.Instance);
            }
        }

        /// <summary>
        /// The window that hosts the placement target, refreshed on every target change and layout
        /// pass through Window.GetWindow. It is null while the target sits in no Window.
        /// </summary>
        public Window PlacementTargetWindow { get; private set; }

        #endregion Non-public fields

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Resolves the reflection handles, registers the new properties, then captures the base
        /// metadata. The capture must come before OverrideMetadata so that GetMetadata for the
        /// Popup type still returns the base entry with its original callbacks and defaults.
        /// </summary>
        static PopupEx()
        {
            // Public static field, hence Static | Public rather than the instance flags used
            // below.
            placementTargetField = typeof(System.Windows.Controls.Primitives.Popup).GetField("PlacementTargetProperty", BindingFlags.Static | BindingFlags.Public);

            // Private instance fields of the base Popup whose values the wrapper properties above
            // read and write.
            popupRootFieldInfo = typeof(System.Windows.Controls.Primitives.Popup).GetField("_popupRoot", BindingFlags.Instance | BindingFlags.NonPublic);
            secHelperFieldInfo = typeof(System.Windows.Controls.Primitives.Popup).GetField("_secHelper", BindingFlags.Instance | BindingFlags.NonPublic);
            positionInfoFieldInfo = typeof(System.Windows.Controls.Primitives.Popup).GetField("_positionInfo", BindingFlags.Instance | BindingFlags.NonPublic);
            cacheValidFieldInfo = typeof(System.Windows.Controls.Primitives.Popup).GetField("_cacheValid", BindingFlags.Instance | BindingFlags.NonPublic);

            // Non-public instance properties, used through the reflection wrapper region.
            isTransparentPropertyInfo = typeof(System.Windows.Controls.Primitives.Popup).GetProperty("IsTransparent", BindingFlags.Instance | BindingFlags.NonPublic);
            dropOppositePropertyInfo = typeof(System.Windows.Controls.Primitives.Popup).GetProperty("DropOpposite", BindingFlags.Instance | BindingFlags.NonPublic);
            animateFromRightPropertyInfo = typeof(System.Windows.Controls.Primitives.Popup).GetProperty("AnimateFromRight", BindingFlags.Instance | BindingFlags.NonPublic);
            animateFromBottomPropertyInfo = typeof(System.Windows.Controls.Primitives.Popup).GetProperty("AnimateFromBottom", BindingFlags.Instance | BindingFlags.NonPublic);

            // Non-public instance methods, invoked with this instance as the target.
            getMouseRectMethodInfo = typeof(System.Windows.Controls.Primitives.Popup).GetMethod("GetMouseRect", BindingFlags.Instance | BindingFlags.NonPublic);
            onWindowResizeMethodInfo = typeof(System.Windows.Controls.Primitives.Popup).GetMethod("OnWindowResize", BindingFlags.Instance | BindingFlags.NonPublic);
            pushTextRenderingModeMethodInfo = typeof(System.Windows.Controls.Primitives.Popup).GetMethod("pushTextRenderingMode", BindingFlags.Instance | BindingFlags.NonPublic);

            // The offset applied on top of the chosen pairing to keep the popup on screen; it
            // defaults to a zero vector.
            NudgedTranslationProperty = DependencyProperty.Register("NudgedTranslation",
                typeof(Vector),
                typeof(PopupEx),
                new PropertyMetadata(new Vector()));

            // Read-only from outside: only the protected setter can write it, through this key. It
            // defaults to Bottom until the first reposition.
            CurrentPlacementPropertyKey = DependencyProperty.RegisterReadOnly("CurrentPlacement",
                typeof(PlacementMode),
                typeof(PopupEx),
                new FrameworkPropertyMetadata(PlacementMode.Bottom, FrameworkPropertyMetadataOptions.None));
            // The public identifier that GetValue and bindings use for the read-only property.
            CurrentPlacementProperty = CurrentPlacementPropertyKey.DependencyProperty;

            // This and the following boolean switches all default to false, so the default
            // behaviour is the four-candidate search with clamping.
            UseSystemMenuDropAlignmentParameterProperty = DependencyProperty.Register("UseSystemMenuDropAlignmentParameter",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            UseLegacyBottomLeftRightInterestPointsProperty = DependencyProperty.Register("UseLegacyBottomLeftRightInterestPoints",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            UseLegacyOppositePlacementOnlyProperty = DependencyProperty.Register("UseLegacyOppositePlacementOnly",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            SurpassOffScreenNudgeProperty = DependencyProperty.Register("SurpassOffScreenNudge",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            KeepLeftRightAfterFlipProperty = DependencyProperty.Register("KeepLeftRightAfterFlip",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            UseAbsolutePositioningProperty = DependencyProperty.Register("UseAbsolutePositioning",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            OpenAtMouseProperty = DependencyProperty.Register("OpenAtMouse",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            UseFlowDirectionInAbsolutePositionProperty = DependencyProperty.Register("UseFlowDirectionInAbsolutePosition",
                typeof(bool),
                typeof(PopupEx),
                new PropertyMetadata(false));

            // Base metadata read through the Popup type, before PopupEx gets its own entries
            // below.
            placementTargetPropertyMetadata = PlacementTargetProperty.GetMetadata(typeof(System.Windows.Controls.Primitives.Popup));
            horizontalOffsetPropertyMetadata = HorizontalOffsetProperty.GetMetadata(typeof(System.Windows.Controls.Primitives.Popup));
            verticalOffsetPropertyMetadata = VerticalOffsetProperty.GetMetadata(typeof(System.Windows.Controls.Primitives.Popup));
            childPropertyMetadata = ChildProperty.GetMetadata(typeof(System.Windows.Controls.Primitives.Popup));
            placementPropertyMetadata = PlacementProperty.GetMetadata(typeof(System.Windows.Controls.Primitives.Popup));

            // PlacementTarget keeps a null default and gets the handler that moves the target
            // event subscriptions.
            PlacementTargetProperty.OverrideMetadata(typeof(PopupEx),
                new FrameworkPropertyMetadata(null, OnPlacementTargetChanged));
            // Both offsets share one callback, which tells them apart by e.Property. The base
            // defaults are kept.
            HorizontalOffsetProperty.OverrideMetadata(typeof(PopupEx),
                new FrameworkPropertyMetadata(horizontalOffsetPropertyMetadata.DefaultValue, OnOffsetChanged));
            VerticalOffsetProperty.OverrideMetadata(typeof(PopupEx),
                new FrameworkPropertyMetadata(verticalOffsetPropertyMetadata.DefaultValue, OnOffsetChanged));
            // Child changes are routed so the popup root, the logical tree and the position are
            // updated together.
            ChildProperty.OverrideMetadata(typeof(PopupEx),
                new FrameworkPropertyMetadata(childPropertyMetadata.DefaultValue, OnChildChanged));
            // Any change of Placement repositions an open popup.
            PlacementProperty.OverrideMetadata(typeof(PopupEx),
                new FrameworkPropertyMetadata(placementPropertyMetadata.DefaultValue, OnPlacementPropertyChanged));
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Raised after a reposition that lands on a different placement mode than before.
        /// </summary>
        public event EventHandler<PlacementChangedEventArgs> PlacementChanged;

        /// <summary>
        /// Raised when the placement mode stays the same but the on-screen nudge changes.
        /// </summary>
        public event EventHandler<NudgedTranslationChangedEventArgs> NudgedTranslationChanged;

        #endregion Events

        #region Dependency Property

        #region NudgedTranslation

        /// <summary>
        /// In device-independent units: the pixel clamp applied in TryRepositionInternal, divided
        /// by the scale factors.
        /// </summary>
        public static readonly DependencyProperty NudgedTranslationProperty;

        public Vector NudgedTranslation
        {
            get
            {
                return (Vector)GetValue(NudgedTranslationProperty);
            }
            set
            {
                SetValue(NudgedTranslationProperty, value);
            }
        }

        #endregion

        #region CurrentPlacement

        /// <summary>
        /// Kept private so that only this class and derived classes, through the protected setter,
        /// can change CurrentPlacement.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentPlacementPropertyKey;

        /// <summary>
        /// The placement mode of the pairing actually used. After a flip it can differ from
        /// Placement, for example Top when Bottom was asked for.
        /// </summary>
        public static readonly DependencyProperty CurrentPlacementProperty;

        public PlacementMode CurrentPlacement
        {
            get
            {
                return (PlacementMode)GetValue(CurrentPlacementProperty);
            }
            protected set
            {
                SetValue(CurrentPlacementPropertyKey, value);
            }
        }

        #endregion CurrentPlacement

        #region UseSystemMenuDropAlignmentParameter

        /// <summary>
        /// The menu-drop pairings, aligned on the right edge, are used only when this is true and
        /// SystemParameters.MenuDropAlignment is also true.
        /// </summary>
        public static readonly DependencyProperty UseSystemMenuDropAlignmentParameterProperty;

        public bool UseSystemMenuDropAlignmentParameter
        {
            get
            {
                return (bool)GetValue(UseSystemMenuDropAlignmentParameterProperty);
            }
            set
            {
                SetValue(UseSystemMenuDropAlignmentParameterProperty, value);
            }
        }

        #endregion UseSystemMenuDropAlignmentParameter

        #region UseLegacyBottomLeftRightInterestPoints

        /// <summary>
        /// For Left and Right, gives four same-axis pairings (top- and bottom-aligned on both
        /// sides) instead of two sides plus two top/bottom candidates.
        /// </summary>
        public static readonly DependencyProperty UseLegacyBottomLeftRightInterestPointsProperty;

        public bool UseLegacyBottomLeftRightInterestPoints
        {
            get
            {
                return (bool)GetValue(UseLegacyBottomLeftRightInterestPointsProperty);
            }
            set
            {
                SetValue(UseLegacyBottomLeftRightInterestPointsProperty, value);
            }
        }

        #endregion UseLegacyBottomLeftRightInterestPoints

        #region UseLegacyOppositePlacementOnly

        /// <summary>
        /// Limits Top, Bottom, Left and Right to the requested side and its opposite. It also lets
        /// a candidate with no on-screen area be accepted in TryRepositionInternal.
        /// </summary>
        public static readonly DependencyProperty UseLegacyOppositePlacementOnlyProperty;

        public bool UseLegacyOppositePlacementOnly
        {
            get
            {
                return (bool)GetValue(UseLegacyOppositePlacementOnlyProperty);
            }
            set
            {
                SetValue(UseLegacyOppositePlacementOnlyProperty, value);
            }
        }

        #endregion UseLegacyOppositePlacementOnly

        #region SurpassOffScreenNudge

        /// <summary>
        /// When true, TryRepositionInternal skips the clamping step, so the popup may extend past
        /// the monitor edge.
        /// </summary>
        public static readonly DependencyProperty SurpassOffScreenNudgeProperty;

        public bool SurpassOffScreenNudge
        {
            get
            {
                return (bool)GetValue(SurpassOffScreenNudgeProperty);
            }
            set
            {
                SetValue(SurpassOffScreenNudgeProperty, value);
            }
        }

        #endregion SurpassOffScreenNudge

        #region KeepLeftRightAfterFlip

        /// <summary>
        /// When true, Reposition no longer resets DropOpposite, and a Left or Right placement that
        /// settles on a cross-axis candidate toggles it, so the flipped side is tried first next
        /// time.
        /// </summary>
        public static readonly DependencyProperty KeepLeftRightAfterFlipProperty;

        public bool KeepLeftRightAfterFlip
        {
            get
            {
                return (bool)GetValue(KeepLeftRightAfterFlipProperty);
            }
            set
            {
                SetValue(KeepLeftRightAfterFlipProperty, value);
            }
        }

        #endregion KeepLeftRightAfterFlip

        #region UseAbsolutePositioning

        /// <summary>
        /// When true, Reposition skips the candidate search and uses RepositionAbsoluteInternal,
        /// which centres the child on the requested side of the target.
        /// </summary>
        public static readonly DependencyProperty UseAbsolutePositioningProperty;

        public bool UseAbsolutePositioning
        {
            get
            {
                return (bool)GetValue(UseAbsolutePositioningProperty);
            }
            set
            {
                SetValue(UseAbsolutePositioningProperty, value);
            }
        }

        #endregion UseAbsolutePositioning

        #region OpenAtMouse

        /// <summary>
        /// When true, GetPlacementTargetInterestPoints derives the placement offset from the
        /// distance between the target and the mouse rectangle.
        /// </summary>
        public static readonly DependencyProperty OpenAtMouseProperty;

        public bool OpenAtMouse
        {
            get
            {
                return (bool)GetValue(OpenAtMouseProperty);
            }
            set
            {
                SetValue(OpenAtMouseProperty, value);
            }
        }

        #endregion OpenAtMouse

        #region UseFlowDirectionInAbsolutePosition

        /// <summary>
        /// Only read by RepositionAbsoluteInternal, where it shifts a right-to-left popup left by
        /// the target's width.
        /// </summary>
        public static readonly DependencyProperty UseFlowDirectionInAbsolutePositionProperty;

        public bool UseFlowDirectionInAbsolutePosition
        {
            get
            {
                return (bool)GetValue(UseFlowDirectionInAbsolutePositionProperty);
            }
            set
            {
                SetValue(UseFlowDirectionInAbsolutePositionProperty, value);
            }
        }

        #endregion UseFlowDirectionInAbsolutePosition

        #endregion Dependency Property

        #region Property Changed Event Handlers

        /// <summary>
        /// Moves the visibility and layout subscriptions from the old target to the new one. If the
        /// two targets differ in visibility, it raises the visibility handler by hand, because no
        /// IsVisibleChanged event fires for a target swap.
        /// </summary>
        protected virtual void OnPlacementTargetChanged(FrameworkElement oldTarget, FrameworkElement newTarget)
        {
            // Unsubscribing first keeps the old target from repositioning this popup after the
            // swap.
            if (oldTarget != null)
            {
                oldTarget.IsVisibleChanged -= PlacementTarget_IsVisibleChanged;
                oldTarget.LayoutUpdated -= PlacementTarget_LayoutUpdated;
            }
            if (newTarget != null)
            {
                newTarget.IsVisibleChanged += PlacementTarget_IsVisibleChanged;
                newTarget.LayoutUpdated += PlacementTarget_LayoutUpdated;
                // Refreshed here as well as on layout, because the new target may not lay out
                // again soon.
                PlacementTargetWindow = Window.GetWindow(newTarget);
                // With no old target there is nothing to compare against, so the child keeps its
                // current visibility until the new target's own event fires.
                if (oldTarget != null && oldTarget.IsVisible != newTarget.IsVisible)
                {
                    PlacementTarget_IsVisibleChanged(newTarget, new DependencyPropertyChangedEventArgs(FrameworkElement.IsVisibleProperty, oldTarget.IsVisible, newTarget.IsVisible));
                }
            }
            // Asks the popup root, if one exists, to measure again against the new target.
            _popupRoot?.Value?.InvalidateMeasure();
        }

        /// <summary>
        /// Runs the base Popup's callback first, then the virtual handler, which gets null for
        /// either value that is not a FrameworkElement.
        /// </summary>
        private static void OnPlacementTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            placementTargetPropertyMetadata.PropertyChangedCallback(d, e);

            PopupEx popupEx = d as PopupEx;
            if (popupEx != null)
            {
                popupEx.OnPlacementTargetChanged(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement);
            }
        }

        /// <summary>
        /// LayoutUpdated fires for any layout pass in the tree, not just the target's, so the
        /// target's position is compared with the last one before any work is done.
        /// </summary>
        protected virtual void PlacementTarget_LayoutUpdated(object sender, EventArgs e)
        {
            PlacementTargetWindow = Window.GetWindow(PlacementTarget);
            // Only acts while the popup is open and its child is shown; a child hidden by
            // OnPlacementTargetIsVisibleChanged is left alone.
            if (IsOpen && Child?.Visibility == Visibility.Visible)
            {
                // A target that no longer has a visual root has been removed from its tree, so the
                // popup closes instead of following it.
                if (PlacementTarget.GetVisualRoot() is Visual rootVisual)
                {
                    Point point = PlacementTarget.TransformToAncestor(rootVisual).Transform(new Point(0, 0));
                    // The origin is (0,0) in the target's own space, transformed into its root.
                    // For example, scrolling the target 40 units up changes this point, while
                    // resizing it in place does not.
                    if (point != lastRelativePlacement)
                    {
                        // Queued at Background priority so the move runs after the current layout
                        // pass has finished. The point is recorded at once, so further layout
                        // passes before it runs do not queue more.
                        Application.Current.Dispatcher.InvokeAsync(Reposition, System.Windows.Threading.DispatcherPriority.Background);
                        lastRelativePlacement = point;
                    }
                }
                else
                {
                    // Closing through IsOpen lets the base Popup run its normal close path.
                    IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Shows or hides the child with the target while the popup itself stays open. A missing
        /// target counts as not visible.
        /// </summary>
        protected virtual void OnPlacementTargetIsVisibleChanged()
        {
            if (Child != null)
            {
                // Repositions on show, because the target may have moved while the child was
                // hidden.
                if (PlacementTarget?.IsVisible ?? false)
                {
                    Child.Visibility = Visibility.Visible;
                    Reposition();
                }
                else
                {
                    // Hidden rather than Collapsed, so the child keeps its layout size and the
                    // popup window stays where it is.
                    Child.Visibility = Visibility.Hidden;
                }
            }
        }

        private void PlacementTarget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnPlacementTargetIsVisibleChanged();
        }

        /// <summary>
        /// Hook for derived classes, called after the popup has already been repositioned for the
        /// new offset.
        /// </summary>
        protected virtual void OnHorizontalOffsetChanged(double newValue)
        {
        }

        protected virtual void OnVerticalOffsetChanged(double newValue)
        {
        }

        /// <summary>
        /// For a PopupEx, offset changes only reposition and call the hooks. Any other sender gets
        /// the base Popup's callback for the matching property.
        /// </summary>
        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupEx popupEx = d as PopupEx;
            if (popupEx != null)
            {
                // Repositions before the hooks run, so a hook sees CurrentPlacement and
                // NudgedTranslation already updated.
                popupEx.Reposition();
                if (e.Property == HorizontalOffsetProperty)
                {
                    popupEx.OnHorizontalOffsetChanged((double)e.NewValue);
                }
                else if (e.Property == VerticalOffsetProperty)
                {
                    popupEx.OnVerticalOffsetChanged((double)e.NewValue);
                }
            }
            else
            {
                // Neither property matched means no callback runs at all.
                if (e.Property == HorizontalOffsetProperty)
                {
                    horizontalOffsetPropertyMetadata.PropertyChangedCallback(d, e);
                }
                else if (e.Property == VerticalOffsetProperty)
                {
                    verticalOffsetPropertyMetadata.PropertyChangedCallback(d, e);
                }
            }
        }

        /// <summary>
        /// Keeps the popup root, the logical tree and the position in step with a new Child. Null
        /// is allowed for either value, since the casts to UIElement accept it.
        /// </summary>
        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupEx popupEx = d as PopupEx;
            if (popupEx != null)
            {
                UIElement oldChild = (UIElement)e.OldValue;
                UIElement newChild = (UIElement)e.NewValue;

                // Before the popup has ever opened there is no root, so the new child only becomes
                // a logical child here.
                if (popupEx._popupRoot?.Value != null)
                {
                    // A closed popup whose root holds no child is left empty; the child is handed
                    // over only when the root is in use.
                    if (popupEx.IsOpen || popupEx._popupRoot.Value.Child != null)
                    {
                        popupEx._popupRoot.Value.Child = newChild;
                    }
                }

                // Old child out first, then new child in, so the logical parent never holds both.
                popupEx.RemoveLogicalChild(oldChild);
                popupEx.AddLogicalChild(newChild);
                popupEx.Reposition();
                // Applies the base Popup's text rendering setup through reflection once the new
                // child is in place.
                popupEx.pushTextRenderingMode();
            }
            else
            {
                // Non-PopupEx senders get the base behaviour unchanged.
                childPropertyMetadata.PropertyChangedCallback(d, e);
            }
        }

        /// <summary>
        /// Placement changes only trigger a reposition for a PopupEx; the base callback is reserved
        /// for other senders.
        /// </summary>
        private static void OnPlacementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupEx popupEx = d as PopupEx;
            if (popupEx != null)
            {
                popupEx.Reposition();
            }
            else
            {
                placementPropertyMetadata.PropertyChangedCallback(d, e);
            }
        }

        #endregion Property Changed Event Handlers

        #region Reflection Wrappers

        /// <summary>
        /// Each get and set goes through reflection to the base Popup's non-public property of the
        /// same name, so the value lives in the base class and not here.
        /// </summary>
        public bool IsTransparent
        {
            get
            {
                return (bool)isTransparentPropertyInfo.GetValue(this);
            }
            set
            {
                isTransparentPropertyInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Read on every candidate in TryRepositionInternal; Right and Left treat true like
        /// menu-drop alignment and try the other side first. Reposition resets it unless
        /// KeepLeftRightAfterFlip is set.
        /// </summary>
        public bool DropOpposite
        {
            get
            {
                return (bool)dropOppositePropertyInfo.GetValue(this);
            }
            set
            {
                dropOppositePropertyInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Set from the chosen child corner: true when that corner is BottomLeft or BottomRight.
        /// </summary>
        public bool AnimateFromBottom
        {
            get
            {
                return (bool)animateFromBottomPropertyInfo.GetValue(this);
            }
            set
            {
                animateFromBottomPropertyInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Set from the chosen child corner: true when that corner is TopRight or BottomRight.
        /// </summary>
        public bool AnimateFromRight
        {
            get
            {
                return (bool)animateFromRightPropertyInfo.GetValue(this);
            }
            set
            {
                animateFromRightPropertyInfo.SetValue(this, value);
            }
        }

        #endregion Reflection Wrappers

        #region Methods

        /// <summary>
        /// Runs after the base Popup has created its window. It hides the child at once if the
        /// target is already hidden, then replaces the window's resize handling with this class's
        /// own, records the device scale, and positions the popup.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // IsVisibleChanged will not fire for a target that was already hidden, so the hidden
            // state is applied here.
            if (PlacementTarget != null && !PlacementTarget.IsVisible)
            {
                OnPlacementTargetIsVisibleChanged();
            }

            // A delegate for the base OnWindowResize bound to this instance. It compares equal to
            // the one the base attached, so removing it detaches the base handler.
            AutoResizedEventHandler handler = (AutoResizedEventHandler)Delegate.CreateDelegate(typeof(AutoResizedEventHandler), this, onWindowResizeMethodInfo);
            System.Windows.Interop.HwndSource hwndSource = _secHelper.Window;
            if (hwndSource != null)
            {
                // Detaching the base handler first leaves Window_AutoResized as the only reaction
                // to the window resizing itself.
                hwndSource.AutoResized -= handler;
                hwndSource.AutoResized += new AutoResizedEventHandler(Window_AutoResized);
                // Disposed is hooked so both subscriptions are removed with the window.
                hwndSource.Disposed += new EventHandler(PopupWindow_Disposed);

                // M11 and M22 are the horizontal and vertical scale to device pixels; at 125% both
                // are 1.25.
                System.Windows.Media.Matrix matrix = hwndSource.CompositionTarget.TransformToDevice;
                scaleFactorX = matrix.M11;
                scaleFactorY = matrix.M22;
            }

            // The first placement runs after the window exists, since the position is applied to
            // its handle.
            Reposition();
        }

        /// <summary>
        /// Removes both handlers added in OnOpened. The new delegates compare equal to the attached
        /// ones, having the same target and method.
        /// </summary>
        protected virtual void PopupWindow_Disposed(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource hwndSource = sender as System.Windows.Interop.HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AutoResized -= new AutoResizedEventHandler(Window_AutoResized);
                hwndSource.Disposed -= new EventHandler(PopupWindow_Disposed);
            }
        }

        /// <summary>
        /// Replaces the base resize handler. The stored child size is updated, and the popup
        /// repositioned, only when the reported size differs, so an AutoResized that repeats the
        /// same size does nothing.
        /// </summary>
        protected virtual void Window_AutoResized(object sender, System.Windows.AutoResizedEventArgs e)
        {
            if (_positionInfo == null) throw new NullReferenceException();
            // refresh w/h
            if (e.Size != _positionInfo.ChildSize)
            {
                // Stored before Reposition so the placement search sees the new size.
                _positionInfo.ChildSize = e.Size;
                Reposition();
            }
        }

        /// <summary>
        /// Calls the base Popup's non-public GetMouseRect for the given mode and unboxes the Rect
        /// it returns.
        /// </summary>
        public Rect GetMouseRect(PlacementMode placementMode)
        {
            return (Rect)getMouseRectMethodInfo.Invoke(this, new object[] { placementMode });
        }

        /// <summary>
        /// Calls the base Popup's non-public method of the same name with no arguments.
        /// </summary>
        public void pushTextRenderingMode()
        {
            pushTextRenderingModeMethodInfo.Invoke(this, null);
        }

        #endregion Methods

        #region Helper Methods

        /// <summary>
        /// Climbs VisualTreeHelper.GetParent until there is no parent and returns the topmost
        /// element. A child with no parent is its own root.
        /// </summary>
        private static Visual GetRootVisual(Visual child)
        {
            DependencyObject o = child;
            for (DependencyObject parent;
                (parent = VisualTreeHelper.GetParent(o)) != null;
                o = parent)
            {
            }

            // The cast yields null when the topmost object is not a Visual.
            return o as Visual;
        }

        /// <summary>
        /// Prefers PlacementTarget. Without one, falls back to the 2D visual containing the popup's
        /// visual parent, or null when the popup has no parent.
        /// </summary>
        private Visual GetTarget()
        {
            return PlacementTarget ?? VisualTreeHelper.GetParent(this)?.GetContainingVisual2D();
        }

        /// <summary>
        /// Picks the monitor nearest the bounding box. Menus, tooltips and popups templated by a
        /// MenuItem get the work area when p lies inside it, otherwise the full monitor; all other
        /// children always get the full monitor. If no monitor is found, bounds stays the RECT it
        /// was created with.
        /// </summary>
        private Rect GetScreenBounds(Rect boundingBox, Point p)
        {
            RECT bounds = new RECT(0, 0, 0, 0);
            RECT rect = PointUtil.FromRect(boundingBox);
            const int MONITOR_DEFAULTTONEAREST = 0x00000002;
            // With the nearest-monitor flag, a rectangle off every screen still maps to the
            // closest monitor.
            IntPtr monitor = NativeMethods.MonitorFromRect(ref rect, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                NativeMethods.MONITORINFOEX monitorInfo = new NativeMethods.MONITORINFOEX();
                monitorInfo.cbSize = Marshal.SizeOf(typeof(NativeMethods.MONITORINFOEX));
                NativeMethods.GetMonitorInfo(new HandleRef(null, monitor), monitorInfo);

                // For example, with a 1920x1080 monitor and a work area ending at y 1040, a menu
                // whose p is at (500, 1060) lies outside the work area and gets the full monitor.
                if (Child is MenuBase || Child is ToolTip || TemplatedParent is MenuItem)
                {
                    // Both edges are inclusive, so a point exactly on the work area border counts
                    // as inside.
                    if (p.X >= monitorInfo.rcWork.Left && p.X <= monitorInfo.rcWork.Right &&
                        p.Y >= monitorInfo.rcWork.Top && p.Y <= monitorInfo.rcWork.Bottom)
                    {
                        bounds = monitorInfo.rcWork;
                    }
                    else
                    {
                        bounds = monitorInfo.rcMonitor;
                    }
                }
                else
                {
                    // Non-menu content may cover areas outside the work area, such as a taskbar.
                    bounds = monitorInfo.rcMonitor;
                }
            }

            // Converted back to a WPF Rect in the same device pixels the Win32 call used.
            return PointUtil.ToRect(bounds);
        }

        /// <summary>
        /// This must match the indices handled in GetPointCombination for the same placement and
        /// flags. Custom yields the one pairing GetPointCombination gives it, as for Absolute.
        /// </summary>
        private int GetNumberOfCombinations(PlacementMode placement)
        {
            // Each count is the number of indices TryRepositionInternal passes to
            // GetPointCombination; a larger count only adds candidates that are tried after the
            // earlier ones.
            switch (placement)
            {
                // Below and above the mouse rectangle.
                case PlacementMode.Mouse:
                    return 2;

                // With the legacy switch, only the requested side and its opposite; otherwise also
                // the two cross-axis sides.
                case PlacementMode.Bottom:
                case PlacementMode.Top:
                    if (UseLegacyOppositePlacementOnly)
                    {
                        return 2;
                    }
                    else
                    {
                        return 4;
                    }

                // The legacy interest points always supply four same-axis pairings, whatever
                // UseLegacyOppositePlacementOnly says.
                case PlacementMode.Right:
                case PlacementMode.Left:
                    if (UseLegacyBottomLeftRightInterestPoints)
                    {
                        return 4;
                    }
                    else
                    {
                        if (UseLegacyOppositePlacementOnly)
                        {
                            return 2;
                        }
                        else
                        {
                            return 4;
                        }
                    }

                // The four quadrants around the reference point.
                case PlacementMode.AbsolutePoint:
                case PlacementMode.RelativePoint:
                case PlacementMode.MousePoint:
                    return 4;

                case PlacementMode.Custom:
                    return 1;

                // Relative, Center, Absolute and any other mode land here, so only index 0 is
                // tried.
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns, for a placement and candidate index i, which target point meets which child
        /// point, the placement mode that pairing stands for, and the primary axis. The order of
        /// the constructor arguments is target point, child point, mode; for example (BottomLeft,
        /// TopLeft, Bottom) puts the child's top-left on the target's bottom-left.
        /// </summary>
        private PointCombination GetPointCombination(PlacementMode placement, int i, out PopupPrimaryAxis axis, bool dropOpposite)
        {
            // Computed once, but Right and Left widen it with dropOpposite.
            bool useMenuDropAlignment = UseSystemMenuDropAlignmentParameter && SystemParameters.MenuDropAlignment;
            switch (placement)
            {
                // Index 0 drops below the mouse, index 1 opens above it; menu-drop alignment lines
                // up right edges instead of left.
                case PlacementMode.Mouse:
                    axis = PopupPrimaryAxis.Horizontal;
                    if (useMenuDropAlignment)
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.BottomRight, InterestPoint.TopRight, PlacementMode.Bottom);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopRight, InterestPoint.BottomRight, PlacementMode.Top);
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.BottomLeft, InterestPoint.TopLeft, PlacementMode.Bottom);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Top);
                        }
                    }
                    // An index with no entry breaks out of the switch and gets the fallback
                    // pairing after it.
                    break;

                // Indices 0 and 1 are below and above. Unless UseLegacyOppositePlacementOnly is
                // set, 2 and 3 switch the axis to Vertical and try the sides, starting with the
                // side the alignment favours.
                case PlacementMode.Bottom:
                    axis = PopupPrimaryAxis.Horizontal;
                    if (useMenuDropAlignment)
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.BottomRight, InterestPoint.TopRight, PlacementMode.Bottom);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopRight, InterestPoint.BottomRight, PlacementMode.Top);
                        }
                        else if (!UseLegacyOppositePlacementOnly)
                        {
                            // try left and right, too (may be adjusted later, see SetChildOnScreen)
                            axis = PopupPrimaryAxis.Vertical;
                            if (i == 2)
                            {
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                            else if (i == 3)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.BottomLeft, InterestPoint.TopLeft, PlacementMode.Bottom);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Top);
                        }
                        else if (!UseLegacyOppositePlacementOnly)
                        {
                            // try right and left, too (may be adjusted later, see SetChildOnScreen)
                            axis = PopupPrimaryAxis.Vertical;
                            if (i == 2)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                            else
                            {
                                // In this branch, any index from 3 upward yields the left-side
                                // pairing.
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                        }
                    }
                    break;

                case PlacementMode.Top:
                    // Indices 0 and 1 mirror Bottom with the opposite side first.
                    axis = PopupPrimaryAxis.Horizontal;
                    // the cross-axis candidates right and left are the same as for Bottom
                    if (i >= 2 && !UseLegacyOppositePlacementOnly)
                    {
                        // The recursive call also overwrites axis, so side candidates report
                        // Vertical just as they do for Bottom.
                        return GetPointCombination(PlacementMode.Bottom, i, out axis, dropOpposite);
                    }

                    if (useMenuDropAlignment)
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.TopRight, InterestPoint.BottomRight, PlacementMode.Top);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.BottomRight, InterestPoint.TopRight, PlacementMode.Bottom);
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Top);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.BottomLeft, InterestPoint.TopLeft, PlacementMode.Bottom);
                        }
                    }
                    break;

                case PlacementMode.Right:
                case PlacementMode.Left:
                    axis = PopupPrimaryAxis.Vertical;

                    // A DropOpposite preference acts like menu-drop alignment, which swaps which
                    // side is tried first.
                    useMenuDropAlignment = useMenuDropAlignment || dropOpposite;

                    // This branch tries the left side first: Left without alignment, or Right with
                    // alignment or DropOpposite. For example, Right with DropOpposite true starts
                    // on the left.
                    if ((useMenuDropAlignment && placement == PlacementMode.Right) || (!useMenuDropAlignment && placement == PlacementMode.Left))
                    {
                        // this is a bug in atg popup - for some reason left has it's calculations done in a different way tan right
                        if (UseLegacyBottomLeftRightInterestPoints)
                        {
                            // Legacy lists: left side aligned at the top, then at the bottom, then
                            // the same two on the right.
                            if (i == 0)
                            {
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                            else if (i == 1)
                            {
                                return new PointCombination(InterestPoint.BottomLeft, InterestPoint.BottomRight, PlacementMode.Left);
                            }
                            else if (i == 2)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                            else if (i == 3)
                            {
                                return new PointCombination(InterestPoint.BottomRight, InterestPoint.BottomLeft, PlacementMode.Right);
                            }
                        }
                        else
                        {
                            if (i == 0)
                            {
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                            else if (i == 1)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                            else if (!UseLegacyOppositePlacementOnly)
                            {
                                // try top and bottom, too (may be adjusted later, see SetChildOnScreen)
                                axis = PopupPrimaryAxis.Horizontal;
                                if (i == 2)
                                {
                                    return new PointCombination(InterestPoint.TopRight, InterestPoint.BottomRight, PlacementMode.Top);
                                }
                                else if (i == 3)
                                {
                                    return new PointCombination(InterestPoint.BottomRight, InterestPoint.TopRight, PlacementMode.Bottom);
                                }
                            }
                        }
                    }
                    else
                    {
                        // this is a bug in atg popup - for some reason right has it's calculations done in a different way tan left
                        if (UseLegacyBottomLeftRightInterestPoints)
                        {
                            if (i == 0)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                            else if (i == 1)
                            {
                                return new PointCombination(InterestPoint.BottomRight, InterestPoint.BottomLeft, PlacementMode.Right);
                            }
                            else if (i == 2)
                            {
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                            else if (i == 3)
                            {
                                return new PointCombination(InterestPoint.BottomLeft, InterestPoint.BottomRight, PlacementMode.Left);
                            }
                        }
                        else
                        {
                            if (i == 0)
                            {
                                return new PointCombination(InterestPoint.TopRight, InterestPoint.TopLeft, PlacementMode.Right);
                            }
                            else if (i == 1)
                            {
                                return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
                            }
                            else if (!UseLegacyOppositePlacementOnly)
                            {
                                // try bottom and top, too (may be adjusted later, see SetChildOnScreen)
                                axis = PopupPrimaryAxis.Horizontal;
                                if (i == 2)
                                {
                                    return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Top);
                                }
                                else if (i == 3)
                                {
                                    return new PointCombination(InterestPoint.BottomLeft, InterestPoint.TopLeft, PlacementMode.Bottom);
                                }
                            }
                        }
                    }
                    break;

                // The child's top-left is tried against the reference point's corner in four
                // quadrants. With a zero-size rectangle, index 0 extends right and down, 1 left, 2
                // up, 3 up and left. Menu-drop alignment starts on the left instead. Relative only
                // reaches index 0, because its count is 1.
                case PlacementMode.Relative:
                case PlacementMode.AbsolutePoint:
                case PlacementMode.RelativePoint:
                case PlacementMode.MousePoint:
                    axis = PopupPrimaryAxis.Horizontal;
                    if (useMenuDropAlignment)
                    {
                        if (i == 0)
                        {
                            // Child's top-right at the point, so the child opens to the left.
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Relative);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopLeft, PlacementMode.Relative);
                        }
                        else if (i == 2)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomRight, PlacementMode.Relative);
                        }
                        else if (i == 3)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Relative);
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            // Child's top-left at the point, so the child opens to the right and
                            // down.
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopLeft, PlacementMode.Relative);
                        }
                        else if (i == 1)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Relative);
                        }
                        else if (i == 2)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomLeft, PlacementMode.Relative);
                        }
                        else if (i == 3)
                        {
                            return new PointCombination(InterestPoint.TopLeft, InterestPoint.BottomRight, PlacementMode.Relative);
                        }
                    }
                    break;

                // Centre on centre, with no axis to flip along.
                case PlacementMode.Center:
                    axis = PopupPrimaryAxis.None;
                    return new PointCombination(InterestPoint.Center, InterestPoint.Center, PlacementMode.Center);

                // Absolute, Custom and any unlisted mode place the child's top-left on the
                // reference top-left, with no flipping.
                case PlacementMode.Absolute:
                case PlacementMode.Custom:
                default:
                    axis = PopupPrimaryAxis.None;
                    return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopLeft, PlacementMode.Absolute);
            }

            // should never reach this point, unless placement mode didn't match any of the above
            return new PointCombination(InterestPoint.TopLeft, InterestPoint.TopRight, PlacementMode.Left);
        }

        /// <summary>
        /// The axis-aligned box around the given points. The array must hold at least one point.
        /// For example, (10,20) and (30,5) give Rect(10, 5, 20, 15).
        /// </summary>
        private static Rect GetBounds(Point[] interestPoints)
        {
            double left, right;
            // Seeded from the first point so the loop can start at index 1.
            left = right = interestPoints[0].X;
            double top, bottom;
            top = bottom = interestPoints[0].Y;

            for (int i = 1; i < interestPoints.Length; i++)
            {
                double x = interestPoints[i].X;
                double y = interestPoints[i].Y;
                if (x < left)
                {
                    left = x;
                }

                if (x > right)
                {
                    right = x;
                }

                if (y < top)
                {
                    top = y;
                }

                if (y > bottom)
                {
                    bottom = y;
                }
            }

            // Width and height are never negative, because right >= left and bottom >= top.
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Modes whose reference rectangle is already in screen coordinates, so the target's
        /// transform and flow direction are not applied.
        /// </summary>
        private static bool IsAbsolutePlacementMode(PlacementMode placement)
        {
            switch (placement)
            {
                case PlacementMode.Absolute:
                case PlacementMode.AbsolutePoint:
                case PlacementMode.Mouse:
                case PlacementMode.MousePoint:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The order here is TopLeft, TopRight, BottomLeft, BottomRight, Center, and
        /// TryRepositionInternal selects points by casting InterestPoint values to indices into
        /// this array. Rect(0,0,100,40) has its centre at (50,20).
        /// </summary>
        private static Point[] InterestPointsFromRect(Rect rect)
        {
            return new Point[] {
                rect.TopLeft,
                rect.TopRight,
                rect.BottomLeft,
                rect.BottomRight,
                new Point(rect.Left + rect.Width / 2.0, rect.Top + rect.Height / 2.0) };
        }

        /// <summary>
        /// Used to mirror interest points horizontally when flow directions differ.
        /// </summary>
        private static void SwapPoints(ref Point p1, ref Point p2)
        {
            Point temp = p1;
            p1 = p2;
            p2 = temp;
        }

        /// <summary>
        /// Maps a point in visual's coordinates into rootVisual's client area in device pixels. It
        /// first transforms into rootVisual, then applies the root's own visual transform
        /// multiplied by its transform to device.
        /// </summary>
        private static System.Windows.Media.GeneralTransform TransformToClient(Visual visual, Visual rootVisual)
        {
            return new GeneralTransformGroup
            {
                Children =
            {
                visual.TransformToAncestor(rootVisual),
                new MatrixTransform(
                    PointUtil.GetVisualTransform(rootVisual) *
                    OfficeSuite.Framework.Wpf.PopupSecurityHelper.GetTransformToDevice(rootVisual))
            }
            };
        }

        /// <summary>
        /// The child's five interest points in the popup root's client area, in device pixels. A
        /// missing child yields five points at the origin, which makes the child bounds empty.
        /// </summary>
        private Point[] GetChildInterestPoints(PlacementMode placement)
        {
            UIElement child = Child;
            if (child == null)
            {
                return InterestPointsFromRect(new Rect());
            }

            // Taken from the child's rendered size, measured from its own origin.
            Point[] childInterestPoints = InterestPointsFromRect(new Rect(new Point(), child.RenderSize));

            // reverse points if PlacementTarget has different FlowDirection than Child
            UIElement target = GetTarget() as UIElement;
            // Only relative modes mirror; absolute and mouse modes use screen positions, where
            // flow direction does not apply.
            if (target != null && !IsAbsolutePlacementMode(placement))
            {
                // When target and child flow differently, left and right swap so a "TopLeft"
                // pairing still meets the visually matching corner.
                if ((FlowDirection)target.GetValue(FlowDirectionProperty) !=
                    (FlowDirection)child.GetValue(FlowDirectionProperty))
                {
                    SwapPoints(ref childInterestPoints[0], ref childInterestPoints[1]);
                    SwapPoints(ref childInterestPoints[2], ref childInterestPoints[3]);
                }
            }

            // The root's current animation offset is subtracted so that a running slide animation
            // does not shift the measured position.
            Vector animationOffset = _popupRoot.Value.AnimationOffset;
            System.Windows.Media.GeneralTransform transformToClient = TransformToClient(child, _popupRoot.Value);
            // All five entries, including the centre.
            for (int i = 0; i < 5; i++)
            {
                transformToClient.TryTransform(childInterestPoints[i] - animationOffset, out childInterestPoints[i]);
            }

            return childInterestPoints;
        }

        /// <summary>
        /// Derived classes can map the reference size to any offset; the default returns the size
        /// itself as the vector. It receives the target's actual size, or twice the mouse distance
        /// when OpenAtMouse is set.
        /// </summary>
        protected virtual Vector GetPlacementOffset(double referenceWidth, double referenceHeight, PlacementMode probingPlacement)
        {
            // a hook for derived classes to override
            return new Vector(referenceWidth, referenceHeight);
        }

        /// <summary>
        /// A FrameworkElement target goes through the GetPlacementOffset hook. Any other target,
        /// including none, uses HorizontalOffset and VerticalOffset directly.
        /// </summary>
        protected Vector GetPlacementTargetOffset(PlacementMode probingPlacement)
        {
            Vector offset = new Vector();

            // For a 120x30 target, the default hook returns (120, 30).
            FrameworkElement element = PlacementTarget as FrameworkElement;
            if (element != null)
            {
                offset = GetPlacementOffset(element.ActualWidth, element.ActualHeight, probingPlacement);
            }
            else
            {
                // These values are in device-independent units; the absolute branch of the caller
                // converts them to device pixels.
                offset = new Vector(HorizontalOffset, VerticalOffset);
            }

            return offset;
        }

        /// <summary>
        /// Builds the five target interest points in screen pixels for one candidate.
        /// probingPlacement reaches the offset hook, so each candidate may see a different offset.
        /// </summary>
        private Point[] GetPlacementTargetInterestPoints(PlacementMode placement, PlacementMode probingPlacement)
        {
            // Creates the base position record on first use, before the mouse rectangle is cached
            // on it.
            if (_positionInfo.Instance == null)
            {
                _positionInfo = new PositionInfo();
            }

            // An unset PlacementRectangle reads as Rect.Empty, which the branches below replace.
            Rect rect = PlacementRectangle;

            // transform to client
            System.Windows.Point[] interestPoints;
            UIElement target = GetTarget() as UIElement;
            // Computed before the branch so both paths start from the same offset.
            Vector offset = GetPlacementTargetOffset(probingPlacement);
            // With no target, or in an absolute mode, the rectangle is treated as already being in
            // screen coordinates.
            if (target == null ||
                IsAbsolutePlacementMode(placement))
            {
                // The mouse rectangle is fetched once and cached on the position record, so later
                // candidates and repositions reuse the same point even after the mouse has moved.
                if (placement == PlacementMode.Mouse || placement == PlacementMode.MousePoint)
                {
                    if (_positionInfo.MouseRect == Rect.Empty)
                    {
                        _positionInfo.MouseRect = GetMouseRect(placement);
                    }

                    rect = _positionInfo.MouseRect;
                }
                else if (rect == Rect.Empty)
                {
                    // An empty rectangle cannot be offset meaningfully, so it becomes a zero-size
                    // rectangle at the screen origin.
                    rect = new Rect(0, 0, 0, 0);
                }

                // The offset is in device-independent units, so it is scaled to device pixels
                // before it is applied to a screen rectangle.
                offset = _secHelper.GetTransformToDevice().Transform(offset);
                rect.Offset(offset);

                interestPoints = InterestPointsFromRect(rect);
            }
            else
            {
                // Without an explicit PlacementRectangle, point-style relative modes use the
                // target's origin and all others use the target's full rendered area.
                if (rect == Rect.Empty)
                {
                    switch (placement)
                    {
                        case PlacementMode.Relative:
                        case PlacementMode.RelativePoint:
                            rect = new Rect(0, 0, 0, 0);
                            break;
                        default:
                            rect = new Rect(0, 0, target.RenderSize.Width, target.RenderSize.Height);
                            break;
                    }
                }

                // The target's root visual, the space its transform to client maps into.
                Visual rootVisual = GetRootVisual(target);

                System.Windows.Media.GeneralTransform transformToClient = TransformToClient(target, rootVisual);
                PopupSecurityHelperWrapper helper = _secHelper;
                // Replaces the offset with one derived from how far the mouse is from the target's
                // top-left corner on screen.
                if (OpenAtMouse)
                {
                    System.Windows.Point targetPoint;
                    // Top-left of the placement rectangle in the root's client pixels.
                    transformToClient.TryTransform(rect.TopLeft, out targetPoint);

                    // Uses the same one-time caching of the mouse rectangle as the absolute
                    // branch.
                    if (_positionInfo.MouseRect == Rect.Empty)
                    {
                        _positionInfo.MouseRect = GetMouseRect(placement);
                    }

                    helper.ClientToScreen(rootVisual, _positionInfo.MouseRect.Location);
                    // The target corner in screen pixels, compared against the mouse rectangle,
                    // which is already in screen coordinates.
                    System.Windows.Point pos = helper.ClientToScreen(rootVisual, targetPoint);
                    double diffY = _positionInfo.MouseRect.Y - pos.Y;
                    double diffX = _positionInfo.MouseRect.X - pos.X;

                    // Converts the pixel distance to device-independent units. Mouse at (800,600)
                    // and corner at (700,550) with scale 1.25 give (80,40); the hook then receives
                    // (160,80).
                    diffX /= scaleFactorX;
                    diffY /= scaleFactorY;

                    offset = GetPlacementOffset(diffX * 2.0, diffY * 2.0, probingPlacement);
                }

                // Rect is a struct, so offsetting the local copy leaves PlacementRectangle
                // untouched.
                rect.Offset(offset);
                interestPoints = InterestPointsFromRect(rect);

                // Each point goes from target space to root client pixels, and then to screen
                // pixels.
                for (int i = 0; i < 5; i++)
                {
                    transformToClient.TryTransform(interestPoints[i], out interestPoints[i]);
                    interestPoints[i] = helper.ClientToScreen(rootVisual, interestPoints[i]);
                }
            }

            return interestPoints;
        }

        /// <summary>
        /// Tries each pairing for the current Placement, keeps the one with the largest on-screen
        /// area, clamps it onto the screen unless told not to, and moves the popup window.
        /// newPlacement receives the pairing's mode and nudgedTranslation the clamp in
        /// device-independent units.
        /// </summary>
        private bool TryRepositionInternal(out PlacementMode newPlacement, out Vector nudgedTranslation)
        {
            // Out parameters must be assigned on every path, so they get defaults before anything
            // else.
            newPlacement = PlacementMode.Absolute;
            nudgedTranslation = new Vector(0, 0);

            Point[] placementTargetInterestPoints = null;
            // The child points do not depend on the candidate, so they are computed once outside
            // the loop.
            Point[] childInterestPoints = GetChildInterestPoints(Placement);

            Rect placement, screen;
            placement = new Rect();
            // childArea is the area a candidate must cover to count as fully on screen and end the
            // search early.
            Rect child = GetBounds(childInterestPoints);
            double childArea = child.Width * child.Height;

            PositionInfo positionInfo = _positionInfo;
            int combinationIndex = -1;
            // Starts at the current window position, so if no candidate is accepted the window
            // stays where it is.
            Vector combinationTranslation = new Vector(positionInfo.X, positionInfo.Y);
            // Starts below zero so the first candidate, even one with no visible area, exceeds it
            // by more than Tolerance.
            double intersectionArea = -1;

            PointCombination combination = new PointCombination();
            // Must agree with GetPointCombination, which returns the fallback pairing for indices
            // it does not list.
            int count = GetNumberOfCombinations(Placement);

            InterestPoint defaultTargetInterestPoint;
            // Reference corner used after the search to find the monitor: the top-left for
            // left-to-right, the top-right for right-to-left.
            if (FlowDirection == FlowDirection.LeftToRight)
            {
                defaultTargetInterestPoint = InterestPoint.TopLeft;
            }
            else
            {
                defaultTargetInterestPoint = InterestPoint.TopRight;
            }

            // Candidates are tried in preference order. A later one replaces the current best only
            // by covering clearly more of the screen.
            for (int i = 0; i < count; i++)
            {
                bool animateFromRight = false;
                bool animateFromBottom = false;

                PopupPrimaryAxis axis;
                // Read through reflection on every pass. It is not changed inside the loop, but
                // Right and Left depend on it.
                bool dropOpposite = DropOpposite;
                PointCombination pc = GetPointCombination(Placement, i, out axis, dropOpposite);

                // get the reference point
                placementTargetInterestPoints = GetPlacementTargetInterestPoints(Placement, pc.Placement);
                // The target's bounds are used for the monitor lookup below. The translation that
                // follows moves the child so its chosen corner meets the target's chosen corner:
                // target BottomLeft (100,200) minus child TopLeft (0,0) gives (100,200).
                placement = GetBounds(placementTargetInterestPoints);

                // move target rect around the reference point
                Vector translation = placementTargetInterestPoints[(int)pc.TargetInterestPoint] - childInterestPoints[(int)pc.ChildInterestPoint];

                // check which corner is the bottom left and bottom right corner of the child rect
                // this will be used to animate the popup from the bottom left or bottom right corner
                if (pc.ChildInterestPoint == InterestPoint.TopRight || pc.ChildInterestPoint == InterestPoint.BottomRight)
                {
                    // A right-side child corner means the popup should grow from the right.
                    animateFromRight = true;
                }

                // A bottom child corner means the popup should grow from below.
                if (pc.ChildInterestPoint == InterestPoint.BottomLeft || pc.ChildInterestPoint == InterestPoint.BottomRight)
                {
                    animateFromBottom = true;
                }

                // check if the area fits on the screen
                Rect offsetChild = Rect.Offset(child, translation);
                // The monitor is chosen from the target's bounds and its top-left point, so the
                // child is measured against the target's screen.
                screen = GetScreenBounds(placement, placementTargetInterestPoints[0]);
                // Rect.Intersect returns Rect.Empty when the two rectangles do not overlap, which
                // the next line treats as zero area.
                Rect intersection = Rect.Intersect(screen, offsetChild);
                double candidateIntersectionArea = intersection != Rect.Empty ? intersection.Width * intersection.Height : 0;
                // A candidate has to beat the best so far by more than Tolerance, so ties keep the
                // earlier, preferred pairing.
                if (candidateIntersectionArea - intersectionArea > Tolerance)
                {
                    // A candidate with no visible area is accepted only in legacy mode, or when it
                    // matches the placement already shown, so a popup that is fully off screen
                    // does not jump to another side for nothing.
                    if (UseLegacyOppositePlacementOnly || (candidateIntersectionArea > 0) || pc.Placement == CurrentPlacement)
                    {
                        // The index of the winner is kept so the flip handling after the loop can
                        // tell a cross-axis result (index 2 or 3) from a same-axis one.
                        combinationIndex = i;
                        combinationTranslation = translation;
                        intersectionArea = candidateIntersectionArea;
                        combination = pc;
                        AnimateFromRight = animateFromRight;
                        AnimateFromBottom = animateFromBottom;

                        // A candidate that is fully on screen cannot be beaten, so the search
                        // stops.
                        if (Math.Abs(candidateIntersectionArea - childArea) < Tolerance)
                        {
                            break;
                        }
                    }
                }
            }

            // Indices 2 and 3 are the cross-axis or opposite-side candidates for Left and Right.
            if (combinationIndex >= 2)
            {
                // x + left/right
                // update the drop opposite preference, so next time we try the same first
                if (Placement == PlacementMode.Right || Placement == PlacementMode.Left)
                {
                    // DropOpposite is toggled only when KeepLeftRightAfterFlip is set; otherwise
                    // Reposition resets it before the next search.
                    if (KeepLeftRightAfterFlip)
                    {
                        DropOpposite = !DropOpposite;
                    }
                }
            }

            // One helper instance is kept for both the device transform and the window handle
            // below.
            PopupSecurityHelperWrapper helper = _secHelper;
            // The popup root's rendered size is converted to device pixels to form the real child
            // rectangle. Here it replaces the interest-point bounds used during the search.
            System.Windows.Media.Matrix matrix = helper.GetTransformToDevice();
            System.Windows.FrameworkElement element = _popupRoot.Value;
            // The size is carried through a Point so the matrix can transform it, then cast back
            // to a Size.
            child = new System.Windows.Rect((Size)matrix.Transform((Point)element.RenderSize));

            // Places the real child rectangle at the winning translation, in screen pixels.
            child.Offset(combinationTranslation);

            // tracking
            Vector nudgedTranslationPixels = combinationTranslation;

            // get actual target point
            Vector placementTargetOffset = GetPlacementTargetOffset(combination.Placement);
            // The reference corner from the last candidate's target points. The placement offset
            // is removed from it so the monitor lookup sees the target itself, not the offset
            // position.
            Point targetPoint = placementTargetInterestPoints[(int)defaultTargetInterestPoint];
            // Right-to-left adds the offset and left-to-right subtracts it; the same sign is
            // applied to the rectangle below.
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                targetPoint.Offset(placementTargetOffset.X, placementTargetOffset.Y);
            }
            else
            {
                targetPoint.Offset(-placementTargetOffset.X, -placementTargetOffset.Y);
            }

            // Rect is a struct, so placement itself keeps the offset and only this copy loses it.
            Rect placementWithoutMouse = placement;
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                placementWithoutMouse.Offset(placementTargetOffset.X, placementTargetOffset.Y);
            }
            else
            {
                placementWithoutMouse.Offset(-placementTargetOffset.X, -placementTargetOffset.Y);
            }

            // The monitor that clamping will keep the child on.
            screen = GetScreenBounds(placementWithoutMouse, targetPoint);

            // Compared to the child's size below to see whether any part lies off screen.
            Rect intersectionActual = Rect.Intersect(screen, child);

            // With SurpassOffScreenNudge set, the winning translation is used unchanged and the
            // nudge is zero.
            if (!SurpassOffScreenNudge)
            {
                // Clamps only when the visible part differs from the full child by more than
                // Tolerance in width or height.
                if ((Math.Abs(intersectionActual.Width - child.Width) > Tolerance) || (Math.Abs(intersectionActual.Height - child.Height) > Tolerance))
                {
                    // check what ratio points top_right->top_left and bottom_right->bottom_left have
                    Point targetTopLeft = placementTargetInterestPoints[0];
                    // Direction of the target's top edge. For an unrotated target it is (1,0); for
                    // a zero-width target, Normalize divides by zero and leaves NaN.
                    Vector va = placementTargetInterestPoints[1] - targetTopLeft;
                    // Normalised so the Tolerance tests below compare direction, not length.
                    va.Normalize();

                    // Read once through reflection and reused for both clamping passes.
                    bool isTransparent = IsTransparent;
                    // Horizontal clamping applies when the popup is not transparent, or when the
                    // top edge is degenerate or horizontal. A transparent popup whose target is
                    // rotated a quarter turn clamps Y here instead.
                    if (!isTransparent || double.IsNaN(va.Y) || Math.Abs(va.Y) < Tolerance)
                    {
                        // screen x
                        // will always be called for LEFT and RIGHT, also when IsTransparent is false
                        if (child.Right > screen.Right)
                        {
                            // Screen right 1920 and child width 300 at left 1700: the right edge
                            // 2000 overflows, so X becomes 1620 and the right edge meets the
                            // screen's edge.
                            combinationTranslation.X = screen.Right - child.Width;
                        }
                        else if (child.Left < screen.Left)
                        {
                            // Moves the left edge onto the screen's left edge. If the child is
                            // wider than the screen, the right-edge test above wins and the left
                            // part stays off screen.
                            combinationTranslation.X = screen.Left;
                        }
                    }
                    else
                    {
                        // Only a top edge that runs vertically, with X near zero, qualifies; other
                        // angles get no clamping on this pass.
                        if (isTransparent && Math.Abs(va.X) < Tolerance)
                        {
                            // screen y
                            // will be called for BOTTOM AND TOP current IsTransparent is true
                            if (child.Bottom > screen.Bottom)
                            {
                                // Bottom edge pulled up to the screen's bottom.
                                combinationTranslation.Y = screen.Bottom - child.Height;
                            }
                            else if (child.Top < screen.Top)
                            {
                                combinationTranslation.Y = screen.Top;
                            }
                        }
                    }

                    // Direction from the target's bottom-left up to its top-left, (0,-1) when
                    // unrotated; this selects the vertical clamp.
                    Point targetBottomLeft = placementTargetInterestPoints[2];
                    Vector vb = targetTopLeft - targetBottomLeft;
                    // A zero-height target also gives NaN here, which the next test accepts.
                    vb.Normalize();

                    // Vertical clamping applies when the popup is not transparent or the left edge
                    // is degenerate or vertical. Otherwise, if that edge runs horizontally, X is
                    // clamped instead.
                    if (!isTransparent || double.IsNaN(vb.X) || Math.Abs(vb.X) < Tolerance)
                    {
                        // screen y
                        // will always be called for TOP and BOTTOM, also when IsTransparent is false
                        if (child.Bottom > screen.Bottom)
                        {
                            // Same clamp as the horizontal pass, along Y.
                            combinationTranslation.Y = screen.Bottom - child.Height;
                        }
                        else if (child.Top < screen.Top)
                        {
                            combinationTranslation.Y = screen.Top;
                        }
                    }
                    else
                    {
                        // A left edge that runs horizontally means the target is rotated a quarter
                        // turn, so its vertical extent lies along X.
                        if (Math.Abs(vb.Y) < Tolerance)
                        {
                            // screen x
                            // will be called for LEFT AND RIGHT current IsTransparent is true
                            if (child.Right > screen.Right)
                            {
                                // Same right-edge clamp as in the first pass.
                                combinationTranslation.X = screen.Right - child.Width;
                            }
                            else if (child.Left < screen.Left)
                            {
                                combinationTranslation.X = screen.Left;
                            }
                        }
                    }
                }
            }

            // The clamp alone, in pixels: the final translation minus the one chosen by the
            // search.
            Vector calculatedNudgedTranslation = combinationTranslation - nudgedTranslationPixels;
            // Converted to device-independent units. A shift of -80 pixels at scale 1.25 is
            // reported as -64.
            nudgedTranslation = new Vector(calculatedNudgedTranslation.X / scaleFactorX, calculatedNudgedTranslation.Y / scaleFactorY);

            // Window positions are whole pixels, so the translation is converted to int before it
            // is compared and stored.
            int x = DoubleUtil.DoubleToInt(combinationTranslation.X);
            int y = DoubleUtil.DoubleToInt(combinationTranslation.Y);
            // The position record is written only when a coordinate has changed; the window is
            // moved below either way.
            if (x != _positionInfo.X || y != _positionInfo.Y)
            {
                _positionInfo.X = x;
                _positionInfo.Y = y;
            }

            // Moves the popup window to the stored position. NOSIZE keeps its size, NOZORDER
            // ignores the insert-after handle and keeps the z-order, and NOACTIVATE leaves focus
            // where it is.
            NativeMethods.SetWindowPos(helper.Handle, new IntPtr(-2), _positionInfo.X, _positionInfo.Y, 0, 0, SWP.NOSIZE | SWP.NOZORDER | SWP.NOACTIVATE);

            // The mode of the winning pairing, or Absolute from the default combination when no
            // candidate was accepted.
            newPlacement = combination.Placement;
            return true;
        }

        /// <summary>
        /// Centres the child on the requested side of the target using the actual sizes and the
        /// offsets, then moves the window there. It does nothing unless both Child and
        /// PlacementTarget are FrameworkElements.
        /// </summary>
        private void RepositionAbsoluteInternal()
        {
            // Sizes come from ActualWidth and ActualHeight, which only FrameworkElement exposes.
            if (Child is FrameworkElement child)
            {
                if (PlacementTarget is FrameworkElement target)
                {
                    double xChild = 0;
                    double yChild = 0;

                    // Other placement modes leave (0,0), which puts the child's top-left on the
                    // target's top-left.
                    switch (Placement)
                    {
                        case PlacementMode.Bottom:
                            // For a 200x40 target and a 100-wide child with zero offsets, this
                            // gives (50, 40): centred under the target.
                            yChild = target.ActualHeight + VerticalOffset;
                            xChild = (target.ActualWidth - child.ActualWidth) / 2 + HorizontalOffset;

                            break;

                        // Horizontally past the target's right edge, centred vertically.
                        case PlacementMode.Right:
                            xChild = target.ActualWidth + HorizontalOffset;
                            yChild = (target.ActualHeight - child.ActualHeight) / 2 + VerticalOffset;

                            break;

                        case PlacementMode.Left:
                            // HorizontalOffset adds to the distance to the left rather than
                            // shifting right.
                            xChild = -(child.ActualWidth + HorizontalOffset);
                            yChild = (target.ActualHeight - child.ActualHeight) / 2 + VerticalOffset;

                            break;

                        // Above the target, centred horizontally.
                        case PlacementMode.Top:
                            // As for Left, VerticalOffset moves the child further up, away from
                            // the target.
                            yChild = -(child.ActualHeight + VerticalOffset);
                            xChild = (target.ActualWidth - child.ActualWidth) / 2 + HorizontalOffset;

                            break;
                    }

                    // Converts the target-relative point to screen pixels.
                    Point xyScreen = PlacementTarget.PointToScreen(new Point(xChild, yChild));

                    // Only with the switch set and a right-to-left popup is the position pulled
                    // back by the target's width.
                    if (UseFlowDirectionInAbsolutePosition && FlowDirection == FlowDirection.RightToLeft)
                    {
                        xyScreen.X -= target.ActualWidth;
                    }

                    // The casts truncate the screen coordinates toward zero before the window is
                    // moved, size and z-order unchanged.
                    NativeMethods.SetWindowPos(_secHelper.Handle, new IntPtr(-2), (int)xyScreen.X, (int)xyScreen.Y, 0, 0, SWP.NOSIZE | SWP.NOZORDER | SWP.NOACTIVATE);
                }
            }
        }

        #endregion Helper Methods

        #region Event Raisers

        /// <summary>
        /// The event arguments carry the requested Placement, the placement actually used and the
        /// current nudge.
        /// </summary>
        protected virtual void OnPlacementChanged()
        {
            PlacementChanged?.Invoke(this, new PlacementChangedEventArgs(Placement, CurrentPlacement, NudgedTranslation));
        }

        /// <summary>
        /// Only the new nudge is passed; the previous value is not.
        /// </summary>
        protected virtual void OnNudgedTranslationChanged()
        {
            NudgedTranslationChanged?.Invoke(this, new NudgedTranslationChangedEventArgs(NudgedTranslation));
        }

        #endregion Event Raisers

        #region Public Members

        /// <summary>
        /// Searches through FindParent for an ancestor of the popup root type and returns it as a
        /// FrameworkElement, or null for null input or when none is found.
        /// </summary>
        public static FrameworkElement GetPopup(DependencyObject dependencyObject)
        {
            return dependencyObject?.FindParent(PopupRootWrapper.PopupRootType, false) as FrameworkElement;
        }

        /// <summary>
        /// Repositions only while the popup is open and its window is alive. Calls from other
        /// threads are queued to this dispatcher at once and check these conditions when they run.
        /// </summary>
        public void Reposition()
        {
            // The order of this test matters. Off the dispatcher thread the first operand is true,
            // so IsOpen, which can only be read on its own thread, is never touched there.
            if (!CheckAccess() || (IsOpen && _secHelper.IsWindowAlive()))
            {
                // Only the owning thread may move the window and set dependency properties; other
                // threads are queued.
                if (CheckAccess())
                {
                    // No popup root means the window has not been built, so there is nothing to
                    // place.
                    if (_popupRoot.Value != null)
                    {
                        // this is bug in .net framework code (findflipcombination)
                        // remembers the flip state between two (identical) instances of a popup
                        if (!KeepLeftRightAfterFlip)
                        {
                            // Each search starts from the preferred side unless
                            // KeepLeftRightAfterFlip asks for the last flip to be kept.
                            DropOpposite = false;
                        }

                        // The absolute path has no flipping, so CurrentPlacement simply mirrors
                        // Placement.
                        if (UseAbsolutePositioning)
                        {
                            // The event is raised before the move, and only when the mode has
                            // actually changed.
                            if (CurrentPlacement != Placement)
                            {
                                CurrentPlacement = Placement;
                                OnPlacementChanged();
                            }

                            // The nudge is not touched on this path and keeps its last value.
                            RepositionAbsoluteInternal();
                        }
                        else
                        {
                            PlacementMode newPlacement;
                            Vector nudgedTranslation;
                            // The earlier values are saved so the events below can compare against
                            // them.
                            if (TryRepositionInternal(out newPlacement, out nudgedTranslation))
                            {
                                // cache the previous values
                                PlacementMode previousPlacement = CurrentPlacement;
                                Vector previousNudgedTranslation = NudgedTranslation;

                                // set the actual values
                                CurrentPlacement = newPlacement;
                                // Both properties are set before either event is raised, so
                                // handlers see consistent values.
                                NudgedTranslation = nudgedTranslation;

                                // At most one event per call. A change of placement raises only
                                // PlacementChanged, even if the nudge changed too; its arguments
                                // already carry the new nudge.
                                if (CurrentPlacement != previousPlacement)
                                {
                                    OnPlacementChanged();
                                }
                                else if (previousNudgedTranslation != nudgedTranslation)
                                {
                                    // Raised only when the placement stayed the same but the clamp
                                    // moved the popup by a different amount.
                                    OnNudgedTranslationChanged();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Runs this method again on the popup's own dispatcher at Normal priority. The
                    // open and window checks then happen there, when it runs.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)((_) =>
                    {
                        Reposition();
                        return null;
                    }), null);
                }
            }
        }

        #endregion Public Members
    }
}
