/*
 * Shows colour swatches as a ListBox whose default items panel is the nested PalettePanel,
 * installed once in the static constructor. Items that are not already MSColorPaletteItem get one
 * as their container. Changing PaletteColumnsCount or PaletteOrientation finds the panel below the
 * palette and invalidates its measure. The panel reads both values back from its items owner:
 * MeasureOverride works out the grid and stores it in fields, and ArrangeOverride places each
 * child by its index using those stored values.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.ColorPicker
{
    /// <summary>
    /// A list of colour swatches laid out in PaletteColumnsCount columns. Horizontal fills the
    /// rows first, Vertical fills the columns first.
    /// </summary>
    public class MSColorPalette : ListBox
    {
        /// <summary>
        /// Defaults to 10 columns, and a change re-lays out the panel.
        /// </summary>
        public static readonly DependencyProperty PaletteColumnsCountProperty =
            DependencyProperty.Register("PaletteColumnsCount", typeof(int), typeof(MSColorPalette), new PropertyMetadata(10, OnLayoutChanged));

        public static readonly DependencyProperty PaletteOrientationProperty =
            DependencyProperty.Register("PaletteOrientation", typeof(Orientation), typeof(MSColorPalette), new PropertyMetadata(Orientation.Horizontal, OnLayoutChanged));

        static MSColorPalette()
        {
            // Looks up the default style by this type instead of reusing ListBox's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MSColorPalette), new FrameworkPropertyMetadata(typeof(MSColorPalette)));
            var itemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(PalettePanel)));
            // Sealed because this single template is the metadata default shared by every palette.
            itemsPanel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(MSColorPalette), new FrameworkPropertyMetadata(itemsPanel));
        }

        public int PaletteColumnsCount
        {
            get { return (int)GetValue(PaletteColumnsCountProperty); }
            set { SetValue(PaletteColumnsCountProperty, value); }
        }

        public Orientation PaletteOrientation
        {
            get { return (Orientation)GetValue(PaletteOrientationProperty); }
            set { SetValue(PaletteOrientationProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MSColorPaletteItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MSColorPaletteItem;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSColorPaletteAutomationPeer(this);
        }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When no PalettePanel is found yet, the call is skipped, and the panel reads the new
            // values when it is first measured.
            d.FindChildByType<PalettePanel>()?.InvalidateMeasure();
        }

        /// <summary>
        /// Lays the swatches out in equal cells, as many columns as the palette asks for.
        /// </summary>
        internal class PalettePanel : Panel
        {
            private int columns;
            private int rows;
            private Size cell;

            protected override Size MeasureOverride(Size availableSize)
            {
                var palette = (MSColorPalette)ItemsControl.GetItemsOwner(this);
                // Zero or negative counts become one, so the row count below never divides by
                // zero.
                this.columns = Math.Max(1, palette.PaletteColumnsCount);
                // Ceiling division: 23 swatches in 10 columns gives (23 + 9) / 10 = 3 rows.
                this.rows = (this.InternalChildren.Count + this.columns - 1) / this.columns;
                this.cell = new Size();
                foreach (UIElement child in this.InternalChildren)
                {
                    // Each child is measured without limit, and the cell takes the largest width
                    // and height, so every cell is the same size.
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    this.cell.Width = Math.Max(this.cell.Width, child.DesiredSize.Width);
                    this.cell.Height = Math.Max(this.cell.Height, child.DesiredSize.Height);
                }

                // Asks for exactly the grid size and ignores availableSize.
                return new Size(this.cell.Width * this.columns, this.cell.Height * this.rows);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                bool fillRowsFirst = ((MSColorPalette)ItemsControl.GetItemsOwner(this)).PaletteOrientation == Orientation.Horizontal;
                for (int i = 0; i < this.InternalChildren.Count; i++)
                {
                    // With 23 swatches, 10 columns and 3 rows, index 12 lands at column 2, row 1
                    // when filling rows, and at column 4, row 0 when filling columns. The division
                    // by rows only runs when there is a child, so rows is then at least one.
                    int column = fillRowsFirst ? i % this.columns : i / this.rows;
                    int row = fillRowsFirst ? i / this.columns : i % this.rows;
                    this.InternalChildren[i].Arrange(new Rect(new Point(column * this.cell.Width, row * this.cell.Height), this.cell));
                }

                // Reports the offered size whatever the grid occupies.
                return finalSize;
            }
        }
    }
}
