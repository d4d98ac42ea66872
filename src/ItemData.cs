/*
 * Defines an item as a ScriptableObject asset, made through the Inventory/Item menu, with a
 * current level and per-level stats. DropZone treats the highest level in levelStats as the max
 * level, and InventoryManager copies every field into a new instance for the fight inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ItemType { Weapon, Armor, Potion, Boss, Ring }

[CreateAssetMenu(fileName = "NewItem", menuName = "Inventory/Item")]
public class ItemData : ScriptableObject
{
    public string itemName;
    public Sprite icon;
    public ItemType itemType;
    public string description;

    // Уровень предмета (редактируемый в Inspector)
    public int level = 1;

    [Header("Fixed Stats by Level")]
    public List<ItemLevelStats> levelStats = new List<ItemLevelStats>();
}

[Serializable]
public class ItemLevelStats
{
    public int level;
    public int attack;
    public int heal;

    // Конструктор для удобного создания объектов
    public ItemLevelStats(int level, int attack = 0, int heal = 0)
    {
        this.level = level;
        this.attack = attack;
        this.heal = heal;
    }
}
