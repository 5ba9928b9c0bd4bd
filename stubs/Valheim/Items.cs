/*
 * Stand-in for the game's items and inventories (Vector2i, ItemDrop with ItemData and SharedData,
 * Inventory, ObjectDB): items at grid positions, stacking by name, quality and world level, and
 * the plain placement of a pickup. Not the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x},{y})";
}

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public bool m_autoPickup = true;
    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    protected void Awake() => s_instances.Add(this);

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var go = new GameObject(item.m_shared.m_name);
        go.transform.position = position;
        var drop = go.AddComponent<ItemDrop>();
        drop.m_nview = go.AddComponent<ZNetView>();
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        drop.Save();
        return drop;
    }

    /// <summary>Writes the item's stack and custom data to the drop's ZDO.</summary>
    public void Save()
    {
        var zdo = m_nview.GetZDO();
        zdo.Set("stack", m_itemData.m_stack.ToString());
        zdo.Set("data", string.Join(";", m_itemData.m_customData.Select(p => p.Key + "=" + p.Value).ToArray()));
    }

    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Trophy, TwoHandedWeapon, Torch, Misc, Tool, Fish }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public bool m_equipped;
        public bool m_cheated;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        /// <summary>
        /// Gives only the localized name and quality line in this stub; the game's tooltip also
        /// lists the item's description and stats such as weight.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showAll = false) =>
            $"{Localization.instance.Localize(item.m_shared.m_name)}\nQuality {qualityLevel}";

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_questItem;
            public int m_value;
            public float m_weight = 1f;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public string m_name;
    public int m_width;
    public int m_height;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    /// <summary>
    /// Ignores updateWeight and only notifies in this stub; the game's inventory also recalculates
    /// its total weight when it changes.
    /// </summary>
    public void Changed(bool updateWeight = true, bool notify = true)
    {
        if (notify) m_onChanged?.Invoke();
    }

    /// <summary>Weapons, tools, shields and torches look for an empty slot from the top row.</summary>
    public bool TopFirst(ItemDrop.ItemData item) => item.m_shared.m_itemType switch
    {
        ItemDrop.ItemData.ItemType.OneHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeapon or ItemDrop.ItemData.ItemType.Bow
            or ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.Tool or ItemDrop.ItemData.ItemType.Torch => true,
        _ => false,
    };

    private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_worldLevel == b.m_worldLevel;

    private IEnumerable<Vector2i> EmptySlots(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
            for (int x = 0; x < m_width; x++)
            {
                int y = topFirst ? row : m_height - 1 - row;
                if (GetItemAt(x, y) == null) yield return new Vector2i(x, y);
            }
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int room = m_inventory.Where(i => SameKind(i, item)).Sum(i => Math.Max(0, i.m_shared.m_maxStackSize - i.m_stack))
                   + EmptySlots(true).Count() * item.m_shared.m_maxStackSize;
        return room >= stack;
    }

    /// <summary>Tops up stacks of the same kind, then takes an empty slot for the rest.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        foreach (var existing in m_inventory.Where(i => SameKind(i, item) && i.m_stack < i.m_shared.m_maxStackSize).ToList())
        {
            int n = Math.Min(item.m_stack, existing.m_shared.m_maxStackSize - existing.m_stack);
            existing.m_stack += n;
            item.m_stack -= n;
        }
        if (item.m_stack > 0)
        {
            item.m_gridPos = EmptySlots(TopFirst(item)).First();
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    /// <summary>Puts amount of item at x,y: a copy in an empty slot, or onto a stack of its kind that has room.</summary>
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool silent = false)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height || amount < 1) return false;
        var at = GetItemAt(x, y);
        if (at == null)
        {
            var copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
        }
        else if (SameKind(at, item) && at.m_stack + amount <= at.m_shared.m_maxStackSize)
            at.m_stack += amount;
        else return false;
        Changed();
        return true;
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        amount = Math.Min(amount, item.m_stack);
        if (!AddItem(item, amount, x, y)) return false;
        fromInventory.RemoveItem(item, amount);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        Changed();
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    protected void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(p => p.name == name);
}
