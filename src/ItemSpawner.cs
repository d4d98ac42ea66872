using UnityEngine;
using System.Collections.Generic;

public class ItemSpawner : MonoBehaviour
{
    [Header("Item Settings")]
    public List<ItemData> availableItems;
    public GameObject itemPrefab;
    public Transform spawnPanel;

    [Header("UI References")]
    public Transform inventoryPanel;

    [Header("Spawn Settings")]
    public int itemsToSpawn = 3;
    
    [Header("Level Reset")]
    public bool resetItemLevelsOnStart = true;
    
    /// <summary>
    /// Inspector levels are recorded before any merge so ResetItemLevels can undo level changes
    /// written into the assets. Static, so a scene reload in the same session keeps the first
    /// recording rather than recording merged levels.
    /// </summary>
    private static Dictionary<ItemData, int> originalLevels = new Dictionary<ItemData, int>();

    void Start()
    {
        SaveOriginalLevels();
        
        if (resetItemLevelsOnStart)
        {
            ResetItemLevels();
        }
        
        SpawnRandomItems();
    }
    
    private void SaveOriginalLevels()
    {
        foreach (var item in availableItems)
        {
            // A duplicate asset in availableItems is recorded once, keeping its first level.
            if (item != null && !originalLevels.ContainsKey(item))
            {
                originalLevels[item] = item.level;
            }
        }
    }
    
    private void ResetItemLevels()
    {
        foreach (var pair in originalLevels)
        {
            if (pair.Key != null)
            {
                pair.Key.level = pair.Value;
            }
        }
    }

    public void SpawnRandomItems()
    {
        ClearPanel();
        for (int i = 0; i < itemsToSpawn; i++)
        {
            SpawnSingleItem();
        }
    }

    private void SpawnSingleItem()
    {
        // With no items configured nothing spawns; a null list throws here.
        if (availableItems.Count == 0) return;

        // Random.Range with int arguments excludes the upper bound, so every index from 0 to
        // Count-1 is possible and the same asset can appear several times.
        ItemData randomItem = availableItems[Random.Range(0, availableItems.Count)];
        GameObject newItem = Instantiate(itemPrefab, spawnPanel);
        newItem.transform.localScale = Vector3.one;
        
        DraggableItem draggable = newItem.GetComponent<DraggableItem>();
        if (draggable != null)
        {
            draggable.SetItemData(randomItem);
            draggable.inventoryPanel = inventoryPanel;
        }
    }

    private void ClearPanel()
    {
        // Destroy takes effect at frame end, so old children still exist while the new ones are
        // spawned.
        foreach (Transform child in spawnPanel)
        {
            Destroy(child.gameObject);
        }
    }

    // Метод для перезапуска спавна предметов (можно вызывать при перезапуске игры)
    public void RespawnItems()
    {
        if (resetItemLevelsOnStart)
        {
            ResetItemLevels();
        }
        SpawnRandomItems();
    }
    
    // Метод для ручного сброса уровней (можно вызывать из UI кнопки)
    public void ManuallyResetItemLevels()
    {
        ResetItemLevels();
    }
}
