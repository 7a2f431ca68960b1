namespace QuareFen.Wpf.Controls.Ribbon
{
    using System.Collections.Generic;
    using System.Windows.Automation.Peers;
    using Fluent.Automation.Peers;
    using QuareFen.Wpf.Controls.Ribbon;

    /// <summary>
    /// Automation peer for the ribbon tab control that also exposes the MinimizeButton.
    /// </summary>
    public class MSRibbonTabControlAutomationPeer : RibbonTabControlAutomationPeer
    {
        public MSRibbonTabControlAutomationPeer(MSRibbonTabControl owner)
            : base(owner)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The base call may return null, so an empty list stands in for it and the button peer
            // can still be added.
            List<AutomationPeer> peers = base.GetChildrenCore() ?? new List<AutomationPeer>();
            MSRibbonTabControl tabControl = this.Owner as MSRibbonTabControl;
            if (tabControl.MinimizeButton != null)
            {
                // The button's peer is added after every tab peer, so it always comes last among
                // the children.
                AutomationPeer minimizeButton = UIElementAutomationPeer.CreatePeerForElement(tabControl.MinimizeButton);
                peers.Add(minimizeButton);
            }

            return peers;
        }
    }
}
