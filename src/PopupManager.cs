/*
 * Shows one item tooltip popup that survives scene loads, reached through static ShowItemPopup and
 * HideItemPopup calls routed to the first instance that woke. Visibility is switched through a
 * CanvasGroup's alpha, raycast blocking and interactability, so the popup object itself stays
 * active. Showing fills the icon, name and description from ItemData, finds the attack and heal
 * for the item's current level in its levelStats, shows that level against the highest listed
 * level, and moves the popup to the given position.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    [Header("Popup Settings")]
    public GameObject itemPopup;
    public CanvasGroup popupCanvasGroup;
    public Image popupIcon;
    public Text popupName;
    public Text popupDescription;
    public Text popupStats;
    [Header("Item Stats")]
    public bool showAttack = true;
    public bool showHeal = true;
    public Text popupLevelInfo; // Новое поле для информации об уровне

    /// <summary>
    /// Set by the first Awake; the static entry points do nothing while this is null.
    /// </summary>
    private static PopupManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        InitializePopup();
    }

    private void InitializePopup()
    {
        if (itemPopup != null)
        {
            // A CanvasGroup is found or added here so show and hide always have something to
            // toggle, and the popup starts hidden.
            popupCanvasGroup = itemPopup.GetComponent<CanvasGroup>();
            if (popupCanvasGroup == null)
            {
                popupCanvasGroup = itemPopup.AddComponent<CanvasGroup>();
            }
            HidePopup();
        }
    }

    public static void ShowItemPopup(ItemData itemData, Vector3 position)
    {
        if (instance != null && itemData != null)
        {
            instance.ShowPopup(itemData, position);
        }
    }

    public static void HideItemPopup()
    {
        if (instance != null)
        {
            instance.HidePopup();
        }
    }

    private void ShowPopup(ItemData itemData, Vector3 position)
    {
        if (itemPopup == null || popupCanvasGroup == null) return;

        // Обновляем информацию о предмете
        if (popupIcon != null)
        {
            popupIcon.sprite = itemData.icon;
            // Disabling the Image when the item has no sprite avoids drawing an empty icon.
            popupIcon.enabled = itemData.icon != null;
        }

        if (popupName != null)
        {
            popupName.text = itemData.itemName;
        }

        if (popupDescription != null)
        {
            popupDescription.text = itemData.description;
        }

        // Формируем информацию о статах текущего уровня
        // Получаем статы для текущего уровня
        ItemLevelStats currentLevelStats = GetItemStatsForLevel(itemData, itemData.level);
        string statsText = "";
        // With attack 5 and heal 0, only the attack line is added; with both at zero or below, the
        // text becomes "Нет статов".
        if (showAttack && currentLevelStats.attack > 0)
            statsText += $"Атака: {currentLevelStats.attack}\n";
        if (showHeal && currentLevelStats.heal > 0)
            statsText += $"Лечение: {currentLevelStats.heal}\n";

        if (string.IsNullOrEmpty(statsText))
            statsText = "Нет статов";

        // TrimEnd drops the newline left after the last stat line.
        if (popupStats != null) popupStats.text = statsText.TrimEnd('\n');

        // Добавляем информацию об уровне
        if (popupLevelInfo != null)
        {
            int maxLevel = GetMaxLevel(itemData);
            string levelText = $"Уровень: {itemData.level}/{maxLevel}";
            // With listed levels 1, 2 and 3 and the item at level 3, this gives "Уровень: 3/3
            // (Максимальный)".
            if (itemData.level >= maxLevel)
                levelText += " (Максимальный)";

            popupLevelInfo.text = levelText;
        }
        // Показываем попап
        popupCanvasGroup.alpha = 1f;
        popupCanvasGroup.blocksRaycasts = true;
        popupCanvasGroup.interactable = true;

        // Позиционируем попап около предмета
        RectTransform popupRect = itemPopup.GetComponent<RectTransform>();
        if (popupRect != null)
        {
            // Sets the world-space position of the popup's RectTransform to the given point.
            popupRect.position = position;
        }
    }

    private void HidePopup()
    {
        if (popupCanvasGroup != null)
        {
            popupCanvasGroup.alpha = 0f;
            popupCanvasGroup.blocksRaycasts = false;
            popupCanvasGroup.interactable = false;
        }
    }

    /// <summary>
    /// Lets callers that hold this component hide the popup without going through the static
    /// instance.
    /// </summary>
    public void ClosePopup()
    {
        HidePopup();
    }

    // Вспомогательный метод для получения статов для конкретного уровня
    private ItemLevelStats GetItemStatsForLevel(ItemData itemData, int level)
    {
        // A level with no entry keeps a new ItemLevelStats. With duplicate entries, the first match
        // wins.
        ItemLevelStats stats = new ItemLevelStats(level);

        foreach (var levelStat in itemData.levelStats)
        {
            if (levelStat.level == level)
            {
                stats.attack = levelStat.attack;
                stats.heal = levelStat.heal;
                break;
            }
        }

        return stats;
    }

    // Вспомогательный метод для определения максимального уровня предмета
    private int GetMaxLevel(ItemData itemData)
    {
        if (itemData == null || itemData.levelStats == null || itemData.levelStats.Count == 0)
        {
            return 1; // Если нет данных об уровнях, считаем что максимальный уровень 1
        }

        // Starting at 0 means only positive levels count; for levels 2, 5 and 3 the result is 5,
        // and if no level is above 0 the result falls back to 1.
        int maxLevel = 0;
        foreach (var levelStat in itemData.levelStats)
        {
            if (levelStat.level > maxLevel)
            {
                maxLevel = levelStat.level;
            }
        }

        return maxLevel > 0 ? maxLevel : 1;
    }
}
