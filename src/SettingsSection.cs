using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Markup;


namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// Control whose XAML child elements go into the Content list, because of
    /// ContentProperty("Content"). On template application that list is pushed into ItemsSource, so
    /// a template can show the children through ItemsSource.
    /// </summary>
    [ContentProperty("Content")]
    public class SettingsSection : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SettingsSection), new PropertyMetadata());

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SettingsSection), new PropertyMetadata(null));

        /// <summary>
        /// Backing list for Content, created on first read of the property.
        /// </summary>
        private IList content;

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Get-only and created lazily: the XAML loader reads the list and adds children to it
        /// rather than assigning a new one, and DesignerSerializationVisibility.Content serializes
        /// its items.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Bindable(true)]
        public IList Content
        {
            get
            {
                if (content == null)
                {
                    content = new List<Object>();
                }
                return content;
            }
        }
        #endregion

        /// <summary>
        /// Copies the field, not the property: if Content was never read, the field is still null
        /// and ItemsSource becomes null. Any earlier local ItemsSource value is replaced here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.ItemsSource = content;
        }
    }
}
