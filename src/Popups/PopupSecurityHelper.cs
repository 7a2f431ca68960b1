namespace OfficeSuite.Framework.Wpf
{
    using System.Windows;
    using System.Windows.Media;

    public static class PopupSecurityHelper
    {
        /// <summary>
        /// The transform from the visual's device-independent units to device pixels of its
        /// presentation source; identity when it has none.
        /// </summary>
        public static Matrix GetTransformToDevice(Visual visual)
        {
            return PresentationSource.FromVisual(visual)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
        }
    }
}
