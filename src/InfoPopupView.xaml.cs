/*
 * Backs a popup that shows an image and a text through two dependency properties and places itself
 * beside its target with a custom placement callback. The side is chosen from a FlowDirection
 * value looked up as a resource each time placement is computed, so it follows whatever resource
 * is in scope at that moment.
 */
namespace QuareFen.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public partial class InfoPopupView
    {
        public static readonly DependencyProperty InfoImageProperty = DependencyProperty.Register("InfoImage", typeof(ImageSource), typeof(InfoPopupView));
        public static readonly DependencyProperty PopupTextProperty = DependencyProperty.Register("PopupText", typeof(string), typeof(InfoPopupView));

        public InfoPopupView()
        {
            this.InitializeComponent();
            // Set after InitializeComponent so that every placement request goes through
            // OnCustomPopupPlacement.
            this.CustomPopupPlacementCallback = this.OnCustomPopupPlacement;
        }

        public ImageSource InfoImage
        {
            get
            {
                return (ImageSource)this.GetValue(InfoImageProperty);
            }

            set
            {
                this.SetValue(InfoImageProperty, value);
            }
        }

        public string PopupText
        {
            get
            {
                return (string)this.GetValue(PopupTextProperty);
            }

            set
            {
                this.SetValue(PopupTextProperty, value);
            }
        }

        /// <summary>
        /// Returns a single placement, so there is no fallback position. Only a resource that is
        /// exactly FlowDirection.RightToLeft picks the first branch; a value of any other type
        /// falls through to left-to-right. Example with a 100x20 target and a 200x60 popup:
        /// left-to-right gives (100, -20), which starts at the target's right edge and centres the
        /// popup vertically; right-to-left gives (-300, -20).
        /// </summary>
        private CustomPopupPlacement[] OnCustomPopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            var flowDirection = this.FindResource("FlowDirection");

            if (flowDirection is FlowDirection && (FlowDirection)flowDirection == FlowDirection.RightToLeft)
            {
                return new[]
                           {
                               new CustomPopupPlacement
                                   {
                                       Point = new Point(-(targetSize.Width + popupSize.Width), (targetSize.Height - popupSize.Height) / 2)
                                   }
                           };
            }

            return new[]
                       {
                           new CustomPopupPlacement
                               {
                                   Point = new Point(targetSize.Width, (targetSize.Height - popupSize.Height) / 2)
                               }
                       };
        }
    }
}
