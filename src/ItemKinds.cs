/*
 * Finds an item's data by name through a cache of `ObjectDB` prefabs, rebuilt whenever
 * `ObjectDB.instance` changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZIM;

// The item data behind an item kind: shared.m_name identifies the kind, so resolving it back to its prefab's data
// uses an index built from the Object DB.
internal static class ItemKinds
{
  private static readonly Dictionary<string, ItemDrop.ItemData> byKind = new();
  private static ObjectDB cachedFor;

  internal static ItemDrop.ItemData Find(string kind)
  {
    if (kind == null || !ObjectDB.instance) return null;
    if (cachedFor != ObjectDB.instance) // Rebuilt whenever the Object DB instance changes
    {
      byKind.Clear();
      cachedFor = ObjectDB.instance;
      foreach (GameObject prefab in ObjectDB.instance.m_items)
      {
        ItemDrop item = prefab ? prefab.GetComponent<ItemDrop>() : null;
        // Prefabs without an `ItemDrop` are skipped, and for a duplicate name the first prefab
        // wins.
        if (item && !byKind.ContainsKey(item.m_itemData.m_shared.m_name)) byKind[item.m_itemData.m_shared.m_name] = item.m_itemData;
      }
    }
    // An unknown name returns null.
    byKind.TryGetValue(kind, out ItemDrop.ItemData data);
    return data;
  }
}
