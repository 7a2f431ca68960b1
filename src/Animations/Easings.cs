using System.Windows.Media.Animation;

namespace QuareFen.Wpf.Controls.Animations
{
    public static class Easings
    {
        /// <summary>
        /// An ease-out curve: fast at first, settling gently at the end.
        /// </summary>
        public static readonly IEasingFunction SlideUp1 = CreateSlideUp1();

        private static IEasingFunction CreateSlideUp1()
        {
            var easing = new CubicEase { EasingMode = EasingMode.EaseOut };
            easing.Freeze();
            return easing;
        }
    }
}
