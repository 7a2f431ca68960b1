/*
 * Reports the split button's two template parts to UI Automation as separate children, with the
 * button part first and the drop-down border second. Any part that is null is skipped, so the list
 * is empty before a template is applied.
 */
namespace QuareFen.Wpf.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Fluent.Automation.Peers;

    internal class MSSplitButtonAutomationPeer : RibbonSplitButtonAutomationPeer
    {
        public MSSplitButtonAutomationPeer(MSSplitButton owner)
            : base(owner)
        {
            SplitButtonOwner = owner;
        }

        private MSSplitButton SplitButtonOwner { get; }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var children = new List<AutomationPeer>();

            if (SplitButtonOwner.ButtonPart != null)
            {
                var peer = CreatePeerForElement(SplitButtonOwner.ButtonPart);
                children.Add(peer);
            }

            if (SplitButtonOwner.DropDownButtonBorder != null)
            {
                // A new peer is built for the border on each call, while the button part goes
                // through CreatePeerForElement.
                var peer = new FrameworkElementAutomationPeer(SplitButtonOwner.DropDownButtonBorder);
                children.Add(peer);
            }

            return children;
        }
    }
}
