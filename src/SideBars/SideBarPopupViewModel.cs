/*
 * Bindable holder for one Text string, which is set through the constructor and raises change
 * notification through Prism's BindableBase.
 */
using Prism.Mvvm;

namespace QuareFen.Wpf.Controls.SideBars
{
    public class SideBarPopupViewModel : BindableBase
    {
        private string text;

        public SideBarPopupViewModel(string text)
        {
            this.Text = text;
        }

        public string Text
        {
            get => this.text;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref this.text, value);
        }
    }
}
