/*
 * Shows PopupManager's item popup for the assigned ItemData on click, at the mouse position
 * shifted by popupOffset. It does nothing while showPopupOnClick is off or no data is set, and
 * SetItemData only stores the data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemClickHandler : MonoBehaviour, IPointerClickHandler
{
    [Header("Popup Settings")]
    public bool showPopupOnClick = true;
    public Vector2 popupOffset = new Vector2(50f, 50f);

    [Header("Item Reference")]
    public ItemData itemData;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (showPopupOnClick && itemData != null)
        {
            Vector3 screenPosition = Input.mousePosition + new Vector3(popupOffset.x, popupOffset.y, 0);
            PopupManager.ShowItemPopup(itemData, screenPosition);
        }
    }

    // Метод для инициализации данных предмета
    public void SetItemData(ItemData data)
    {
        itemData = data;
    }
}
