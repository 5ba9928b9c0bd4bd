/*
 * Stand-in for the game's world side (Humanoid, Player, Container, Piece, Ship, ZNetView, ZDO, ZNet,
 * ZInput, Localization, FejdStartup, MessageHud, EffectList): values are kept, RPCs go to the owning
 * view of the same ZDO on this machine, and the gamepad state is what the runner sets. Not the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Humanoid : MonoBehaviour { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public long m_playerID = 1;
    public float m_autoPickupRange = 2f;
    public bool m_teleporting;
    public readonly List<ItemDrop.ItemData> m_equipActions = new List<ItemDrop.ItemData>();

    public Inventory GetInventory() => m_inventory;
    public long GetPlayerID() => m_playerID;
    public bool IsTeleporting() => m_teleporting;
    public bool IsItemEquiped(ItemDrop.ItemData item) => item.m_equipped;
    public void RemoveEquipAction(ItemDrop.ItemData item) => m_equipActions.Remove(item);

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) => item.m_equipped = true;

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) => item.m_equipped = false;

    /// <summary>Picks up auto-pickup drops within range that fit in the inventory.</summary>
    public void AutoPickup(float dt)
    {
        foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
        {
            if (!drop.m_autoPickup || !drop || !drop.gameObject.activeInHierarchy) continue;
            if (Vector3.Distance(drop.transform.position, transform.position) > m_autoPickupRange) continue;
            if (m_inventory.AddItem(drop.m_itemData))
            {
                ItemDrop.s_instances.Remove(drop);
                Destroy(drop.gameObject);
            }
        }
    }

    /// <summary>Drops amount of item from the inventory in front of the player.</summary>
    public ItemDrop DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        UnequipItem(item, false);
        var drop = ItemDrop.DropItem(item, amount, transform.position + new Vector3(0, 0, 1), Quaternion.identity);
        inventory.RemoveItem(item, amount);
        return drop;
    }
}

public class Piece : MonoBehaviour
{
    public long m_creator;
    public bool IsPlacedByPlayer() => m_creator != 0;
}

public class Ship : MonoBehaviour { }

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 6;
    public int m_height = 4;
    public Inventory m_inventory;
    public ZNetView m_nview;
    public Piece m_piece;
    public bool m_inUse;

    protected void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    public void SetInUse(bool inUse) => m_inUse = inUse;

    /// <summary>The use key on the container: a plain use opens the window on it; a held one does nothing here.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        InventoryGui.instance.Show(this);
        return true;
    }
}

public class ZDO
{
    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    public string GetString(string name, string defaultValue = "") => strings.TryGetValue(name, out var v) ? v : defaultValue;
    public void Set(string name, string value) => strings[name] = value;
}

/// <summary>Views that share a ZDO stand for the same object on different clients; one owns it.</summary>
public class ZNetView : MonoBehaviour
{
    private static readonly List<ZNetView> views = new List<ZNetView>();
    private readonly Dictionary<string, Action<long, object[]>> rpcs = new Dictionary<string, Action<long, object[]>>();
    public ZDO m_zdo = new ZDO();
    public bool m_owner = true;
    public long m_peerID = 1;

    protected void Awake() => views.Add(this);

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_owner;
    public ZDO GetZDO() => m_zdo;

    public void Register<T1, T2>(string name, Action<long, T1, T2> f) => rpcs[name] = (sender, args) => f(sender, (T1)args[0], (T2)args[1]);
    public void Unregister(string name) => rpcs.Remove(name);

    /// <summary>Delivers the call to the owner's view of this ZDO.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        views.RemoveAll(v => !v);
        foreach (var view in views.Where(v => v.m_zdo == m_zdo && v.m_owner).ToList())
            if (view.rpcs.TryGetValue(method, out var handler)) handler(m_peerID, parameters);
    }
}

public static class ZNet
{
    public static bool IsSinglePlayer { get; set; } = true;
}

/// <summary>Gamepad state as the runner sets it; "down" holds for the frame of the press.</summary>
public static class ZInput
{
    private static readonly HashSet<string> held = new HashSet<string>();
    private static readonly HashSet<string> down = new HashSet<string>();
    public static bool GamepadActive { get; set; }

    public static bool IsGamepadActive() => GamepadActive;
    public static bool IsTouchActive() => false;
    public static bool GetButton(string name) => held.Contains(name);
    public static bool GetButtonDown(string name) => down.Contains(name);

    public static void Press(string name)
    {
        if (held.Add(name)) down.Add(name);
    }

    public static void Release(string name) => held.Remove(name);
    public static void EndFrame() => down.Clear();
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> words = new Dictionary<string, string>();

    public void AddWord(string key, string value) => words[key] = value;

    /// <summary>Replaces each known $word; unknown ones stay as they are.</summary>
    public string Localize(string text) =>
        string.Join(" ", text.Split(' ').Select(w => w.StartsWith("$") && words.TryGetValue(w.Substring(1), out var t) ? t : w).ToArray());
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    protected void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center }

    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    protected void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(text);
        Console.WriteLine($"[{type}] {text}");
    }
}

public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) =>
        new GameObject[0];
}
