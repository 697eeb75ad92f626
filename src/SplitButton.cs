using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace IXSALIA
{
    /// <summary>
    /// A button that opens its ContextMenu when clicked. MenuItems written directly inside it go
    /// into that menu.
    /// </summary>
    [ContentProperty("Items")]
    public class SplitButton : Button
    {
        public SplitButton()
        {
            // The label of a button that sets no Content (the monitor's size menu).
            this.Content = "▾";
        }

        public ItemCollection Items
        {
            get
            {
                if (this.ContextMenu == null)
                {
                    this.ContextMenu = new ContextMenu();
                }
                return this.ContextMenu.Items;
            }
        }

        protected override void OnClick()
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.Placement = PlacementMode.Bottom;
                this.ContextMenu.IsOpen = true;
            }
            base.OnClick();
        }
    }
}

namespace IXSALIA.device
{
    public class SplitButton : IXSALIA.SplitButton
    {
    }
}
