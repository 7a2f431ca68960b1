using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.ColorPicker
{
    /// <summary>
    /// Automation peer for class <see cref="MSColorPalettes"/>
    /// </summary>
    public class MSColorPalettesAutomationPeer : FrameworkElementAutomationPeer
    {        
        /// <summary>
        /// Initializes a new instance of the <see cref="MSColorPalettesAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner of this <see cref="MSColorPalettesAutomationPeer"/> automation peer.</param>
        public MSColorPalettesAutomationPeer(MSColorPalettes owner)
            : base(owner) { }

        protected override string GetNameCore()
        {
            // A null name from the base becomes an empty string, so automation clients never
            // receive null.
            return base.GetNameCore() ?? string.Empty;
        }

        protected override string GetClassNameCore()
        {
            // The class name and help text are fixed strings, identical for every instance.
            return "MSColorPalettes";
        }

        protected override string GetHelpTextCore()
        {
            return "MSColorPalettes";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as Custom; this peer adds no pattern, so it offers no selection of its own.
            return AutomationControlType.Custom;
        }
    }
}
