/*
 * Lets a UI item that holds ItemData be dragged over its canvas and opens an item popup on click.
 * Awake caches the RectTransform and makes sure a CanvasGroup exists, and Start finds the nearest
 * ancestor Canvas once. OnBeginDrag records the parent and anchored position in public fields,
 * lets pointer raycasts pass through the item and moves it under the canvas root. OnDrag and
 * OnEndDrag then act only while isDragging is set, so an item without data is never moved.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    [Header("Popup Settings")]
    public bool showPopupOnClick = true;
    public Vector2 popupOffset = new Vector2(50f, 50f);

    [Header("Item Data")]
    public ItemData itemData;
    
    [Header("UI References")]
    public Image itemIcon;
    public Text itemNameText;
    public Text itemLevelText;

    [Header("Drop Settings")]
    public Transform inventoryPanel;

    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    public Transform originalParent;
    public Vector2 originalPosition;
    private bool isDragging = false;
    private Transform canvasRoot;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    void Start()
    {
        canvasRoot = GetCanvasRoot();
    }

    /// <summary>
    /// Searched once, from Start, so the parent at that moment decides the canvas; with no Canvas
    /// among the ancestors the hierarchy root is used.
    /// </summary>
    Transform GetCanvasRoot()
    {
        Transform currentParent = transform.parent;
        while (currentParent != null)
        {
            if (currentParent.GetComponent<Canvas>() != null)
            {
                return currentParent;
            }
            currentParent = currentParent.parent;
        }
        return transform.root;
    }

    public void SetItemData(ItemData data)
    {
        itemData = data;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (itemData == null) return;

        if (itemIcon != null) itemIcon.sprite = itemData.icon;
        if (itemNameText != null) itemNameText.text = itemData.itemName;
        if (itemLevelText != null) itemLevelText.text = itemData.level.ToString();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // isDragging stays false here, so OnDrag, OnEndDrag and the click check behave as if no
        // drag started.
        if (itemData == null) return;
        
        isDragging = true;
        originalParent = transform.parent;
        originalPosition = rectTransform.anchoredPosition;

        // With raycasts passing through the item, the object under the pointer, such as a
        // DropZone, is the one that gets OnDrop.
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0.7f;

        if (canvasRoot != null)
        {
            transform.SetParent(canvasRoot);
        }
        else
        {
            transform.SetParent(transform.root);
        }
        
        // Last sibling is drawn on top of the other children of the canvas root.
        transform.SetAsLastSibling();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        
        if (rectTransform != null && eventData != null)
        {
            Transform currentCanvasRoot = transform.parent;
            float scaleFactor = 1f;
            
            if (currentCanvasRoot != null)
            {
                // GetComponentInParent also checks the object itself, so the canvas root found in
                // Start supplies its own Canvas.
                Canvas canvas = currentCanvasRoot.GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    scaleFactor = canvas.scaleFactor;
                }
            }
            
            // Pointer delta is in screen pixels and anchoredPosition in canvas units, so it is
            // divided by the scale; with scaleFactor 2 a 10-pixel move shifts the item by 5 units.
            rectTransform.anchoredPosition += eventData.delta / scaleFactor;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        
        isDragging = false;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (showPopupOnClick && itemData != null && !isDragging)
        {
            // The popup is placed at the mouse position plus popupOffset; a click at (300, 200)
            // with the default offset gives (350, 250).
            Vector3 screenPosition = Input.mousePosition + new Vector3(popupOffset.x, popupOffset.y, 0);
            PopupManager.ShowItemPopup(itemData, screenPosition);
        }
    }
}
