/*
 * Side-bar tab control whose content column (column 1 of "templateRoot") can collapse to zero
 * width and expand again, and which shares space with one sibling control of the same type in the
 * same parent Grid. The Collapsed property drives everything: toggling it through a click on a
 * tab, the collapse button, CollapseCommand, or resizing calls OnCollapsedChanged, which runs
 * Collapse or Expand. Window and parent-grid SizeChanged events shrink the panels when they
 * overflow the window's right edge, and the template's Thumb resizes the column by dragging.
 * OnApplyTemplate must run before these handlers, because they use the window, grids and sibling
 * it finds.
 */
using Prism.Commands;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls.SideBars
{
    public class CollapsibleSideBarTabControl : AdornedSideBarTabControl
    {
        public static readonly DependencyProperty CollapseButtonImageProperty = DependencyProperty.Register(
            "CollapseButtonImage", typeof(ImageSource), typeof(CollapsibleSideBarTabControl),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.Register(
            "Collapsed", typeof(bool), typeof(CollapsibleSideBarTabControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCollapsedChanged));


        private Window window { get; set; }

        private Grid parentGrid { get; set; }

        private System.Windows.Controls.Primitives.Thumb thumb { get; set; }

        private Grid rootGrid { get; set; }

        private Button collapseButton { get; set; }

        /// <summary>
        /// The first other CollapsibleSideBarTabControl in the parent grid, and the panel whose
        /// width is traded against this one.
        /// </summary>
        private CollapsibleSideBarTabControl otherTabControl { get; set; }

        /// <summary>
        /// Set by the collapse button and read, then cleared, by OnGridWidthChanged, so the resize
        /// that follows a click is given wholly to the other panel.
        /// </summary>
        private bool collapseButtonClicked { get; set; }

        /// <summary>
        /// Index restored by Expand; it starts at 0, so expanding before any selection was saved
        /// selects the first tab.
        /// </summary>
        private int lastSelectedIndex { get; set; }


        /// <summary>
        /// The template's content column sits between a first and a last column, whose widths
        /// GetRemainingColumnsWidth adds together.
        /// </summary>
        private readonly int contentColumn = 1;


        public CollapsibleSideBarTabControl() : base()
        {
            this.lastSelectedIndex = 0;
            // CollapseCommand only collapses; expanding goes through a tab click, the collapse
            // button or the Collapsed property.
            this.CollapseCommand = new DelegateCommand(this.Collapse);
            this.SelectionChanged += this.OnSelectionChanged;
            ((INotifyCollectionChanged)this.Items).CollectionChanged += this.CollectionChanged;
            // Out of the tree the panel lets go of the window's and parent grid's resize events,
            // and takes them up again when it is back.
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        #region Public Properties

        public bool Collapsed
        {
            get => (bool)GetValue(CollapsedProperty);
            set => SetValue(CollapsedProperty, value);
        }

        public ImageSource CollapseButtonImage
        {
            get { return (ImageSource)GetValue(CollapseButtonImageProperty); }
            set { SetValue(CollapseButtonImageProperty, value); }
        }

        public ICommand CollapseCommand { get; }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The window and parent grid are looked up here, and their SizeChanged events drive
            // the automatic shrinking. A reapplied template first unhooks the earlier ones.
            this.UnhookResizeEvents();
            window = this.ParentOfType<Window>();
            if (window != null)
            {
                window.SizeChanged += Window_SizeChanged;
            }

            parentGrid = this.ParentOfType<Grid>();
            if (parentGrid != null)
            {
                parentGrid.SizeChanged += OnGridWidthChanged;

                var tabControls = parentGrid.ChildrenOfType<CollapsibleSideBarTabControl>();
                // First throws InvalidOperationException when the parent grid holds no second
                // CollapsibleSideBarTabControl.
                otherTabControl = tabControls.First(tc => tc != this);
            }

            thumb = this.GetTemplateChild("Thumb") as System.Windows.Controls.Primitives.Thumb;

            if (thumb != null)
            {
                thumb.DragDelta += Thumb_DragDelta;
            }

            collapseButton = this.GetTemplateChild("CollapseButton") as Button;
            if (collapseButton != null)
            {
                collapseButton.Click += CollapseButton_Click;
            }

            rootGrid = this.GetTemplateChild("templateRoot") as Grid;

            // An expanded panel is given its initial width here, and a collapsed one its closed
            // column.
            if (!Collapsed)
            {
                SetWidthToBiggestMinWidth();
            }
            else if (rootGrid != null)
            {
                Collapse(rootGrid.ColumnDefinitions[contentColumn]);
            }
        }

        /// <summary>
        /// PreviewMouseDown runs before the TabControl changes selection, so the click can be read
        /// here.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (e.Source is TabItem selectedTabItem)
            {
                if (Collapsed)
                {
                    // Saved before Collapsed flips, because Expand reselects lastSelectedIndex.
                    lastSelectedIndex = this.Items.IndexOf(selectedTabItem);
                    Collapsed = false;

                }
                else
                {
                    // A click on the tab that is already selected collapses the panel; a click on
                    // another tab just selects it.
                    if (selectedTabItem == this.SelectedItem)
                    {
                        Collapsed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Changes made before the control is loaded are not applied here; OnApplyTemplate applies
        /// the initial state instead.
        /// </summary>
        private static void OnCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CollapsibleSideBarTabControl sideTabControl && sideTabControl.IsLoaded)
            {
                bool shouldCollapse = (bool)e.NewValue;

                sideTabControl.CollapseOrExpand(sideTabControl.rootGrid.ColumnDefinitions[sideTabControl.contentColumn], shouldCollapse);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first, so the hooks made by OnApplyTemplate are not doubled.
            this.UnhookResizeEvents();
            if (window != null)
            {
                window.SizeChanged += Window_SizeChanged;
            }

            if (parentGrid != null)
            {
                parentGrid.SizeChanged += OnGridWidthChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnhookResizeEvents();
        }

        private void UnhookResizeEvents()
        {
            if (window != null)
            {
                window.SizeChanged -= Window_SizeChanged;
            }

            if (parentGrid != null)
            {
                parentGrid.SizeChanged -= OnGridWidthChanged;
            }
        }

        /// <summary>
        /// Keeps nothing selected while collapsed. This also undoes selections made from code or by
        /// the keyboard.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Collapsed)
            {
                this.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Adding or removing tabs can change the biggest MinWidth, so an expanded panel is resized
        /// to fit.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Collapsed)
            {
                SetWidthToBiggestMinWidth();
            }
        }

        #region Browser Resize Logic start
        /// <summary>
        /// Only a width change that pushes this panel past the window edge acts. An expanded panel
        /// shrinks itself by the overflow; a collapsed one shrinks its sibling instead, if the
        /// sibling is expanded.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && this.IsCut(this, out double difference))
            {
                if (!Collapsed)
                {
                    SetContentColumnWidth(difference, this.rootGrid, this);
                }
                else if (!otherTabControl.Collapsed)
                {
                    var childGrid = otherTabControl.FindChildByType<Grid>();
                    SetContentColumnWidth(difference, childGrid, otherTabControl);
                }
            }
        }

        #endregion //Browser Resize Logic end

        #region Other Logic Start
        /// <summary>
        /// Shares an overflow between the two panels. If neither collapse button was just clicked,
        /// each shrinks by half, so an overflow of 40 takes 20 from each. If one was clicked, only
        /// the other shrinks, by the full 40.
        /// </summary>
        private void OnGridWidthChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && this.IsCut(this, out double difference))
            {
                double appliedDelta = this.collapseButtonClicked || otherTabControl.collapseButtonClicked ? difference :  difference / 2;
                if (!collapseButtonClicked)
                {
                    SetContentColumnWidth(appliedDelta, this.rootGrid, this);
                }

                if (!otherTabControl.collapseButtonClicked)
                {
                    var childGrid = otherTabControl.FindChildByType<Grid>();
                    SetContentColumnWidth(appliedDelta, childGrid, otherTabControl);
                }

                // The flags are cleared only when an overflow was handled, so a click followed by
                // no overflow leaves its flag set for the next resize.
                otherTabControl.collapseButtonClicked = false;
                collapseButtonClicked = false;
            }           
        }

        /// <summary>
        /// Needs at least one column, since First and Last throw on an empty collection. With a
        /// single column that width is counted twice.
        /// </summary>
        private double GetRemainingColumnsWidth(Grid rootGrid)
        {
            var firstColumn = rootGrid.ColumnDefinitions.First();
            var lastColumn = rootGrid.ColumnDefinitions.Last();
            double remainingColumnsWidth =
                firstColumn.ActualWidth +
                lastColumn.ActualWidth;

            return remainingColumnsWidth;
        }

        /// <summary>
        /// Gives the content column the width that remains after taking delta off the control's
        /// current width and subtracting the side columns. For example, ActualWidth 300, delta 50
        /// and side columns 60 give 190.
        /// </summary>
        private void SetContentColumnWidth(double delta, Grid rootGrid, CollapsibleSideBarTabControl tabControl)
        {
            double remainingColumnsWidth = GetRemainingColumnsWidth(rootGrid);

            double targetWidth = tabControl.ActualWidth - delta - remainingColumnsWidth;
            targetWidth = targetWidth < 0 ? 0 : targetWidth;

            if (targetWidth >= 0)
            {
                // Collapsed is written before the width, so a flip runs Collapse or Expand first
                // through OnCollapsedChanged. The pixel width below then overrides Collapse's 0,
                // while Expand's queued width is applied after it.
                tabControl.Collapsed = (targetWidth == 0);
                rootGrid.ColumnDefinitions[contentColumn].Width = new GridLength(targetWidth, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Deferred through the dispatcher so it runs after the current layout or collection
        /// change. Without a positive MinWidth the column is Auto; with MinWidths 150 and 220 it is
        /// 220 pixels.
        /// </summary>
        private void SetWidthToBiggestMinWidth()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (rootGrid != null)
                {
                    double biggestMinWidth = this.FindBiggestMinWidth();
                    if (biggestMinWidth <= 0)
                    {
                        rootGrid.ColumnDefinitions[contentColumn].Width = new GridLength(0, GridUnitType.Auto);
                    }
                    else
                    {
                        rootGrid.ColumnDefinitions[contentColumn].Width = new GridLength(biggestMinWidth);
                    }
                }
            });
        }

        private double FindBiggestMinWidth()
        {
            double biggestMinWidth = 0;
            // The foreach casts each item to TabItem, so any other kind of item throws
            // InvalidCastException. Items whose Content is not a FrameworkElement are skipped, and
            // with none the result is 0.
            foreach (TabItem item in this.Items)
            {
                if (item.Content is FrameworkElement frameworkElement)
                {
                    biggestMinWidth = frameworkElement.MinWidth > biggestMinWidth
                        ? frameworkElement.MinWidth
                        : biggestMinWidth;
                }
            }

            return biggestMinWidth;
        }

        private void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Collapsed flips, so the grid resize caused by the flip
            // already sees it.
            collapseButtonClicked = true;
            Collapsed = !Collapsed;
        }

        #endregion ///Other Logic end

        #region Main Logic Start

        /// <summary>
        /// Called only from OnCollapsedChanged; both branches act on the column passed in, which is
        /// the content column of rootGrid.
        /// </summary>
        private void CollapseOrExpand(ColumnDefinition columnDefinition, bool shouldCollapse)
        {
            if (shouldCollapse)
            {
                this.Collapse(columnDefinition);
            }
            else
            {
                this.Expand(columnDefinition);
            }
        }

        private void Expand(ColumnDefinition columnDefinition)
        {
            // Reselected at once, while the width is set later through the dispatcher. With no
            // positive MinWidth the column becomes Auto, sized by its content.
            this.SelectedIndex = lastSelectedIndex;

            this.Dispatcher.InvokeAsync(() =>
            {
                var biggestMinWidth = this.FindBiggestMinWidth();

                columnDefinition.Width = biggestMinWidth > 0 ? new GridLength(biggestMinWidth) : new GridLength(0, GridUnitType.Auto);
            });
        }

        /// <summary>
        /// With nothing selected (-1) the earlier saved index is kept, so collapsing twice does not
        /// lose it.
        /// </summary>
        private void Collapse(ColumnDefinition columnDefinition)
        {
            this.lastSelectedIndex = this.SelectedIndex >= 0 ? this.SelectedIndex : lastSelectedIndex;
            // Clearing the selection here raises SelectionChanged, and OnSelectionChanged then
            // finds Collapsed already true.
            this.SelectedIndex = -1;

            columnDefinition.Width = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// The grip sits on opposite sides for the two placements. For Dock.Left, a drag to the
        /// right (positive change) widens the column; for Dock.Right the change is subtracted, so
        /// dragging 30 pixels left turns 200 into 230.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            collapseButtonClicked = false;
            if (this.TabStripPlacement == Dock.Left)
            {
                // While the sibling overflows the window, dragging only shrinks the sibling by
                // that overflow and leaves this column as it is.
                if (this.IsCut(otherTabControl, out double difference))
                {
                    var childGrid = otherTabControl.FindChildByType<Grid>();

                    this.SetContentColumnWidth(difference, childGrid, otherTabControl);
                }
                else
                {
                    double width = rootGrid.ColumnDefinitions[contentColumn].ActualWidth + e.HorizontalChange;
                    if (width < 0) width = 0;

                    // MaxWidth defaults to infinity, so this cap applies only when a MaxWidth is
                    // set. It then limits the column to MaxWidth minus the side columns.
                    if (this.MaxWidth < this.ActualWidth + e.HorizontalChange)
                    {
                        var remainingColumnsWidth = GetRemainingColumnsWidth(rootGrid);
                        width = this.MaxWidth - remainingColumnsWidth;
                    }

                    // The new width is applied only if growing by this change would not push the
                    // panel past the window edge. Reaching 0 collapses the panel.
                    if (!this.IsCut(this, out double _, e.HorizontalChange) && width >= 0)
                    {
                        this.Collapsed = (width == 0);
                        rootGrid.ColumnDefinitions[contentColumn].Width = new GridLength(width, GridUnitType.Pixel);
                    }
                }
            }

            if (this.TabStripPlacement == Dock.Right)
            {
                // A right-docked panel that already overflows is shrunk by the overflow instead of
                // following the drag.
                if (this.IsCut(this, out double difference))
                {
                    this.SetContentColumnWidth(difference, this.rootGrid, this);
                }
                else
                {
                    double width = rootGrid.ColumnDefinitions[contentColumn].ActualWidth - e.HorizontalChange;
                    if (width < 0) width = 0;

                    if (this.MaxWidth < this.ActualWidth - e.HorizontalChange)
                    {
                        var remainingColumnsWidth = GetRemainingColumnsWidth(rootGrid);
                        width = this.MaxWidth - remainingColumnsWidth;
                    }

                    if (width >= 0)
                    {
                        this.Collapsed = (width == 0);
                        this.rootGrid.ColumnDefinitions[this.contentColumn].Width = new GridLength(width, GridUnitType.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Measures how far the control's far edge lies beyond the window's width, with
        /// additionalWidth added to the control's width. For example, offset 700, width 350 and a
        /// 1000-wide window give a difference of 50, so the control is cut.
        /// </summary>
        private bool IsCut(CollapsibleSideBarTabControl tabControl, out double difference, double additionalWidth = 0)
        {
            var transformMatrix = tabControl.TransformToAncestor(window);
            Point relativeLocation = transformMatrix.Transform(new Point(0, 0));

            // The edge side follows this control's FlowDirection even when the sibling is
            // measured. For right-to-left the offset is counted from the window's right edge.
            double offsetFromWindowEdge = this.FlowDirection == FlowDirection.LeftToRight ? relativeLocation.X : window.ActualWidth - (relativeLocation.X);

            double sum = offsetFromWindowEdge + tabControl.ActualWidth + additionalWidth;
            // Both values are truncated to whole pixels before subtracting, so overflows below one
            // pixel can come out as 0 and not count as cut.
            difference = ((int)sum) - ((int)window.ActualWidth);

            return difference > 0;
        }

        #endregion //Main Logic end

        /// <summary>
        /// Target of CollapseCommand; setting the property lets OnCollapsedChanged do the column
        /// work.
        /// </summary>
        private void Collapse()
        {
            this.Collapsed = true;
        }
    }
}
