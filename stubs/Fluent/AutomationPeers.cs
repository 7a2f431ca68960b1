// Stand-in for Fluent.Ribbon's RibbonTabControlAutomationPeer, RibbonSplitButtonAutomationPeer and
// RibbonInRibbonGalleryAutomationPeer, written from what QuareFen.Wpf.Controls calls: their constructors and an
// overridable GetChildrenCore.
using System.Windows.Automation.Peers;

namespace Fluent.Automation.Peers
{
    public class RibbonTabControlAutomationPeer : TabControlAutomationPeer
    {
        public RibbonTabControlAutomationPeer(RibbonTabControl owner)
            : base(owner)
        {
        }
    }

    public class RibbonSplitButtonAutomationPeer : FrameworkElementAutomationPeer
    {
        public RibbonSplitButtonAutomationPeer(SplitButton owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.SplitButton;
    }

    public class RibbonInRibbonGalleryAutomationPeer : ListBoxAutomationPeer
    {
        public RibbonInRibbonGalleryAutomationPeer(InRibbonGallery owner)
            : base(owner)
        {
        }
    }
}
