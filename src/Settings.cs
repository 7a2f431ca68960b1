using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace QuareFen.Wpf.Controls
{
    /// <summary>
    /// Settings control holding a category collection, the selected category and an item template,
    /// all as dependency properties with null defaults.
    /// </summary>
    public class Settings : Control
    {
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register(
            "Categories", typeof(ICollection), typeof(Settings), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register(
            "SelectedCategory", typeof(object), typeof(Settings), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(Settings), new PropertyMetadata(null));

        /// <summary>
        /// Filled from the template part "PART_CategorySelector" in OnApplyTemplate.
        /// </summary>
        private Selector categoriesSelector;

        private ContentControl contentControl;

        #region Properties

        public ICollection Categories
        {
            get { return (ICollection)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        public object SelectedCategory
        {
            get { return GetValue(SelectedCategoryProperty); }
            set { SetValue(SelectedCategoryProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Fetches the two template parts after the base template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These are direct casts: a missing part gives null, but a part of the wrong type
            // throws InvalidCastException.
            this.categoriesSelector = (Selector)this.GetTemplateChild("PART_CategorySelector");
            this.contentControl = (ContentControl)this.GetTemplateChild("PART_SettingsView");
        }
    }
}
