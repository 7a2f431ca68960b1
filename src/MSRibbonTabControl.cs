/*
 * Subclasses the Fluent ribbon tab control to store its "MinimizeButton" template part and to
 * supply an MSRibbonTabControlAutomationPeer as its automation peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Fluent;
using QuareFen.Wpf.Controls.Ribbon;

namespace QuareFen.Wpf.Controls
{
    public class MSRibbonTabControl : RibbonTabControl
    {
        /// <summary>
        /// Null until a template has been applied, or when the template has no ToggleButton of that
        /// name.
        /// </summary>
        internal ToggleButton MinimizeButton { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.MinimizeButton = this.GetTemplateChild("MinimizeButton") as ToggleButton;
        }


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSRibbonTabControlAutomationPeer(this);
        }
    }
}
