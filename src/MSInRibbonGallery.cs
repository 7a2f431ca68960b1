/*
 * Subclasses the Fluent in-ribbon gallery so that UI Automation sees only its expand button.
 * OnApplyTemplate stores the "PART_ExpandButton" template part, and the custom peer reads that
 * stored reference whenever automation asks for the gallery's children.
 */
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Fluent;
using System.Windows;
using System.Windows.Threading;

namespace QuareFen.Wpf.Controls
{
    public class MSInRibbonGallery : InRibbonGallery
    {
        /// <summary>
        /// Null until a template has been applied, or when the template has no ToggleButton named
        /// "PART_ExpandButton".
        /// </summary>
        internal ToggleButton ExpandButton { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ExpandButton = this.GetTemplateChild("PART_ExpandButton") as ToggleButton;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MSInRibbonGalleryAutomationPeer(this);
        }
    }

    /// <summary>
    /// Replaces the base peer's child list with one that holds at most the expand button's peer.
    /// </summary>
    public class MSInRibbonGalleryAutomationPeer : Fluent.Automation.Peers.RibbonInRibbonGalleryAutomationPeer
    {
        public MSInRibbonGalleryAutomationPeer(MSInRibbonGallery owner)
            : base(owner)
        { }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> childrenCore = new List<AutomationPeer>();
            // The constructor accepts only an MSInRibbonGallery, so this cast gives a non-null
            // element.
            MSInRibbonGallery element = this.Owner as MSInRibbonGallery;
            // With no expand button found in the template, the gallery reports no automation
            // children at all.
            if (element.ExpandButton != null)
            {
                AutomationPeer expandButtonPeer = UIElementAutomationPeer.CreatePeerForElement(element.ExpandButton);
                childrenCore.Add(expandButtonPeer);
            }
            return childrenCore;
        }
    }
}
