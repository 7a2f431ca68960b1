/*
 * Hosts several color palettes (theme, main, standard and a recent-colors row) plus a header
 * button for the automatic color inside one WPF control, and keeps one SelectedColor and one
 * SelectedItem consistent across them. Property callbacks forward values to named template parts
 * that BindXamlElements fetches in OnApplyTemplate; before that those parts are null, most
 * callbacks do nothing, and binding later copies the current values across. SelectedItem and
 * SelectedColor drive each other: an item yields its color through ColorPropertyPath, and a color
 * no palette holds goes onto the recent row. Item clicks bubble to one handler that moves the
 * selection, runs Command and raises ItemClicked.
 */
using QuareFen.Wpf.Controls.ColorPicker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// The template must provide MSColorPalette parts named ThemePalette, MainPalette and
    /// StandardPalette, and Border parts named StandardPaletteBorder and AdditionalContentBorder,
    /// because the binding step uses them without null checks. The RecentCustomColorsPalette part,
    /// its border and the PaletteHeader button are optional and are null-checked wherever they are
    /// used.
    /// </summary>
    public class MSColorPalettes : ContentControl
    {
        #region Public Events

        /// <summary>
        /// Occurs when selected color is changed.
        /// </summary>
        public event EventHandler SelectedColorChanged;

        // <summary>
        // Occurs when selected item is changed
        // </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Occurs when NoColor Button is clicked
        /// </summary>
        public event RoutedEventHandler NoColorButtonClicked;

        /// <summary>
        /// Occurs when an item is clicked
        /// </summary>
        public event RoutedEventHandler ItemClicked;

        #endregion Public Events

        #region Dependency Properties

        /// <summary>
        /// Defaults to black, the same as AutomaticColor's default, so a fresh control starts with
        /// the header button showing as selected. Each change runs OnSelectedColorChanged. That
        /// method may set SelectedItem, whose callback may set SelectedColor again; the loop stops
        /// because WPF raises no change callback when a value is set to what it already holds.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(Color),
            typeof(MSColorPalettes),
            new PropertyMetadata(Colors.Black, new PropertyChangedCallback(OnSelectedColorPropertyChanged)));

        /// <summary>
        /// Holds either a plain Color or a source item whose color is read by reflection through
        /// ColorPropertyPath. Its callback copies that color into SelectedColor and moves the
        /// palette highlight to the palette that lists the item.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem",
            typeof(object),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemPropertyChanged)));

        /// <summary>
        /// Run after an item click and after a header click that changes the color. A RoutedCommand
        /// is executed against CommandTarget, or this control when CommandTarget is null; any other
        /// ICommand gets only CommandParameter. In both cases CanExecute is checked first.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
           "Command",
           typeof(System.Windows.Input.ICommand),
           typeof(MSColorPalettes));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
           "CommandParameter",
           typeof(object),
           typeof(MSColorPalettes));

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
           "CommandTarget",
           typeof(UIElement),
           typeof(MSColorPalettes));

        public static readonly DependencyProperty PaletteItemsTemplateProperty = DependencyProperty.Register(
            "PaletteItemsTemplate",
            typeof(DataTemplate),
            typeof(MSColorPalettes));

        /// <summary>
        /// Defaults to 10. The value is pushed to ThemePalette.PaletteColumnsCount, both on change
        /// and when the template binds.
        /// </summary>
        public static readonly DependencyProperty ThemePaletteColumnsCountProperty = DependencyProperty.Register(
            "ThemePaletteColumnsCount",
            typeof(int),
            typeof(MSColorPalettes),
            new PropertyMetadata(10, new PropertyChangedCallback(OnThemePaletteColumnsCountPropertyChanged)));

        public static readonly DependencyProperty ThemePaletteOrientationProperty = DependencyProperty.Register(
            "ThemePaletteOrientation",
            typeof(Orientation),
            typeof(MSColorPalettes),
            new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OnThemePaletteOrientationPropertyChanged)));

        public static readonly DependencyProperty ThemePaletteTextProperty = DependencyProperty.Register(
            "ThemePaletteText",
            typeof(string),
            typeof(MSColorPalettes),
            new PropertyMetadata("Theme Colors", null));

        /// <summary>
        /// On change the new source is handed to the theme palette, and SelectedItem is dropped if
        /// no palette source still contains it. Before the template is applied only the stored
        /// value changes; BindThemePalette reads it later.
        /// </summary>
        public static readonly DependencyProperty ThemePaletteItemsSourceProperty = DependencyProperty.Register(
            "ThemePaletteItemsSource",
            typeof(IEnumerable),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnThemePaletteItemsSourcePropertyChanged)));

        public static readonly DependencyProperty ThemePaletteItemsStyleProperty = DependencyProperty.Register(
            "ThemePaletteItemsStyle",
            typeof(Style),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnThemePaletteItemsStylePropertyChanged)));

        public static readonly DependencyProperty StandardPaletteTextProperty = DependencyProperty.Register(
            "StandardPaletteText",
            typeof(string),
            typeof(MSColorPalettes),
            new PropertyMetadata("Standard Colors", null));

        /// <summary>
        /// Governs both the standard palette and its surrounding border; the callback and
        /// BindStandardPalette always set the two together.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteVisibilityProperty = DependencyProperty.Register(
            "StandardPaletteVisibility",
            typeof(Visibility),
            typeof(MSColorPalettes),
            new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnStandardPaletteVisibilityChanged)));

        public static readonly DependencyProperty StandardPaletteItemsSourceProperty = DependencyProperty.Register(
            "StandardPaletteItemsSource",
            typeof(IEnumerable),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnStandardPaletteItemsSourcePropertyChanged)));

        public static readonly DependencyProperty RecentCustomColorsTextProperty = DependencyProperty.Register(
            "RecentCustomColorsText",
            typeof(string),
            typeof(MSColorPalettes),
            new PropertyMetadata("Recent Colors"));

        /// <summary>
        /// Besides showing or hiding the recent row, turning this on creates an empty queue for
        /// colors chosen before the template exists. Turning it off discards the queue.
        /// </summary>
        public static readonly DependencyProperty IsRecentCustomColorsActiveProperty = DependencyProperty.Register(
           "IsRecentCustomColorsActive",
           typeof(bool),
           typeof(MSColorPalettes),
           new PropertyMetadata(false, new PropertyChangedCallback(OnIsRecentCustomColorsActivePropertyChanged)));

        /// <summary>
        /// When this is non-null the caller owns the recent list: AddNewCustomColor returns at
        /// once, so the control adds nothing to it. When it is null, BindCustomColorsPalette gives
        /// the palette its own internal collection.
        /// </summary>
        public static readonly DependencyProperty RecentCustomColorsItemsSourceProperty = DependencyProperty.Register(
            "RecentCustomColorsItemsSource",
            typeof(IEnumerable),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnRecentCustomColorsItemsSourcePropertyChanged)));

        /// <summary>
        /// Forwarded only to MainPalette; unlike the standard palette, the main palette has no
        /// border part that is toggled with it.
        /// </summary>
        public static readonly DependencyProperty MainPaletteVisibilityProperty = DependencyProperty.Register(
            "MainPaletteVisibility",
            typeof(Visibility),
            typeof(MSColorPalettes),
            new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnMainPaletteVisibilityChanged)));

        /// <summary>
        /// Handled like the theme source: forwarded to MainPalette, then SelectedItem is checked
        /// against all palette sources.
        /// </summary>
        public static readonly DependencyProperty MainPaletteItemsSourceProperty = DependencyProperty.Register(
            "MainPaletteItemsSource",
            typeof(IEnumerable),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMainPaletteItemsSourcePropertyChanged)));

        public static readonly DependencyProperty HeaderButtonStyleProperty = DependencyProperty.Register(
            "HeaderButtonStyle",
            typeof(Style),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnHeaderButtonStylePropertyChanged)));

        public static readonly DependencyProperty NoColorTextProperty = DependencyProperty.Register(
            "NoColorText",
            typeof(string),
            typeof(MSColorPalettes),
            new PropertyMetadata("No Color", null));

        /// <summary>
        /// Drives the visibility of the PaletteHeader button, both on change and in BindHeader.
        /// </summary>
        public static readonly DependencyProperty NoColorVisibilityProperty = DependencyProperty.Register(
            "NoColorVisibility",
            typeof(Visibility),
            typeof(MSColorPalettes),
            new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnNoColorVisibilityChanged)));

        /// <summary>
        /// Selecting this color highlights the header button and clears every palette selection,
        /// and clicking the header sets SelectedColor to it. AddNewCustomColor never adds it to the
        /// recent row.
        /// </summary>
        public static readonly DependencyProperty AutomaticColorProperty = DependencyProperty.Register(
          "AutomaticColor",
          typeof(Color),
          typeof(MSColorPalettes),
          new PropertyMetadata(Colors.Black, new PropertyChangedCallback(OnAutomaticColorPropertyChanged)));

        /// <summary>
        /// Both this and AdditionalContentTemplate share one callback, which shows the
        /// AdditionalContentBorder part when the changed property's new value is non-null.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            "AdditionalContent",
           typeof(object),
           typeof(MSColorPalettes),
           new PropertyMetadata(null, new PropertyChangedCallback(OnAdditionalContentOrContentTemplatePropertyChanged)));

        public static readonly DependencyProperty AdditionalContentTemplateProperty = DependencyProperty.Register(
            "AdditionalContentTemplate",
            typeof(DataTemplate),
            typeof(MSColorPalettes),
            new PropertyMetadata(null, new PropertyChangedCallback(OnAdditionalContentOrContentTemplatePropertyChanged)));

        /// <summary>
        /// Read by FindColorInBusinessItem as the exact name of a public property on source items;
        /// a dotted path is not followed.
        /// </summary>
        public static readonly DependencyProperty ColorPropertyPathProperty = DependencyProperty.Register(
           "ColorPropertyPath",
           typeof(string),
           typeof(MSColorPalettes),
           new PropertyMetadata(string.Empty));

        public string ColorPropertyPath
        {
            get { return (string)GetValue(ColorPropertyPathProperty); }
            set { SetValue(ColorPropertyPathProperty, value); }
        }

        [TypeConverter(typeof(System.Windows.Input.CommandConverter))]
        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public UIElement CommandTarget
        {
            get { return (UIElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        public DataTemplate AdditionalContentTemplate
        {
            get { return (DataTemplate)GetValue(AdditionalContentTemplateProperty); }
            set { SetValue(AdditionalContentTemplateProperty, value); }
        }

        public DataTemplate PaletteItemsTemplate
        {
            get { return (DataTemplate)GetValue(PaletteItemsTemplateProperty); }
            set { SetValue(PaletteItemsTemplateProperty, value); }
        }

        /// <summary>
        /// Number of items in a theme palette row.
        /// </summary>
        public int ThemePaletteColumnsCount
        {
            // Passed to ThemePalette.PaletteColumnsCount. The recent row uses its own palette's
            // PaletteColumnsCount to cap the number of entries.
            get { return (int)GetValue(ThemePaletteColumnsCountProperty); }
            set { SetValue(ThemePaletteColumnsCountProperty, value); }
        }

        /// <summary>
        /// Theme color palette orientation (horizontal of vertical)
        /// </summary>
        public Orientation ThemePaletteOrientation
        {
            get { return (Orientation)GetValue(ThemePaletteOrientationProperty); }
            set { SetValue(ThemePaletteOrientationProperty, value); }
        }

        public Style ThemePaletteItemsStyle
        {
            get { return (Style)GetValue(ThemePaletteItemsStyleProperty); }
            set { SetValue(ThemePaletteItemsStyleProperty, value); }
        }

        /// <summary>
        /// Style of "No color" button
        /// </summary>
        public Style HeaderButtonStyle
        {
            get { return (Style)GetValue(HeaderButtonStyleProperty); }
            set { SetValue(HeaderButtonStyleProperty, value); }
        }

        /// <summary>
        /// Get / Set currently selected color in palettes
        /// </summary>
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Text shown under the recently used colors palette.
        /// </summary>
        public string RecentCustomColorsText
        {
            get { return (string)GetValue(RecentCustomColorsTextProperty); }
            set { SetValue(RecentCustomColorsTextProperty, value); }
        }

        /// <summary>
        /// Specifies weather the recently used colors pallette is visible (default = false).
        /// </summary>
        public bool IsRecentCustomColorsActive
        {
            get { return (bool)GetValue(IsRecentCustomColorsActiveProperty); }
            set { SetValue(IsRecentCustomColorsActiveProperty, value); }
        }

        /// <summary>
        /// Text shown under the standard color palette.
        /// </summary>
        public string StandardPaletteText
        {
            get { return (string)GetValue(StandardPaletteTextProperty); }
            set { SetValue(StandardPaletteTextProperty, value); }
        }

        /// <summary>
        /// Text shown under the theme color palette.
        /// </summary>
        public string ThemePaletteText
        {
            get { return (string)GetValue(ThemePaletteTextProperty); }
            set { SetValue(ThemePaletteTextProperty, value); }
        }

        /// <summary>
        /// Text shown on "No color" button.
        /// </summary>
        public string NoColorText
        {
            get { return (string)GetValue(NoColorTextProperty); }
            set { SetValue(NoColorTextProperty, value); }
        }

        /// <summary>
        /// Control visibility for the "No color" button.
        /// </summary>
        public Visibility NoColorVisibility
        {
            get { return (Visibility)GetValue(NoColorVisibilityProperty); }
            set { SetValue(NoColorVisibilityProperty, value); }
        }

        /// <summary>
        /// Show or hide the color palette from the standard palette.
        /// </summary>
        public Visibility StandardPaletteVisibility
        {
            get { return (Visibility)GetValue(StandardPaletteVisibilityProperty); }
            set { SetValue(StandardPaletteVisibilityProperty, value); }
        }

        /// <summary>
        /// Show or hide the main color palette.
        /// </summary>
        public Visibility MainPaletteVisibility
        {
            get { return (Visibility)GetValue(MainPaletteVisibilityProperty); }
            set { SetValue(MainPaletteVisibilityProperty, value); }
        }

        /// <summary>
        /// Specify color collection source for "Standard Colors" palette
        /// </summary>
        public IEnumerable StandardPaletteItemsSource
        {
            get { return (IEnumerable)GetValue(StandardPaletteItemsSourceProperty); }
            set { SetValue(StandardPaletteItemsSourceProperty, value); }
        }

        /// <summary>
        /// Specify color collection source for "Recently Used" colors palette
        /// </summary>
        public IEnumerable RecentCustomColorsItemsSource
        {
            get { return (IEnumerable)GetValue(RecentCustomColorsItemsSourceProperty); }
            set { SetValue(RecentCustomColorsItemsSourceProperty, value); }
        }

        /// <summary>
        /// Specify color collection source for "Main" palette
        /// </summary>
        public IEnumerable MainPaletteItemsSource
        {
            get { return (IEnumerable)GetValue(MainPaletteItemsSourceProperty); }
            set { SetValue(MainPaletteItemsSourceProperty, value); }
        }

        /// <summary>
        /// Specify color collection source for the "Theme colors" palette
        /// </summary>
        public IEnumerable ThemePaletteItemsSource
        {
            get { return (IEnumerable)GetValue(ThemePaletteItemsSourceProperty); }
            set { SetValue(ThemePaletteItemsSourceProperty, value); }
        }

        /// <summary>
        /// Represent the "Automatic" color of the color pickers.
        /// </summary>
        public Color AutomaticColor
        {
            get { return (Color)GetValue(AutomaticColorProperty); }
            set { SetValue(AutomaticColorProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion Dependency Properties

        #region Private Fields

        /// <summary>
        /// AddNewCustomColor compares color.ToString() with this string and never adds a matching
        /// color to the recent row.
        /// </summary>
        private string nullColorString = "#00000000";
        /// <summary>
        /// These borders are template parts looked up in BindXamlElements; the standard and recent
        /// borders are shown and hidden together with their palettes.
        /// </summary>
        private System.Windows.Controls.Border standardPaletteBorder;
        private System.Windows.Controls.Border recentCustomColorsBorder;
        private System.Windows.Controls.Border additionalContentBorder;
        /// <summary>
        /// Both brushes are read from the header button during binding, before any code here
        /// changes its border. autoColorBorderBrush marks the automatic color as selected;
        /// headerBorderBrush is put back when the header is clicked.
        /// </summary>
        private System.Windows.Media.Brush autoColorBorderBrush;
        private System.Windows.Media.Brush headerBorderBrush;
        /// <summary>
        /// Colors chosen while the theme palette does not yet exist wait here.
        /// BindCustomColorsPalette replays them into the recent row. The queue is non-null only
        /// after IsRecentCustomColorsActive has been set to true.
        /// </summary>
        private ObservableCollection<Color> pendingRecentCustomColors;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Points WPF at the default style keyed by this type, which supplies the template whose
        /// named parts BindXamlElements looks up.
        /// </summary>
        static MSColorPalettes()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MSColorPalettes), new FrameworkPropertyMetadata(typeof(MSColorPalettes)));
        }

        /// <summary>
        /// The handler is added to the control itself, so clicks from palette items inside the
        /// template reach OnSelectionWithClick once they bubble up.
        /// </summary>
        public MSColorPalettes()
        {
            this.DefaultStyleKey = typeof(MSColorPalettes);
            // A click on a swatch of any palette bubbles up to here.
            this.AddHandler(MSColorPaletteItem.ClickEvent, new RoutedEventHandler(this.OnSelectionWithClick));
        }

        #endregion Constructors

        #region Private Properties

        /// <summary>
        /// Assigned in BindXamlElements from template parts. All four palettes and HeaderContent
        /// are null until the template is applied.
        /// </summary>
        internal MSColorPalette MainPalette { get; set; }

        internal MSColorPalette StandardPalette { get; set; }

        internal MSColorPalette ThemePalette { get; set; }

        internal MSColorPalette RecentCustomColorsPalette { get; set; }

        internal System.Windows.Controls.Button HeaderContent { get; set; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Must follow base.OnApplyTemplate so that GetTemplateChild can find the parts of the
            // newly applied template.
            this.BindXamlElements();
        }

        /// <summary>
        /// Makes the recent row visible only when it is currently collapsed, the feature is active
        /// and its source holds at least one color. A source that does not implement IList counts
        /// as empty, so the row stays hidden. It never hides anything; HideRecentCustomColors does
        /// that.
        /// </summary>
        internal void ShowRecentCustomColors()
        {
            if (RecentCustomColorsPalette != null)
            {
                IList itemsSource = RecentCustomColorsPalette.ItemsSource as IList;
                int itemsSourceCount = itemsSource != null ? itemsSource.Count : 0;
                if (recentCustomColorsBorder != null &&
                    recentCustomColorsBorder.Visibility == Visibility.Collapsed &&
                    RecentCustomColorsPalette.Visibility == Visibility.Collapsed &&
                    IsRecentCustomColorsActive &&
                    itemsSourceCount > 0)
                {
                    recentCustomColorsBorder.Visibility = Visibility.Visible;
                    RecentCustomColorsPalette.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> subclass to use in the implementation of UI automation.
        /// </summary>
        /// <returns>The class-specific subclass that is used for UI automation.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSColorPalettesAutomationPeer(this);
        }

        /// <summary>
        /// Raised last in the click handler, after the selection has been updated and the command
        /// has run. The arguments are null.
        /// </summary>
        protected void OnItemClicked()
        {
            if (ItemClicked != null)
            {
                ItemClicked(this, null);
            }
        }

        protected virtual void OnSelectedColorChanged()
        {
            // The event fires before any palette is updated, so handlers see the new SelectedColor
            // while SelectedItem and the palette highlights still hold the old values.
            if (SelectedColorChanged != null)
            {
                SelectedColorChanged(this, EventArgs.Empty);
            }

            // Searches the sources of the theme, main, standard and recent palettes in that order,
            // and the first palette holding the color wins. Items are compared by their extracted
            // color, so source items that are not Color also match.
            MSColorPalette currentPalette = FindPaletteContainingColor(SelectedColor);
            // A null ThemePalette means the template has not been applied. The color is only
            // queued, and only if the recent row is active.
            if (ThemePalette == null)
            {
                AddPendingCustomColor();
            }
            else if (currentPalette == null)
            {
                // A color that no palette holds becomes a recent color, selected in the recent
                // row. The selection is cleared in every other palette.
                this.AddNewCustomColor(SelectedColor);
                this.ClearSelectionFromOtherPalettes(this.RecentCustomColorsPalette);
            }
            else if (currentPalette == this.RecentCustomColorsPalette)
            {
                RecentCustomColorsPalette.SelectedItem = SelectedColor;
                ShowRecentCustomColors();
            }
            else if (!AreBusinessObjectsUsed())
            {
                SelectedItem = SelectedColor;
            }

            if (HeaderContent != null)
            {
                // Updates the header border and, when the new color equals AutomaticColor, clears
                // every palette selection.
                HandleAutomaticColorButtonSelection();
            }

            // In case of recent custom palette and of the standard palettes using the SelectedColor the same SelectedItem must be deselected
            if (SelectedItem != null)
            {
                // The stored item is dropped when its color no longer matches. For example, an
                // item whose color property holds blue is cleared when SelectedColor becomes
                // green, and every palette except the recent row is deselected.
                Color? color = FindColorInBusinessItem(SelectedItem);
                if (!color.HasValue || color.Value != SelectedColor)
                {
                    SelectedItem = null;
                    ClearSelectionFromOtherPalettes(RecentCustomColorsPalette);
                }
            }
            if (RecentCustomColorsPalette != null)
            {
                // The recent row keeps its own selection, so it is checked separately and cleared
                // when it points at another color.
                object recentItem = RecentCustomColorsPalette.SelectedItem;
                if (recentItem != null)
                {
                    Color? color = FindColorInBusinessItem(recentItem);
                    if (!color.HasValue || color.Value != SelectedColor)
                    {
                        RecentCustomColorsPalette.SelectedItem = null;
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Applies the new style straight to the header button; before the template exists the
        /// value waits in the property and is not applied later by the binding code.
        /// </summary>
        private static void OnHeaderButtonStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.HeaderContent != null)
                {
                    colorPalette.HeaderContent.Style = (Style)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Each static callback casts the sender and forwards to an instance method; the cast only
        /// fails for an object that is not an MSColorPalettes.
        /// </summary>
        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                colorPalette.OnSelectedColorChanged();
            }
        }

        private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                colorPalette.OnSelectedItemChanged();
            }
        }

        /// <summary>
        /// Besides forwarding the source, a null value hides the recent row and its border. A
        /// non-null value does not show them here; they appear later through ShowRecentCustomColors
        /// or the active flag.
        /// </summary>
        private static void OnRecentCustomColorsItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.RecentCustomColorsPalette != null)
                {
                    colorPalette.RecentCustomColorsPalette.ItemsSource = (IEnumerable)e.NewValue;

                    // A new recent source may no longer list the stored item, so SelectedItem is
                    // checked again against all palette sources.
                    colorPalette.SyncSelectedItemOnSourceCollectionChanged();

                    //if the new custom source is null, hide the "custom colors palette" and its text.
                    if (e.NewValue == null)
                    {
                        colorPalette.HideRecentCustomColors();
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded only once the template exists; before that BindStandardPalette picks up the
        /// stored value.
        /// </summary>
        private static void OnStandardPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.StandardPalette != null)
                {
                    colorPalette.StandardPalette.ItemsSource = (IEnumerable)e.NewValue;
                    colorPalette.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnThemePaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.ThemePalette != null)
                {
                    colorPalette.ThemePalette.ItemsSource = (IEnumerable)e.NewValue;
                    colorPalette.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnMainPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.MainPalette != null)
                {
                    colorPalette.MainPalette.ItemsSource = (IEnumerable)e.NewValue;
                    colorPalette.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        /// <summary>
        /// Maps every value other than Visible, including Hidden, to Collapsed on the header
        /// button.
        /// </summary>
        private static void OnNoColorVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.HeaderContent != null)
                {
                    if (colorPalette.NoColorVisibility == Visibility.Visible)
                    {
                        colorPalette.HeaderContent.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        colorPalette.HeaderContent.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private static void OnMainPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.MainPalette != null)
                {
                    colorPalette.MainPalette.Visibility = (Visibility)e.NewValue;
                }
            }
        }

        /// <summary>
        /// The border is updated together with the palette, which relies on the template providing
        /// StandardPaletteBorder whenever it provides StandardPalette.
        /// </summary>
        private static void OnStandardPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.StandardPalette != null)
                {
                    colorPalette.StandardPalette.Visibility = (Visibility)e.NewValue;
                    colorPalette.standardPaletteBorder.Visibility = (Visibility)e.NewValue;
                }
            }
        }

        private static void OnThemePaletteColumnsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.ThemePalette != null)
                {
                    colorPalette.ThemePalette.PaletteColumnsCount = (int)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Flipping the flag always replaces the queue, so colors queued under an earlier
        /// activation are lost. Unlike ShowRecentCustomColors, the visibility set here does not
        /// depend on whether the recent row has any entries.
        /// </summary>
        private static void OnIsRecentCustomColorsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            bool isActive = (bool)e.NewValue;

            if (isActive)
            {
                colorPalette.pendingRecentCustomColors = new ObservableCollection<Color>();
            }
            else
            {
                colorPalette.pendingRecentCustomColors = null;
            }

            if (colorPalette != null)
            {
                if (colorPalette.RecentCustomColorsPalette != null)
                {
                    colorPalette.recentCustomColorsBorder.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                    colorPalette.RecentCustomColorsPalette.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private static void OnThemePaletteOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.ThemePalette != null)
                {
                    colorPalette.ThemePalette.PaletteOrientation = (Orientation)e.NewValue;
                }
            }
        }

        /// <summary>
        /// The style is set as the theme palette's ItemContainerStyle, so it applies to the
        /// containers of the theme swatches only.
        /// </summary>
        private static void OnThemePaletteItemsStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes colorPalette = d as MSColorPalettes;
            if (colorPalette != null)
            {
                if (colorPalette.ThemePalette != null)
                {
                    colorPalette.ThemePalette.ItemContainerStyle = (Style)e.NewValue;
                }
            }
        }

        private static void OnAdditionalContentOrContentTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes palette = d as MSColorPalettes;
            if (palette != null && palette.additionalContentBorder != null)
            {
                palette.additionalContentBorder.Visibility = e.NewValue != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void OnAutomaticColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MSColorPalettes palette = d as MSColorPalettes;
            if (palette != null)
            {
                palette.AutomaticColor = (Color)e.NewValue;
            }
        }

        /// <summary>
        /// Compares raw source entries with Equals, not their colors, so a business object counts
        /// as present only if the same or an equal object is in a source. Returns false for a
        /// missing palette or a null source.
        /// </summary>
        private static bool PaletteContainsObjectInSource(MSColorPalette palette, object businessItem)
        {
            if (palette != null && palette.ItemsSource != null)
            {
                foreach (var entry in palette.ItemsSource)
                {
                    if (entry.Equals(businessItem))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inspects only the generic arguments of the theme source's type. An
        /// ObservableCollection&lt;Color&gt; gives false and a List of some other item type gives
        /// true. A Color[] array or a non-generic collection has no generic arguments and gives
        /// false, and so does the case where only the main or standard source is set.
        /// </summary>
        private bool AreBusinessObjectsUsed()
        {
            if (ThemePaletteItemsSource == null &&
                MainPaletteItemsSource == null &&
                StandardPaletteItemsSource == null)
            {
                return false;
            }

            if (ThemePaletteItemsSource != null)
            {
                Type[] sourceItemTypes = ThemePaletteItemsSource.GetType().GetGenericArguments();
                if (sourceItemTypes.Count() > 0)
                {
                    if (sourceItemTypes[0] != typeof(Color))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when Command is null. The RoutedCommand branch needs a target, so
        /// CommandTarget falls back to this control.
        /// </summary>
        private void ExecuteCommand()
        {
            System.Windows.Input.RoutedCommand routedCommand = Command as System.Windows.Input.RoutedCommand;

            if (routedCommand != null)
            {
                if (CommandCanExecute(routedCommand))
                {
                    routedCommand.Execute(CommandParameter, CommandTarget ?? this);
                }
            }
            else
            {
                System.Windows.Input.ICommand command = Command;
                if (command != null && CommandCanExecute(command))
                {
                    command.Execute(CommandParameter);
                }
            }
        }

        private bool CommandCanExecute(System.Windows.Input.ICommand command)
        {
            return command.CanExecute(CommandParameter);
        }

        private bool CommandCanExecute(System.Windows.Input.RoutedCommand routedCommand)
        {
            return routedCommand.CanExecute(CommandParameter, CommandTarget ?? this);
        }

        /// <summary>
        /// Applies NoColorVisibility to the header once it exists, in the same way as
        /// OnNoColorVisibilityChanged.
        /// </summary>
        private void BindHeader()
        {
            bool noColorVisible = NoColorVisibility == Visibility.Visible;
            if (HeaderContent != null)
            {
                HeaderContent.Visibility = noColorVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Order matters here. The palettes get their sources first. The current color is queued
        /// before the recent row replays its queue. SyncSelectionInPalettes runs once every source
        /// is in place. The header check runs last, so an automatic color overrides any palette
        /// highlights made earlier.
        /// </summary>
        private void BindXamlElements()
        {
            MainPalette = this.GetTemplateChild("MainPalette") as MSColorPalette;
            ThemePalette = this.GetTemplateChild("ThemePalette") as MSColorPalette;
            StandardPalette = this.GetTemplateChild("StandardPalette") as MSColorPalette;
            RecentCustomColorsPalette = this.GetTemplateChild("RecentCustomColorsPalette") as MSColorPalette;
            HeaderContent = this.GetTemplateChild("PaletteHeader") as System.Windows.Controls.Button;
            if (HeaderContent != null)
            {
                // Captured before any selection logic can replace the header border with a
                // transparent brush.
                autoColorBorderBrush = HeaderContent.BorderBrush;
            }
            standardPaletteBorder = this.GetTemplateChild("StandardPaletteBorder") as System.Windows.Controls.Border;
            recentCustomColorsBorder = this.GetTemplateChild("RecentCustomColorsPaletteBorder") as System.Windows.Controls.Border;
            additionalContentBorder = this.GetTemplateChild("AdditionalContentBorder") as System.Windows.Controls.Border;

            BindThemePalette();
            BindMainPalette();
            BindStandardPalette();
            AddPendingCustomColor();
            BindCustomColorsPalette();
            BindPaletteViewEvents();
            BindHeader();

            SetAdditionalContentVisibility();
            SyncSelectionInPalettes();
            HandleAutomaticColorButtonSelection();
        }

        /// <summary>
        /// A null ThemePaletteItemsSource leaves any ItemsSource already set by the template
        /// untouched.
        /// </summary>
        private void BindThemePalette()
        {
            ThemePalette.PaletteColumnsCount = ThemePaletteColumnsCount;
            ThemePalette.PaletteOrientation = ThemePaletteOrientation;
            if (ThemePaletteItemsSource != null)
            {
                ThemePalette.ItemsSource = ThemePaletteItemsSource;
            }

            // Selects SelectedColor in this palette only if its source is a list of Color; sources
            // of other item types are left for SyncSelectionInPalettes.
            SelectPaletteItemFromSelectedColor(ThemePalette);
        }

        /// <summary>
        /// When hidden, the main palette gets neither its source nor a selection here;
        /// OnMainPaletteItemsSourcePropertyChanged still forwards later source changes.
        /// </summary>
        private void BindMainPalette()
        {
            if (MainPaletteVisibility == Visibility.Visible)
            {
                MainPalette.Visibility = Visibility.Visible;
                if (MainPaletteItemsSource != null)
                {
                    MainPalette.ItemsSource = MainPaletteItemsSource;
                }

                SelectPaletteItemFromSelectedColor(MainPalette);
            }
            else
            {
                MainPalette.Visibility = Visibility.Collapsed;
            }

            // Store the headerContent old setting so that we can change it back
            if (HeaderContent != null)
            {
                headerBorderBrush = HeaderContent.BorderBrush;
            }
        }

        /// <summary>
        /// Mirrors BindMainPalette but also toggles StandardPaletteBorder.
        /// </summary>
        private void BindStandardPalette()
        {
            if (StandardPaletteVisibility == Visibility.Visible)
            {
                StandardPalette.Visibility = Visibility.Visible;
                standardPaletteBorder.Visibility = Visibility.Visible;

                if (StandardPaletteItemsSource != null)
                {
                    StandardPalette.ItemsSource = StandardPaletteItemsSource;
                }

                SelectPaletteItemFromSelectedColor(StandardPalette);
            }
            else
            {
                StandardPalette.Visibility = Visibility.Collapsed;
                standardPaletteBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses IList&lt;Color&gt;.Contains, so it works only for Color sources. For example, with
        /// black in a theme list of Color and SelectedColor black, the theme palette selects black,
        /// although the later header check clears it again while AutomaticColor is also black.
        /// </summary>
        private void SelectPaletteItemFromSelectedColor(MSColorPalette paletteView)
        {
            IList<Color> itemsSource = paletteView.ItemsSource as IList<Color>;

            if (itemsSource != null)
            {
                if (itemsSource.Contains(SelectedColor))
                {
                    paletteView.SelectedItem = SelectedColor;
                }
            }
        }

        /// <summary>
        /// With no external source, each call creates a new empty collection, so recent colors held
        /// by an earlier template are not carried over when the template is applied again.
        /// </summary>
        private void BindCustomColorsPalette()
        {
            if (RecentCustomColorsPalette == null)
            {
                return;
            }

            RecentCustomColorsPalette.ItemsSource = RecentCustomColorsItemsSource != null ? RecentCustomColorsItemsSource : new ObservableCollection<Color>();

            if (pendingRecentCustomColors == null)
            {
                return;
            }

            foreach (Color color in pendingRecentCustomColors)
            {
                // A queued color is added only when no palette lists it as an item and none holds
                // it by extracted color. AddNewCustomColor still skips duplicates, the automatic
                // color and the color matching nullColorString.
                MSColorPalette currentPalette = GetFirstPaletteContainingBusinessObject(color);
                if (currentPalette == null && this.FindPaletteContainingColor(color) == null)
                {
                    this.AddNewCustomColor(color);
                }

                // When a queued color is already an item of the recent row and that row has
                // nothing selected, the row selects the current SelectedColor.
                if (currentPalette != null && currentPalette.SelectedItem == null && currentPalette == this.RecentCustomColorsPalette)
                {
                    currentPalette.SelectedItem = SelectedColor;
                }
            }

            // If the recent custom colors palette is not empty, make it visible
            IList source = RecentCustomColorsPalette.ItemsSource as IList;
            // Reveals the row only when there is something in it; ShowRecentCustomColors also
            // requires the active flag.
            if ((source != null ? source.Count : 0) > 0)
            {
                this.ShowRecentCustomColors();
            }
        }

        /// <summary>
        /// Uses both properties, while the change callback looks only at the property that changed.
        /// </summary>
        private void SetAdditionalContentVisibility()
        {
            bool hasAdditionalContent = AdditionalContent != null || AdditionalContentTemplate != null;
            additionalContentBorder.Visibility = hasAdditionalContent ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Subscribed in BindXamlElements, so the handler is attached to each header button
        /// instance the template produces.
        /// </summary>
        private void BindPaletteViewEvents()
        {
            if (HeaderContent != null)
            {
                HeaderContent.Click += new RoutedEventHandler(HeaderContentClick);
            }
        }

        /// <summary>
        /// Puts back the header brush, then applies AutomaticColor. Setting SelectedColor runs
        /// OnSelectedColorChanged, which highlights the header and clears the palettes, so the
        /// command runs only when the color actually changes. Selections are cleared in every
        /// palette, since null excludes none, and NoColorButtonClicked is raised with null
        /// arguments even when the color was unchanged.
        /// </summary>
        private void HeaderContentClick(object sender, RoutedEventArgs e)
        {
            // Restore the header's old settings.
            HeaderContent.BorderBrush = headerBorderBrush;
            if (SelectedColor != AutomaticColor)
            {
                SelectedColor = AutomaticColor;
                this.ExecuteCommand();
            }

            this.ClearSelectionFromOtherPalettes(null);
            if (NoColorButtonClicked != null)
            {
                NoColorButtonClicked(this, null);
            }
        }

        private void SyncSelectedItemOnSourceCollectionChanged()
        {
            // After any source swap, a stored item that no palette source still holds is set to
            // null; an item still present is kept. Clearing it runs OnSelectedItemChanged, which
            // for null only raises SelectedItemChanged.
            if (SelectedItem != null)
            {
                if (PaletteContainsObjectInSource(ThemePalette, SelectedItem) ||
                    PaletteContainsObjectInSource(MainPalette, SelectedItem) ||
                    PaletteContainsObjectInSource(StandardPalette, SelectedItem) ||
                    PaletteContainsObjectInSource(RecentCustomColorsPalette, SelectedItem))
                {
                }
                else
                {
                    SelectedItem = null;
                }
            }
        }

        // businessItem is colorPalette.Items[i] member of the items source
        // so it can be a color or a ColorItem with a color inside
        private Color? FindColorInBusinessItem(object businessItem)
        {
            if (businessItem.GetType() == typeof(System.Windows.Media.Color))
            {
                return (Color)businessItem;
            }
            else
            {
                PropertyInfo[] props = businessItem.GetType().GetProperties();
                if (props.Length != 0)
                {
                    PropertyInfo propInfo = props.Where(x => x.Name == ColorPropertyPath).FirstOrDefault();

                    if (propInfo != default(PropertyInfo))
                    {
                        return (Color)propInfo.GetValue(businessItem, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For example, with AutomaticColor and SelectedColor both black, the header gets its
        /// stored brush and every palette is deselected; any other color gives the header a
        /// transparent border.
        /// </summary>
        private void HandleAutomaticColorButtonSelection()
        {
            if (HeaderContent == null)
            {
                return;
            }

            // Calling ClearSelectionFromOtherPalettes here requires the three main palettes to
            // exist; the HeaderContent check above only guards the header itself.
            if (AutomaticColor == SelectedColor)
            {
                HeaderContent.BorderBrush = autoColorBorderBrush;
                this.ClearSelectionFromOtherPalettes(null);
            }
            else
            {
                HeaderContent.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
        }

        private void SyncSelectionInPalettes()
        {
            // Matches SelectedItem against each palette's Items, in the order theme, main,
            // standard, recent. The first palette holding it shows the highlight and all others
            // are cleared; if none holds it, nothing changes.
            MSColorPalette colorPaletteView = this.GetFirstPaletteContainingBusinessObject(SelectedItem);
            if (colorPaletteView != null)
            {
                colorPaletteView.SelectedItem = SelectedItem;
                this.ClearSelectionFromOtherPalettes(colorPaletteView);
            }
        }

        /// <summary>
        /// A trace for business objects: choosing an item whose color property is teal sets
        /// SelectedColor to teal. OnSelectedColorChanged then leaves SelectedItem alone, because
        /// AreBusinessObjectsUsed is true and the item's color matches, and SyncSelectionInPalettes
        /// highlights the item's palette.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, EventArgs.Empty);
            }

            if (SelectedItem != null)
            {
                Color? colorSelected = FindColorInBusinessItem(SelectedItem);
                // The guard skips the assignment when the colors are equal, which also stops the
                // two change callbacks from calling each other again.
                if (colorSelected.HasValue && colorSelected.Value != SelectedColor)
                {
                    SelectedColor = colorSelected.Value;
                }

                this.SyncSelectionInPalettes();
            }
        }

        /// <summary>
        /// Checks generated item collections rather than extracted colors, so it finds a palette
        /// only for the exact item object or an equal one. When two palettes hold the same item,
        /// the theme palette takes priority.
        /// </summary>
        private MSColorPalette GetFirstPaletteContainingBusinessObject(object businessItem)
        {
            if ((ThemePalette != null) && ThemePalette.Items.Contains(businessItem))
            {
                return ThemePalette;
            }
            else if ((MainPalette != null) && MainPalette.Items.Contains(businessItem))
            {
                return MainPalette;
            }
            else if ((StandardPalette != null) && StandardPalette.Items.Contains(businessItem))
            {
                return StandardPalette;
            }
            else if ((RecentCustomColorsPalette != null) && RecentCustomColorsPalette.Items.Contains(businessItem))
            {
                return RecentCustomColorsPalette;
            }

            return null;
        }

        /// <summary>
        /// Unlike the lookup above, this compares extracted colors, so a Color and a business
        /// object carrying the same color count as a match.
        /// </summary>
        private MSColorPalette FindPaletteContainingColor(Color color)
        {
            if (PaletteContainsColorInSource(ThemePalette, color))
            {
                return ThemePalette;
            }
            else if (PaletteContainsColorInSource(MainPalette, color))
            {
                return MainPalette;
            }
            else if (PaletteContainsColorInSource(StandardPalette, color))
            {
                return StandardPalette;
            }
            else if (PaletteContainsColorInSource(RecentCustomColorsPalette, color))
            {
                return RecentCustomColorsPalette;
            }

            return null;
        }

        /// <summary>
        /// Any source entry without a readable color is skipped and does not stop the search.
        /// </summary>
        private bool PaletteContainsColorInSource(MSColorPalette palette, Color color)
        {
            if (palette != null && palette.ItemsSource != null)
            {
                foreach (var item in palette.ItemsSource)
                {
                    Color? itemSourceColor = FindColorInBusinessItem(item);

                    if (itemSourceColor.HasValue && itemSourceColor.Value == color)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Passing null clears all four palettes; passing a palette clears every palette except
        /// that one. The standard, main and theme palettes are used without null checks, so this
        /// must only run after the template is bound.
        /// </summary>
        private void ClearSelectionFromOtherPalettes(MSColorPalette currentPalette)
        {
            if (currentPalette != StandardPalette)
            {
                StandardPalette.SelectedItem = null;
            }

            if (currentPalette != MainPalette)
            {
                MainPalette.SelectedItem = null;
            }

            if (currentPalette != ThemePalette)
            {
                ThemePalette.SelectedItem = null;
            }

            if (RecentCustomColorsPalette != null)
            {
                if (currentPalette != RecentCustomColorsPalette)
                {
                    RecentCustomColorsPalette.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Adds only to the control's own recent list. The new color goes to the front; when the
        /// count then equals the row's columns plus one it drops the last entry. For example, with
        /// 10 columns and 10 entries, inserting gives 11, so index 10 is removed and 10 remain.
        /// </summary>
        private void AddNewCustomColor(Color color)
        {
            if ((this.RecentCustomColorsPalette == null) || (this.RecentCustomColorsItemsSource != null))
            {
                return;
            }

            IList source = RecentCustomColorsPalette.ItemsSource as IList;

            if (source != null && !source.Contains(color) && AutomaticColor != color && color.ToString() != nullColorString)
            {
                source.Insert(0, color);

                int customColorIndex = RecentCustomColorsPalette.PaletteColumnsCount + 1;
                if (source.Count == customColorIndex)
                {
                    source.RemoveAt(customColorIndex - 1);
                }

                this.ShowRecentCustomColors();

                // The added color is selected only when it is the current color; colors replayed
                // from the queue may differ from it.
                if (this.SelectedColor == color)
                {
                    RecentCustomColorsPalette.SelectedItem = color;
                }
            }
        }

        /// <summary>
        /// Collapses both parts only when both exist, so that the row and its border always change
        /// visibility together.
        /// </summary>
        private void HideRecentCustomColors()
        {
            // If the recently used colors palette is hidden as requested, hide the text too.
            if (this.recentCustomColorsBorder != null && RecentCustomColorsPalette != null)
            {
                this.recentCustomColorsBorder.Visibility = Visibility.Collapsed;
                RecentCustomColorsPalette.Visibility = Visibility.Collapsed;
            }
        }

        private void AddPendingCustomColor()
        {
            // Queues the current color for the recent row. Does nothing while
            // pendingRecentCustomColors is null, that is, while the recent row is inactive.
            if (pendingRecentCustomColors != null && !pendingRecentCustomColors.Contains(SelectedColor))
            {
                pendingRecentCustomColors.Add(SelectedColor);
            }
        }

        /// <summary>
        /// The event's original source is the clicked MSColorPaletteItem, and its
        /// ColorPaletteControl is the palette that owns it. The other palettes are cleared first,
        /// so only that palette keeps its highlight. SelectedItem is copied from the palette's
        /// selection and flows on into SelectedColor. Clicking an already selected item changes no
        /// property, but the command and ItemClicked still run.
        /// </summary>
        private void OnSelectionWithClick(object sender, RoutedEventArgs e)
        {
            MSColorPalette paletteView = (e.OriginalSource as MSColorPaletteItem).ColorPaletteControl;
            this.ClearSelectionFromOtherPalettes(paletteView);

            if (paletteView != null)
            {
                if (paletteView.SelectedItem != null)
                {
                    SelectedItem = paletteView.SelectedItem;
                }
            }

            if (HeaderContent != null)
            {
                // A palette item was chosen, so the header loses its selected look without waiting
                // for the SelectedColor callback.
                HeaderContent.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }

            // Runs the command only after the selection and SelectedColor have been updated, so a
            // command reading them sees the new values.
            this.ExecuteCommand();
            this.OnItemClicked();
        }
        #endregion Private Methods
    }
}
