/*
 * Stand-in for the game's inventory window (InventoryGui, InventoryGrid, InventoryElement,
 * UIInputHandler): the window's object tree with the names the game uses and the places of its
 * buttons and armor display, one element per slot at a screen position, the held ("dragged")
 * item, and plain vanilla clicks. Nothing is drawn. Not the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onLeftDown;
    public Action<UIInputHandler> m_onRightDown;

    /// <summary>Host input: a mouse button went down over this element.</summary>
    public void OnPointerDown(int button) => (button == 0 ? m_onLeftDown : m_onRightDown)?.Invoke(this);
}

public class InventoryElement
{
    public GameObject m_go;
    public Image m_icon;
    public TextMeshProUGUI m_amount;
    public Image m_queued;
    public Vector2i Position;
}

public class InventoryGrid : MonoBehaviour
{
    public const float ElementSpace = 70f;
    public int m_uiGroup;
    public ItemDrop.ItemData m_pressedItem;
    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new List<InventoryElement>();
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onSelected;

    public Vector2i m_selected;

    public Inventory GetInventory() => m_inventory;

    /// <summary>With a gamepad, the DPad and the left stick directions move the selected slot by one.</summary>
    public void UpdateGamepad()
    {
        if (ZInput.GetButtonDown("JoyDPadLeft") || ZInput.GetButtonDown("JoyLStickLeft")) m_selected.x--;
        if (ZInput.GetButtonDown("JoyDPadRight") || ZInput.GetButtonDown("JoyLStickRight")) m_selected.x++;
        if (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp")) m_selected.y--;
        if (ZInput.GetButtonDown("JoyDPadDown") || ZInput.GetButtonDown("JoyLStickDown")) m_selected.y++;
        m_selected.x = Math.Max(0, Math.Min(m_inventory.GetWidth() - 1, m_selected.x));
        m_selected.y = Math.Max(0, Math.Min(m_inventory.GetHeight() - 1, m_selected.y));
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int w = m_inventory.GetWidth(), h = m_inventory.GetHeight();
        if (m_elements.Count != w * h)
        {
            foreach (Transform child in transform) Destroy(child.gameObject);
            m_elements.Clear();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    m_elements.Add(NewElement(x, y));
        }
        foreach (var element in m_elements)
        {
            var item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            element.m_icon.enabled = item != null;
            element.m_icon.sprite = item?.GetIcon();
            element.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? $"{item.m_stack}/{item.m_shared.m_maxStackSize}" : "";
            element.m_queued.enabled = item != null && player && player.m_equipActions.Contains(item);
        }
    }

    private InventoryElement NewElement(int x, int y)
    {
        var go = new GameObject("Element", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        go.transform.position = transform.position + new Vector3(x * ElementSpace, -y * ElementSpace, 0);
        var input = go.AddComponent<UIInputHandler>();
        input.m_onLeftDown = OnLeftDown;
        input.m_onRightDown = OnRightDown;
        T Part<T>(string name) where T : Component
        {
            var part = new GameObject(name, typeof(RectTransform));
            part.transform.SetParent(go.transform, false);
            return part.AddComponent<T>();
        }
        return new InventoryElement
        {
            m_go = go, m_icon = Part<Image>("icon"), m_amount = Part<TextMeshProUGUI>("amount"),
            m_queued = Part<Image>("queued"), Position = new Vector2i(x, y),
        };
    }

    /// <summary>The element under the pointer, if any.</summary>
    public InventoryElement GetHoveredElement()
    {
        var mouse = Input.mousePosition;
        return m_elements.FirstOrDefault(e => e.m_go.activeInHierarchy
            && Math.Abs(mouse.x - e.m_go.transform.position.x) < ElementSpace / 2
            && Math.Abs(mouse.y - e.m_go.transform.position.y) < ElementSpace / 2);
    }

    public Vector2i GetButtonPos(GameObject go) => m_elements.FirstOrDefault(e => e.m_go == go)?.Position ?? new Vector2i(-1, -1);

    public void OnLeftDown(UIInputHandler clickHandler)
    {
        var pos = GetButtonPos(clickHandler.gameObject);
        m_onSelected?.Invoke(this, m_inventory.GetItemAt(pos.x, pos.y), pos);
    }

    /// <summary>The game uses or equips the item here; that is not part of this stand-in.</summary>
    public void OnRightDown(UIInputHandler clickHandler)
    {
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_inventoryRoot;
    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public RectTransform m_splitDialog;
    public Container m_currentContainer;
    public GameObject m_dragGo;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;
    public int m_activeGroup = 1;
    public EffectList m_moveItemEffects = new EffectList();
    private bool visible;

    /// <summary>A part of the window's layout: its place in its panel (lower left corner) and size.</summary>
    private static void Place(Component part, float x, float y, float w, float h)
    {
        var rect = (RectTransform)part.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(w, h);
    }

    private static T Child<T>(Transform parent, string name, Vector3 position = default) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    protected void Awake()
    {
        instance = this;
        m_inventoryRoot = Child<RectTransform>(transform, "root");
        m_player = Child<RectTransform>(m_inventoryRoot, "Player");
        var armor = Child<RectTransform>(m_player, "Armor");
        Place(armor, 570, 210, 70, 70);
        Child<TextMeshProUGUI>(armor, "ac_text");
        Child<Image>(armor, "armor_icon");
        Child<Image>(Child<RectTransform>(m_player, "selected_frame"), "frame");
        m_playerGrid = Child<InventoryGrid>(m_player, "PlayerGrid", new Vector3(0, 0, 0));
        m_playerGrid.m_uiGroup = 1;
        m_container = Child<RectTransform>(m_inventoryRoot, "Container");
        m_containerGrid = Child<InventoryGrid>(m_container, "ContainerGrid", new Vector3(0, 500, 0));
        m_takeAllButton = Child<Button>(m_container, "TakeAll");
        Child<TextMeshProUGUI>(m_takeAllButton.transform, "Text").text = "Take All";
        Child<RectTransform>(m_takeAllButton.transform, "gamepad_hint");
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_stackAllButton = Child<Button>(m_container, "StackAll");
        Child<TextMeshProUGUI>(m_stackAllButton.transform, "Text").text = "Place Stacks";
        m_stackAllButton.onClick.AddListener(OnStackAll);
        Place(m_stackAllButton, 0, -330, 180, 45);
        Place(m_takeAllButton, 190, -330, 180, 45);
        m_splitDialog = Child<RectTransform>(transform, "SplitDialog");
        var win = Child<RectTransform>(m_splitDialog, "win_bkg");
        foreach (var name in new[] { "Button_ok", "Button_cancel" })
            Child<TextMeshProUGUI>(Child<Button>(win, name).transform, "Text");
        Child<RectTransform>(win, "Slider");
        Child<TextMeshProUGUI>(win, "Text");
        Child<Image>(Child<RectTransform>(win, "Icon_bkg"), "Icon");
        Child<TextMeshProUGUI>(win, "amount");
        m_splitDialog.gameObject.SetActive(false);
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
    }

    public static bool IsVisible() => instance && instance.visible;

    public void Show(Container container, int activeGroup = 1)
    {
        visible = true;
        m_inventoryRoot.gameObject.SetActive(true);
        m_currentContainer = container;
        if (container) container.SetInUse(true);
        m_container.gameObject.SetActive(container);
        m_activeGroup = activeGroup;
    }

    public void Hide()
    {
        if (m_currentContainer) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        SetupDragItem(null, null, 1);
        visible = false;
        m_inventoryRoot.gameObject.SetActive(false);
    }

    public void Update()
    {
        var player = Player.m_localPlayer;
        if (!visible || !player) return;
        UpdateItemDrag();
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        if (m_currentContainer) m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
        if (ZInput.IsGamepadActive()) ActiveGrid().UpdateGamepad();
    }

    public InventoryGrid ActiveGrid() => m_activeGroup == m_playerGrid.m_uiGroup || !m_currentContainer ? m_playerGrid : m_containerGrid;

    /// <summary>A held item that left its inventory is let go.</summary>
    public void UpdateItemDrag()
    {
        if (m_dragGo && (m_dragInventory == null || !m_dragInventory.ContainsItem(m_dragItem))) SetupDragItem(null, null, 1);
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo) Destroy(m_dragGo);
        m_dragGo = item == null ? null : new GameObject("drag_item");
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    public void SetActiveGroup(int index, bool playSound) => m_activeGroup = index;

    /// <summary>
    /// An empty body in this stub; in the game this refreshes the crafting panel's recipe list.
    /// </summary>
    public void UpdateCraftingPanel(bool focusView = false)
    {
    }

    /// <summary>Plain click: pick the stack up, or put the held amount down where it fits.</summary>
    private void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (!m_dragGo)
        {
            if (item != null) SetupDragItem(item, grid.GetInventory(), item.m_stack);
            return;
        }
        if (grid.GetInventory().MoveItemToThis(m_dragInventory, m_dragItem, m_dragAmount, pos.x, pos.y)) SetupDragItem(null, null, 1);
    }

    private void OnTakeAll()
    {
        var from = m_currentContainer.GetInventory();
        foreach (var item in from.m_inventory.ToList())
            if (Player.m_localPlayer.GetInventory().AddItem(item)) from.m_inventory.Remove(item);
    }

    /// <summary>Moves player items onto the container's stacks of the same name.</summary>
    private void OnStackAll()
    {
        var to = m_currentContainer.GetInventory();
        foreach (var item in Player.m_localPlayer.GetInventory().m_inventory.ToList())
            if (!item.m_equipped && to.m_inventory.Any(i => i.m_shared.m_name == item.m_shared.m_name) && to.AddItem(item))
                Player.m_localPlayer.GetInventory().m_inventory.Remove(item);
    }
}
