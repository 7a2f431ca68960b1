/*
 * Extends the Fluent ribbon split button with extra styling properties and captures two template
 * parts so that a custom automation peer can expose them. The static constructor registers the
 * properties and points default style lookup at this type. OnApplyTemplate fills ButtonPart and
 * DropDownButtonBorder, which stay null until a template is applied and are read by the peer
 * created in OnCreateAutomationPeer.
 */
namespace QuareFen.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    using Fluent;

    using SplitButton = Fluent.SplitButton;

    public class MSSplitButton : SplitButton
    {
        public static readonly DependencyProperty DropDownWidthProperty;

        public static readonly DependencyProperty ButtonPartCornerRadiusProperty;

        public static readonly DependencyProperty TrianglePartTemplateProperty;

        public static readonly DependencyProperty TrianglePartCornerRadiusProperty;

        public static readonly DependencyProperty TriangleHiddenInsteadOfCollapseProperty;

        /// <summary>
        /// Registration happens here, before any instance exists. Each property uses plain
        /// PropertyMetadata, so changing one causes no measure or arrange invalidation by itself.
        /// </summary>
        static MSSplitButton()
        {
            // Defaults to NaN, the value WPF uses for an unset width. The value is only stored
            // here and takes effect through a template that binds it.
            DropDownWidthProperty = DependencyProperty.Register(
                "DropDownWidth",
                typeof(double),
                typeof(MSSplitButton),
                new PropertyMetadata(double.NaN));

            ButtonPartCornerRadiusProperty = DependencyProperty.Register(
                "ButtonPartCornerRadius",
                typeof(CornerRadius),
                typeof(MSSplitButton),
                new PropertyMetadata(new CornerRadius(0)));

            TrianglePartTemplateProperty = DependencyProperty.Register(
                "TrianglePartTemplate",
                typeof(DataTemplate),
                typeof(MSSplitButton),
                new PropertyMetadata(null));

            TrianglePartCornerRadiusProperty = DependencyProperty.Register(
                "TrianglePartCornerRadius",
                typeof(CornerRadius),
                typeof(MSSplitButton),
                new PropertyMetadata(new CornerRadius(0)));

            TriangleHiddenInsteadOfCollapseProperty = DependencyProperty.Register(
                nameof(TriangleHiddenInsteadOfCollapse),
                typeof(bool),
                typeof(MSSplitButton),
                new PropertyMetadata(false));

            // Makes WPF resolve the default style by the MSSplitButton type instead of the Fluent
            // SplitButton type, so the template comes from a style keyed on this type.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MSSplitButton),
                new FrameworkPropertyMetadata(typeof(MSSplitButton)));

            FocusVisualStyleProperty.OverrideMetadata(
                typeof(MSSplitButton),
                new FrameworkPropertyMetadata());
        }

        public MSSplitButton()
        {
            // Instances start excluded from the quick access toolbar, and this can still be
            // changed per instance after construction.
            CanAddToQuickAccessToolBar = false;
        }

        public CornerRadius ButtonPartCornerRadius
        {
            get => (CornerRadius)GetValue(ButtonPartCornerRadiusProperty);

            set => SetValue(ButtonPartCornerRadiusProperty, value);
        }

        public CornerRadius TrianglePartCornerRadius
        {
            get => (CornerRadius)GetValue(TrianglePartCornerRadiusProperty);

            set => SetValue(TrianglePartCornerRadiusProperty, value);
        }

        /// <summary>
        ///     Width of dropdown.
        /// </summary>
        public double DropDownWidth
        {
            get => (double)GetValue(DropDownWidthProperty);
            set => SetValue(DropDownWidthProperty, value);
        }

        public bool TriangleHiddenInsteadOfCollapse
        {
            get => (bool)GetValue(TriangleHiddenInsteadOfCollapseProperty);
            set => SetValue(TriangleHiddenInsteadOfCollapseProperty, value);
        }

        public DataTemplate TrianglePartTemplate
        {
            get => (DataTemplate)GetValue(TrianglePartTemplateProperty);
            set => SetValue(TrianglePartTemplateProperty, value);
        }

        /// <summary>
        /// Null until OnApplyTemplate runs. It is also null when the template has no PART_Button or
        /// when that part is not a Fluent ToggleButton.
        /// </summary>
        internal Fluent.ToggleButton ButtonPart { get; private set; }

        internal Border DropDownButtonBorder { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as casts turn a missing or differently typed part into null instead of throwing
            // an exception, and the automation peer checks for that null.
            ButtonPart = GetTemplateChild("PART_Button") as Fluent.ToggleButton;
            DropDownButtonBorder = GetTemplateChild("PART_ButtonBorder") as Border;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSSplitButtonAutomationPeer(this);
        }
    }
}
