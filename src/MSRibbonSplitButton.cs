/*
 * Subclasses the Fluent split button so that UI Automation sees two children: the main toggle
 * button and the drop-down border. OnApplyTemplate stores both template parts, and the custom peer
 * builds its child list from those stored references on each request.
 */
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Fluent;
using System.Windows;
using System.Windows.Threading;

namespace QuareFen.Wpf.Controls
{
    public class MSRibbonSplitButton : SplitButton
    {
        internal ToggleButton ButtonPart { get; private set; }

        internal Border DropDownButtonBorder { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ButtonPart = this.GetTemplateChild("PART_Button") as ToggleButton;
            // Null when the template has no Border named "downBorder".
            this.DropDownButtonBorder = this.GetTemplateChild("downBorder") as Border;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSRibbonSplitButtonAutomationPeer(this);
        }
    }

    public class MSRibbonSplitButtonAutomationPeer : FrameworkElementAutomationPeer
    {
        public MSRibbonSplitButtonAutomationPeer(MSRibbonSplitButton owner)
            : base(owner)
        { }

        /// <summary>
        /// Builds the list in a fixed order: button first, then drop-down border. Each part is
        /// skipped when it is missing.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> childrenCore = new List<AutomationPeer>();
            // The constructor accepts only an MSRibbonSplitButton, so this cast gives a non-null
            // element.
            MSRibbonSplitButton element = this.Owner as MSRibbonSplitButton;
            if (element.ButtonPart != null)
            {
                AutomationPeer buttonPeer = UIElementAutomationPeer.CreatePeerForElement(element.ButtonPart);
                childrenCore.Add(buttonPeer);
            }
            if (element.DropDownButtonBorder != null)
            {
                // The border is wrapped in a new FrameworkElementAutomationPeer on each call,
                // rather than through CreatePeerForElement as the button is.
                AutomationPeer dropDownButtonBorderPeer = new FrameworkElementAutomationPeer(element.DropDownButtonBorder);
                childrenCore.Add(dropDownButtonBorderPeer);
            }
            return childrenCore;
        }
    }
}
