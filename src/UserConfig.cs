/*
 * Per-player settings kept across sessions: the item names a player has trash flagged, one name
 * per line in a file per player ID in the config folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;

namespace ZIM;

internal sealed class UserConfig
{
    private static readonly Dictionary<long, UserConfig> players = new();
    private readonly string path;
    private readonly HashSet<string> trashFlagged;

    private UserConfig(string path)
    {
        this.path = path;
        trashFlagged = File.Exists(path) ? new HashSet<string>(File.ReadAllLines(path).Where(l => l.Length > 0)) : new HashSet<string>();
    }

    internal static UserConfig GetPlayerConfig(long playerId)
    {
        if (!players.TryGetValue(playerId, out var config))
            players[playerId] = config = new UserConfig(Path.Combine(Paths.ConfigPath, $"ZIM_player_{playerId}.txt"));
        return config;
    }

    internal bool IsItemNameConsideredTrashFlagged(ItemDrop.ItemData.SharedData item) => trashFlagged.Contains(item.m_name);

    internal void ToggleItemNameTrashFlagging(ItemDrop.ItemData.SharedData item)
    {
        if (!trashFlagged.Remove(item.m_name)) trashFlagged.Add(item.m_name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, trashFlagged.OrderBy(n => n).ToArray());
    }
}
