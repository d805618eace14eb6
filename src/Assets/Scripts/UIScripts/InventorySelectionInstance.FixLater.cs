/*
 * After delay seconds, disables and re-enables ItemImage, sending it through its enable handling
 * again.
 */
using Rebar.Util;

public partial class InventorySelectionInstance
{
    void FixLater(float delay)
    {
        this.Invoke(() => {
            ItemImage.enabled = false;
            ItemImage.enabled = true;
        }, delay);
    }
}
