using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace QuareFen.Wpf.Controls.ColorPicker
{
    /// <summary>
    /// AutomationPeer info for the MSColorPaletteItem
    /// </summary>
    public class MSColorPaletteItemAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider
    {
        #region properties

        public bool IsSelected
        {
            get
            {
                return PaletteItemOwner.IsSelected;
            }
        }

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                return ProviderFromPeer(UIElementAutomationPeer.CreatePeerForElement(ParentPalette));
            }
        }

        #region private properties

        /// <summary>
        /// Null when the peer is built without a palette. GetItem then returns null and Select does
        /// nothing.
        /// </summary>
        private MSColorPalette ParentPalette { get; set; }

        /// <summary>
        /// Throws rather than returning null, so a wrong owner type fails at once in IsSelected and
        /// the selection calls.
        /// </summary>
        private MSColorPaletteItem PaletteItemOwner
        {
            get
            {
                MSColorPaletteItem paletteItem = Owner as MSColorPaletteItem;
                if(paletteItem != null)
                    return paletteItem;

                throw new System.InvalidCastException("Owner must be of type MSColorPaletteItem");
            }
        }
        #endregion
        #endregion

        #region ctors

        /// <summary>
        /// Initializes a new instance of the MSColorPaletteItemAutomationPeer.
        /// </summary>
        /// <param name="owner">The owner of the given AutomationPeer.</param>
        /// <param name="parentPalette">The MSColorPalette which contains this item.</param>
        public MSColorPaletteItemAutomationPeer(MSColorPaletteItem owner, MSColorPalette parentPalette)
            : base(owner)
        {
            ParentPalette = parentPalette;
        }

        #endregion

        public object GetItem()
        {
            if (ParentPalette == null)
                return null;

            // Maps the container back to its data item, which the palette peer compares with
            // SelectedItem.
            return ParentPalette.ItemContainerGenerator.ItemFromContainer(Owner as MSColorPaletteItem);
        }

        #region ISelectedItemProvider implementation

        /// <summary>
        /// Adds the palette item to the container's selection set.
        /// </summary>
        public void AddToSelection()
        {
            // A disabled swatch throws ElementNotEnabledException before any state changes, as UI
            // Automation clients expect.
            EnsureEnabled();
            if (Owner != null)
            {
                // Changes only the item's own IsSelected flag; unlike Select, it does not write
                // the palette's SelectedItem.
                PaletteItemOwner.IsSelected = true;
            }
        }

        /// <summary>
        /// Removes the palette item from the container's selection set.
        /// </summary>
        public void RemoveFromSelection()
        {
            EnsureEnabled();
            if (Owner != null)
            {
                PaletteItemOwner.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears the selection in the container and then selects the single palette item.
        /// </summary>
        public void Select()
        {
            EnsureEnabled();
            if (ParentPalette != null)
            {
                // Setting the palette's SelectedItem to this color replaces any earlier selection
                // in one step.
                PaletteItemOwner.ColorPaletteControl.SelectedItem = PaletteItemOwner.Color;
            }
        }
        #endregion

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Exposes ISelectionItemProvider so clients can select this swatch directly.
            if (patternInterface == PatternInterface.SelectionItem)
                return this;

            return base.GetPattern(patternInterface);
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
            return "MSColorPaletteItem";
        }

        protected override string GetHelpTextCore()
        {
            return "MSColorPaletteItem";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        private void EnsureEnabled()
        {
            // IsEnabled on the peer reflects the owning element's enabled state.
            if (!this.IsEnabled()) //check whether this item is enabled on the AP interface.
                throw new ElementNotEnabledException();
        }
    }
}
