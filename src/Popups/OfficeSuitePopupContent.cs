namespace QuareFen.Wpf.Controls.Popups
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The content of a popup, with the corner radius and shadow depth its template draws.
    /// </summary>
    public class OfficeSuitePopupContent : ContentControl
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(OfficeSuitePopupContent), new FrameworkPropertyMetadata(new CornerRadius(), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Room kept for the shadow; CalloutPopup adds it to the size along the arrow's axis.
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register("ShadowDepth", typeof(double), typeof(OfficeSuitePopupContent), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double ShadowDepth
        {
            get => (double)GetValue(ShadowDepthProperty);
            set => SetValue(ShadowDepthProperty, value);
        }
    }
}
