/*
 * A simpler slot for ItemUI drops. An empty slot takes the dragged data and destroys the dragged
 * object. A filled slot whose item has the same type and level raises that level by one and
 * destroys the dragged object. Any other drop changes nothing. Icon and levelText must be
 * assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventorySlot : MonoBehaviour, IDropHandler
{
    public ItemData item;
    public Image icon;
    public Text levelText;

    public void OnDrop(PointerEventData eventData)
    {
        ItemUI draggedItemUI = eventData.pointerDrag.GetComponent<ItemUI>();

        if (draggedItemUI == null) return;

        if (item == null)
        {
            PlaceItem(draggedItemUI.itemData);
            Destroy(draggedItemUI.gameObject);
        }
        else if (item.itemType == draggedItemUI.itemData.itemType && item.level == draggedItemUI.itemData.level)
        {
            CombineItems(draggedItemUI);
        }
    }

    private void PlaceItem(ItemData newItem)
    {
        item = newItem;
        icon.sprite = newItem.icon;
        icon.enabled = true;
        levelText.text = newItem.level.ToString();
    }

    private void CombineItems(ItemUI draggedItemUI)
    {
        // The level is raised on the ItemData object itself, so every holder of that instance sees
        // it.
        item.level += 1;
        levelText.text = item.level.ToString();
        Destroy(draggedItemUI.gameObject);
    }
}
