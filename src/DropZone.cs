/*
 * A slot that accepts dropped DraggableItems. A drop first tries to merge with the slot's current
 * item: same type and level and not yet at max level raises the kept item's level by one and
 * destroys the dropped object. Otherwise an empty slot takes the item, hides its object and shows
 * its data in the slot's own icon and texts. Both paths register the ItemData in
 * InventoryManager's static main list, and displayedItemData is what the click popup and the
 * background colour logic read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropZone : MonoBehaviour, IDropHandler, IPointerClickHandler
{
    [Header("Popup Settings")]
    public bool showPopupOnClick = true;
    public Vector2 popupOffset = new Vector2(50f, 50f);

    [Header("Visual Components")]
    public Image slotBackground;
    public Image itemIcon;
    public Text itemNameText;
    public Text itemLevelText;
    public string emptySlotText = "Пусто";
    
    [Header("Empty Slot Settings")]
    public Sprite emptySlotSprite;
    
    [Header("Settings")]
    public bool allowItemCombining = true;
    public Color highlightColor = Color.yellow;
    public Color normalColor = Color.white;
    public Color maxLevelColor = Color.green;

    /// <summary>
    /// Captured in Start; HideItemUI and UnhighlightSlot write it back to the background.
    /// </summary>
    private Color originalColor;
    /// <summary>
    /// The hidden object occupying the slot; null means the slot is empty, and PlaceItemInSlot
    /// accepts nothing while it is set.
    /// </summary>
    private DraggableItem currentDraggableItem;
    private ItemData displayedItemData; // Доступные данные для всплывающего окна

    void Start()
    {
        if (slotBackground != null)
        {
            // Read before HideItemUI, which writes originalColor back onto the background.
            originalColor = slotBackground.color;
        }
        // Изначально скрываем UI если нет предмета
        HideItemUI();
    }
    
    /// <summary>
    /// Возвращает текущие данные предмета в слоте
    /// </summary>
    public ItemData GetCurrentItemData()
    {
        return displayedItemData;
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Drops carrying no object or an object without DraggableItem are ignored.
        if (eventData == null || eventData.pointerDrag == null) return;

        DraggableItem newDraggableItem = eventData.pointerDrag.GetComponent<DraggableItem>();
        if (newDraggableItem == null) return;

        // Пытаемся объединить с существующим предметом в слоте
        if (allowItemCombining && TryCombineWithExistingItem(newDraggableItem))
        {
            return;
        }

        // Обычное размещение в случае сбоя объединения или экземпляра пустого слота
        PlaceItemInSlot(newDraggableItem);
    }

    private bool TryCombineWithExistingItem(DraggableItem newItem)
    {
        // Comparing against newItem keeps an item from merging with itself when it is dropped back
        // on its own slot.
        if (currentDraggableItem != null && currentDraggableItem != newItem && 
            CanCombineItems(currentDraggableItem, newItem))
        {
            CombineItems(currentDraggableItem, newItem);
            return true;
        }
        return false;
    }

    private bool CanCombineItems(DraggableItem item1, DraggableItem item2)
    {
        if (item1 == null || item2 == null || item1.itemData == null || item2.itemData == null)
            return false;

        bool sameType = item1.itemData.itemType == item2.itemData.itemType;
        bool sameLevel = item1.itemData.level == item2.itemData.level;
        // The max level comes from the slot item's levelStats only; the dropped item is only
        // required to have the same type and level.
        bool notMaxLevel = !IsMaxLevel(item1.itemData);

        return sameType && sameLevel && notMaxLevel;
    }

    private bool IsMaxLevel(ItemData itemData)
    {
        // Without levelStats an item counts as maxed and never merges. Stats for levels 1, 2, 3
        // give maxLevel 3: level 2 can still merge, level 3 cannot. An empty list gives 0, so any
        // level of 0 or more counts as max.
        if (itemData == null || itemData.levelStats == null) return true;
        
        int maxLevel = 0;
        foreach (var stat in itemData.levelStats)
        {
            if (stat != null && stat.level > maxLevel)
                maxLevel = stat.level;
        }
        
        return itemData.level >= maxLevel;
    }

    private void CombineItems(DraggableItem existingItem, DraggableItem newItem)
    {
        if (existingItem == null || newItem == null || existingItem.itemData == null) return;

        // Removing and re-adding moves the data to the end of the main list, whose order decides
        // which items fill the fight slots.
        InventoryManager.RemoveItemFromMainInventory(existingItem.itemData);
        
        // The level is written into the ItemData object itself; ItemSpawner gives spawned items
        // the asset instance directly, so every item made from that asset sees the new level.
        existingItem.itemData.level += 1;
        existingItem.UpdateUI();
        
        UpdateSlotUI(existingItem.itemData);
        
        // Обновляем доступные данные для всплывающего окна
        displayedItemData = existingItem.itemData;
        
        InventoryManager.AddItemToMainInventory(existingItem.itemData);

        if (IsMaxLevel(existingItem.itemData) && slotBackground != null)
        {
            slotBackground.color = maxLevelColor;
        }

        // The dropped object goes last, after its data was compared and the kept item was updated.
        Destroy(newItem.gameObject);
        Debug.Log($"Предметы объединены! Новый уровень: {existingItem.itemData.level}");
    }

    private void PlaceItemInSlot(DraggableItem item)
    {
        // An occupied slot that could not merge keeps its occupant and ignores the drop.
        if (currentDraggableItem != null)
        {
            return;
        }

        currentDraggableItem = item;
        
        item.transform.SetParent(transform);
        RectTransform itemRect = item.GetComponent<RectTransform>();
        if (itemRect != null)
        {
            // Zero anchored position places the item at its anchors inside the slot.
            itemRect.anchoredPosition = Vector2.zero;
        }

        UpdateSlotUI(item.itemData);
        
        // Обновляем доступные данные для всплывающего окна
        displayedItemData = item.itemData;
        
        InventoryManager.AddItemToMainInventory(item.itemData);

        if (IsMaxLevel(item.itemData) && slotBackground != null)
        {
            slotBackground.color = maxLevelColor;
        }

        // The object is hidden; the slot's own Image and Texts show its data from here on.
        item.gameObject.SetActive(false);
    }

    private void UpdateSlotUI(ItemData itemData)
    {
        // Null data leaves the slot display unchanged.
        if (itemData == null) return;
        
        // Включаем UI элементы
        ShowItemUI();
        
        if (itemIcon != null) itemIcon.sprite = itemData.icon;
        if (itemNameText != null) itemNameText.text = itemData.itemName;
        if (itemLevelText != null) itemLevelText.text = itemData.level.ToString();
    }
    
    private void ShowItemUI()
    {
        if (itemIcon != null) itemIcon.enabled = true;
        if (itemNameText != null) itemNameText.enabled = true;
        if (itemLevelText != null) itemLevelText.enabled = true;
    }
    
    private void HideItemUI()
    {
        if (itemIcon != null) 
        {
            itemIcon.enabled = false;
            // Устанавливаем пустую иконку, если она есть
            if (emptySlotSprite != null) itemIcon.sprite = emptySlotSprite;
        }
        if (itemNameText != null) itemNameText.enabled = false;
        if (itemLevelText != null) itemLevelText.enabled = false;
        // Dropping any highlight or max-level colour, the background returns to the colour taken
        // in Start.
        if (slotBackground != null) slotBackground.color = originalColor;
    }

    public void ClearSlot()
    {
        if (currentDraggableItem != null)
        {
            InventoryManager.RemoveItemFromMainInventory(currentDraggableItem.itemData);
            
            // Only the game object is destroyed; its ItemData is merely dropped from the main
            // list.
            Destroy(currentDraggableItem.gameObject);
            currentDraggableItem = null;
        }
        
        // Очищаем данные для всплывающего окна
        displayedItemData = null;
        HideItemUI();
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (showPopupOnClick && displayedItemData != null)
        {
            Vector3 screenPosition = Input.mousePosition + new Vector3(popupOffset.x, popupOffset.y, 0);
            PopupManager.ShowItemPopup(displayedItemData, screenPosition);
        }
    }

    public void HighlightSlot()
    {
        if (slotBackground != null)
        {
            slotBackground.color = highlightColor;
        }
    }

    public void UnhighlightSlot()
    {
        if (slotBackground != null)
        {
            // A slot holding an item that can no longer level keeps the max-level colour instead
            // of the original one.
            if (displayedItemData != null && IsMaxLevel(displayedItemData))
            {
                slotBackground.color = maxLevelColor;
            }
            else
            {
                slotBackground.color = originalColor;
            }
        }
    }

    void OnDisable()
    {
        // Resetting the colour here keeps a slot from reappearing highlighted when enabled again.
        UnhighlightSlot();
    }
}
