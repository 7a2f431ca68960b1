/*
 * Declares a Control that holds a label and a checked flag as dependency properties, which a
 * template or a binding can use. It has no logic of its own, and the CLR properties only wrap
 * GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls
{
    public class CheckSetting : Control
    {
        /// <summary>
        /// Text starts as an empty string rather than null, so a template bound to it shows nothing
        /// until a value is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
         DependencyProperty.Register("Text", typeof(string), typeof(CheckSetting),
         new PropertyMetadata(string.Empty));
        /// <summary>
        /// IsChecked binds two-way by default, so a binding on it writes changes back to its source
        /// without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
         DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckSetting),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #region Properties

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        
        #endregion
    }
}
