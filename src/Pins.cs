/*
 * Marks an item as pinned by the presence of one key in its custom data, and the stored value is
 * never read.
 */
using System.Collections.Generic;

namespace ZIM;

internal static class Pins
{
    internal const string CustomDataKey = "ZIM.Pinned";

    internal static bool IsPinned(ItemDrop.ItemData item) =>
        item?.m_customData != null && item.m_customData.ContainsKey(CustomDataKey);

    internal static void SetPinned(ItemDrop.ItemData item, bool pinned)
    {
        if (item == null || IsPinned(item) == pinned)
            return;
        // A new dictionary is built and assigned rather than editing the current one, so any other
        // holder of the old dictionary sees no change.
        var data = item.m_customData == null
            ? new Dictionary<string, string>()
            : new Dictionary<string, string>(item.m_customData);
        if (pinned)
            data[CustomDataKey] = "1";
        else
            data.Remove(CustomDataKey);
        item.m_customData = data;
    }
}
