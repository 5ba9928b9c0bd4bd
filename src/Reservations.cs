/*
 * Keeps per-slot reservations, a map from grid slot to a name, in the player's custom data as text
 * with one "x,y=name" line per slot. ReservationText parses that text and caches the last result.
 * It also formats a map back to text and applies change lists in the same format, where an empty
 * name removes the slot. ProtectionSettings turns a config switch into the reservation mode used
 * when planning pickups.
 */
using System.Collections.Generic;
using System.Text;
using ZIM.Rules;

namespace ZIM;

internal static class PlayerReservations
{
    internal const string CustomDataKey = "ZIM.Reservations";
    /// <summary>
    /// One shared parser lets repeated loads of unchanged text reuse its cache.
    /// </summary>
    static readonly ReservationText text = new();

    internal static Dictionary<Slot, string> Load(Player player)
    {
        if (player?.m_customData == null ||
            !player.m_customData.TryGetValue(CustomDataKey, out var saved))
        {
            return new Dictionary<Slot, string>();
        }
        return text.Parse(saved);
    }

    internal static void Save(Player player, IReadOnlyDictionary<Slot, string> reservations)
    {
        if (player == null)
            return;
        // An empty map removes the key instead of saving empty text.
        if (reservations.Count == 0)
            player.m_customData.Remove(CustomDataKey);
        else
            player.m_customData[CustomDataKey] = ReservationText.Format(reservations);
    }
}

internal static class ProtectionSettings
{
    internal static ReservationMode Mode => ZIMConfig.ProtectionConfig.ReservationsBlockOtherItems.Value
        ? ReservationMode.Strict
        : ReservationMode.GiveWay;
}

internal sealed class ReservationText
{
    Dictionary<Slot, string> lastParsed = new();
    string lastParsedText;

    internal Dictionary<Slot, string> Parse(string saved)
    {
        if (string.IsNullOrEmpty(saved))
            return new Dictionary<Slot, string>();
        if (saved != lastParsedText)
        {
            lastParsed = new Dictionary<Slot, string>();
            foreach (var pair in Lines(saved))
            {
                // Lines with an empty name are dropped, and when a slot appears twice the later
                // line wins.
                if (pair.Value.Length > 0)
                    lastParsed[pair.Key] = pair.Value;
            }
            lastParsedText = saved;
        }
        // A copy is returned so callers can change their map without altering the cache.
        return new Dictionary<Slot, string>(lastParsed);
    }

    internal static void ApplyChanges(Dictionary<Slot, string> reservations, string changes)
    {
        foreach (var pair in Lines(changes ?? ""))
        {
            if (pair.Value.Length > 0)
                reservations[pair.Key] = pair.Value;
            else
                reservations.Remove(pair.Key);
        }
    }

    internal static string Format(IEnumerable<KeyValuePair<Slot, string>> reservations)
    {
        var builder = new StringBuilder();
        foreach (var pair in reservations)
        {
            if (builder.Length > 0)
                builder.Append('\n');
            // A null name is written as "x,y=", which Parse drops and ApplyChanges treats as a
            // removal.
            builder.Append(pair.Key.X).Append(',').Append(pair.Key.Y)
                .Append('=').Append(pair.Value ?? "");
        }
        return builder.ToString();
    }

    /// <summary>
    /// The name is everything after the first '=', so "3,1=Wood" yields slot (3,1) and "Wood".
    /// Lines without '=' or without two integer coordinates are skipped.
    /// </summary>
    static IEnumerable<KeyValuePair<Slot, string>> Lines(string text)
    {
        foreach (var line in text.Split('\n'))
        {
            var split = line.IndexOf('=');
            if (split < 0)
                continue;
            var coordinates = line.Substring(0, split).Split(',');
            if (coordinates.Length != 2
                || !int.TryParse(coordinates[0], out var x)
                || !int.TryParse(coordinates[1], out var y))
            {
                continue;
            }
            yield return new KeyValuePair<Slot, string>(new Slot(x, y), line.Substring(split + 1));
        }
    }
}
