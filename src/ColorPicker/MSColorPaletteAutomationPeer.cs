using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.ColorPicker
{
    /// <summary>
    /// AutomationPeer associated with a MSColorPalette
    /// </summary>
    public class MSColorPaletteAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider
    {
        #region member variables

        /// <summary>
        /// Filled by GetChildrenCore. GetSelection only sees the swatch peers after the automation
        /// tree has asked for children.
        /// </summary>
        private List<AutomationPeer> paletteItemsPeers;
        #endregion

        #region ctors
        /// <summary>
        /// Initializes a new instance of the MSColorPaletteAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner of this automation peer.</param>
        public MSColorPaletteAutomationPeer(MSColorPalette owner)
            : base(owner)
        {
        }
        #endregion

        #region ISelectionProvider implementation
        /// <summary>
        /// Indicates wether multiple palette items can be selected at the same time.
        /// </summary>
        public bool CanSelectMultiple
        {
            // Only one swatch can be selected at a time; Select on an item replaces SelectedItem
            // rather than adding to it.
            get { return false; }
        }

        /// <summary>
        /// Indicates wether this control requires a selection at any given time.
        /// </summary>
        public bool IsSelectionRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Gets all the palette items that are currently selected.
        /// </summary>
        /// <returns>Returns an array of IRawElementProviderSimple.</returns>
        public IRawElementProviderSimple[] GetSelection()
        {
            var owner = Owner as MSColorPalette;
            // SelectedItem holds the data item (the color), not the container, so each swatch is
            // compared by its data item below.
            object selectedColor = owner.SelectedItem;

            if (selectedColor == null)
                return new IRawElementProviderSimple[0];

            // If children have not been queried yet, the result is empty even while a color is
            // selected.
            if(paletteItemsPeers == null || paletteItemsPeers.Count == 0)
                return new IRawElementProviderSimple[0];

            var providers = new List<IRawElementProviderSimple>();
            foreach(var peer in paletteItemsPeers)
            {
                var paletteItemPeer = peer as MSColorPaletteItemAutomationPeer;
                if (paletteItemPeer == null)
                    continue;

                // Compared by value, as a Color is boxed anew wherever it is set. GetItem returns
                // null for a peer without a parent palette, so such a peer never matches.
                if(selectedColor.Equals(paletteItemPeer.GetItem()))
                {
                    // Peers that yield no provider are left out, so the array never holds null
                    // entries.
                    var provider = ProviderFromPeer(paletteItemPeer);
                    if (provider != null)
                        providers.Add(provider);
                }
            }


            return providers.ToArray();
        }
        #endregion

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Exposes ISelectionProvider so accessibility clients can ask which swatch is
            // selected.
            if (patternInterface == PatternInterface.Selection)
                return this;

            return base.GetPattern(patternInterface);
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var children = new List<AutomationPeer>();
            // The base list is cached for GetSelection; callers get a separate copy, so changing
            // it leaves the cache intact.
            paletteItemsPeers = base.GetChildrenCore();
            if (paletteItemsPeers != null)
            {
                foreach (var child in paletteItemsPeers)
                {
                    children.Add(child);
                }
            }

            return children;
        }

        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            if (!string.IsNullOrEmpty(name))
                return name;

            return string.Empty;
        }

        protected override string GetClassNameCore()
        {
            return "MSColorPalette";
        }

        protected override string GetHelpTextCore()
        {
            return "MSColorPalette";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
    }
}
