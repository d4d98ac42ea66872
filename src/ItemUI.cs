/*
 * Drag behaviour for objects that InventorySlot accepts. Awake expects an Image and a CanvasGroup
 * on the object. Dragging fades it to 0.6 and lets raycasts pass through it so the slot under the
 * pointer gets OnDrop, and each drag event puts the object's position at the pointer's screen
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ItemData itemData;
    private Image image;
    private CanvasGroup canvasGroup;

    void Awake()
    {
        image = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetItem(ItemData data)
    {
        itemData = data;
        image.sprite = data.icon;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0.6f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
        transform.SetParent(transform.parent);
    }
}
