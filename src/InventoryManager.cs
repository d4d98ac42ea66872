using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryManager : MonoBehaviour
{
    [Header("UI Panels")]
    public GameObject mainInventoryPanel;
    public GameObject fightInventoryPanel;
    public GameObject spawnPanel;

    [Header("Buttons")]
    public Button fightButton;
    public Button backButton;

    [Header("Item Settings")]
    public GameObject itemPrefab; // Префаб для предметов
    public int maxFightItems = 6; // Максимальное количество предметов в боевом инвентаре
    
    /// <summary>
    /// Static, so the list is shared by all instances and outlives scene reloads in the same
    /// session; it holds the asset references placed in DropZone slots, in placement order.
    /// </summary>
    public static List<ItemData> mainInventoryItems = new List<ItemData>();

    void Start()
    {
        InitializeUI();
        SetupButtonListeners();
        
        // Инициализация основного инвентаря
        if (mainInventoryItems == null)
            mainInventoryItems = new List<ItemData>();
    }
    
    private void InitializeUI()
    {
        if (fightInventoryPanel != null)
            fightInventoryPanel.SetActive(false);
            
        if (mainInventoryPanel != null)
            mainInventoryPanel.SetActive(true);
    }
    
    private void SetupButtonListeners()
    {
        // Кнопка перехода в боевой инвентарь
        if (fightButton != null)
            fightButton.onClick.AddListener(OnFightButtonClicked);
            
        // Кнопка возврата в основной инвентарь  
        if (backButton != null)
            backButton.onClick.AddListener(OnBackButtonClicked);
    }
    
    /// <summary>
    /// Переключение с основного инвентаря на боевой
    /// </summary>
    public void OnFightButtonClicked()
    {
        // Скрываем основной инвентарь
        if (mainInventoryPanel != null)
            mainInventoryPanel.SetActive(false);
            
        // Показываем боевой инвентарь
        if (fightInventoryPanel != null)
            fightInventoryPanel.SetActive(true);
            
        // Переносим предметы в боевой инвентарь
        TransferItemsToFightInventory();
    }
    
    /// <summary>
    /// Переключение с боевого инвентаря на основной
    /// </summary>
    public void OnBackButtonClicked()
    {
        // Скрываем боевой инвентарь
        if (fightInventoryPanel != null)
            fightInventoryPanel.SetActive(false);
            
        // Показываем основной инвентарь
        if (mainInventoryPanel != null)
            mainInventoryPanel.SetActive(true);
    }
    
    /// <summary>
    /// Переносит предметы из основного инвентаря в боевой
    /// </summary>
    private void TransferItemsToFightInventory()
    {
        // Очищаем боевой инвентарь
        ClearFightInventory();
        
        // Переносим предметы (максимум maxFightItems)
        CreateFightInventoryItems();
    }
    
    /// <summary>
    /// Очищает боевой инвентарь
    /// </summary>
    private void ClearFightInventory()
    {
        if (fightInventoryPanel == null) return;
        
        // Проходим по всем слотам в боевом инвентаре
        foreach (Transform slot in fightInventoryPanel.transform)
        {
            // Удаляем все предметы в слоте (но сохраняем структуру UI)
            for (int i = slot.childCount - 1; i >= 0; i--)
            {
                Transform child = slot.GetChild(i);
                
                // Удаляем только гемного игрового объекта, но сохраняем UI элементы
                if (child.GetComponent<DraggableItem>() != null || 
                    child.name == "ItemIcon" || 
                    child.name == "ItemName" || 
                    child.name == "ItemLevel")
                {
                    
                    if (child.GetComponent<DraggableItem>() != null)
                    {
                        // The item's ItemData is the copy made by CreateItemCopy; it goes with it.
                        Destroy(child.GetComponent<DraggableItem>().itemData);
                        Destroy(child.gameObject);
                    }
                    else
                    {
                        // Hidden until UpdateFightSlotUI fills the slot again, so an emptied
                        // slot shows no old item.
                        Image image = child.GetComponent<Image>();
                        if (image != null) image.enabled = false;
                        Text text = child.GetComponent<Text>();
                        if (text != null) text.enabled = false;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Создает предметы в боевом инвентаре на основе основного инвентаря
    /// </summary>
    private void CreateFightInventoryItems()
    {
        if (fightInventoryPanel == null || mainInventoryItems == null) return;
        
        int slotIndex = 0;
        
        // Проходим по слотам боевого инвентаря
        foreach (Transform slot in fightInventoryPanel.transform)
        {
            // Если закончились предметы - прерываем
            if (slotIndex >= mainInventoryItems.Count) break;
            
            // Если достигли максимум предметов - прерываем
            if (slotIndex >= maxFightItems) break;
            
            ItemData originalItem = mainInventoryItems[slotIndex];
            if (originalItem != null)
            {
                // Создаем копию предмета для боевого инвентаря
                ItemData fightItemData = CreateItemCopy(originalItem);
                
                // Создаем префаб предмета в боевом слоте
                GameObject itemObj = Instantiate(itemPrefab, slot);
                itemObj.transform.localScale = Vector3.one;
                
                // Настраиваем компонент DraggableItem
                DraggableItem draggable = itemObj.GetComponent<DraggableItem>();
                if (draggable != null)
                {
                    draggable.SetItemData(fightItemData);
                    // Disabling the component turns off its pointer handlers, so fight items
                    // cannot be dragged or clicked.
                    draggable.enabled = false; // Отключаем возможность перетаскивания в бою
                }
                
                // Устанавливаем UI элементы
                UpdateFightSlotUI(slot, fightItemData);
            }
            
            // Incremented even for null entries, so a null leaves its slot empty rather than
            // shifting later items.
            slotIndex++;
        }
    }
    
    /// <summary>
    /// Обновляет UI элементы слота в боевом инвентаре
    /// </summary>
    private void UpdateFightSlotUI(Transform slot, ItemData itemData)
    {
        if (slot == null || itemData == null) return;
        
        // Находим UI элементы в слоте
        Transform icon = slot.Find("ItemIcon");
        Transform nameText = slot.Find("ItemName");
        Transform levelText = slot.Find("ItemLevel");
        
        // Устанавливаем значения из данных предмета
        if (icon != null)
        {
            Image iconImage = icon.GetComponent<Image>();
            if (iconImage != null) 
            {
                iconImage.sprite = itemData.icon;
                iconImage.enabled = true;
            }
        }
        
        if (nameText != null)
        {
            Text textComponent = nameText.GetComponent<Text>();
            if (textComponent != null) 
            {
                textComponent.text = itemData.itemName;
                textComponent.enabled = true;
            }
        }
        
        if (levelText != null)
        {
            Text textComponent = levelText.GetComponent<Text>();
            if (textComponent != null) 
            {
                textComponent.text = itemData.level.ToString();
                textComponent.enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Создает копию предмета для корректной работы с разными инвентарями
    /// </summary>
    private ItemData CreateItemCopy(ItemData original)
    {
        if (original == null) return null;
        
        ItemData copy = ScriptableObject.CreateInstance<ItemData>();
        copy.name = original.name + "_Copy";
        copy.itemName = original.itemName;
        copy.icon = original.icon;
        copy.itemType = original.itemType;
        copy.level = original.level;
        copy.description = original.description;
        
        // Копируем массив levelStats
        copy.levelStats = new List<ItemLevelStats>();
        if (original.levelStats != null)
        {
            foreach (var stat in original.levelStats)
            {
                if (stat != null)
                {
                    // New ItemLevelStats objects are made so the copy shares no stat entries with
                    // the original.
                    copy.levelStats.Add(new ItemLevelStats(stat.level, stat.attack, stat.heal));
                }
            }
        }
        
        return copy;
    }
    
    /// <summary>
    /// Получает список предметов из боевого инвентаря
    /// </summary>
    public List<ItemData> GetFightItems()
    {
        List<ItemData> items = new List<ItemData>();
        
        if (fightInventoryPanel != null)
        {
            foreach (Transform slot in fightInventoryPanel.transform)
            {
                foreach (Transform child in slot)
                {
                    DraggableItem draggable = child.GetComponent<DraggableItem>();
                    if (draggable != null && draggable.itemData != null)
                    {
                        items.Add(draggable.itemData);
                    }
                }
            }
        }
        
        return items;
    }
    
    /// <summary>
    /// Добавляет предмет в основной инвентарь (если нужно)
    /// </summary>
    public static void AddItemToMainInventory(ItemData item)
    {
        if (mainInventoryItems == null)
            mainInventoryItems = new List<ItemData>();
            
        // Duplicates are skipped, so one ItemData appears at most once even when two slots hold
        // the same asset.
        if (item != null && !mainInventoryItems.Contains(item))
        {
            mainInventoryItems.Add(item);
        }
    }
    
    /// <summary>
    /// Удаляет предмет из основного инвентаря
    /// </summary>
    public static void RemoveItemFromMainInventory(ItemData item)
    {
        if (mainInventoryItems != null && item != null)
        {
            mainInventoryItems.Remove(item);
        }
    }
}
