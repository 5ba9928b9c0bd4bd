/*
 * Keeps per-container slot reservations as text in the container's ZDO. `Load` parses the stored
 * text. `Change` formats only the changed slots, applying them directly when this client owns the
 * ZDO and sending them by RPC otherwise. `Register` binds a handler on each container that merges
 * incoming changes when this client is the owner, or relays them once toward it.
 */
using System.Collections.Generic;
using ZIM.Rules;

namespace ZIM;

// The reservation map of a container, stored in its ZDO as text (ReservationText) under one key; only the ZDO's
// owner writes it, other clients forward their changes by RPC.
internal static class ContainerReservations
{
  internal const string ZdoKey = "ZIM.Reservations"; // The ZDO key
  internal const string rpc_changeReservations = "ZIM_ChangeReservations"; // ZIM-namespaced RPC: no collision with Valheim's own names

  private static readonly ReservationText text = new();

  internal static Dictionary<Slot, string> Load(Container container)
  {
    ZDO zdo = ZdoOf(container);
    // An invalid network view yields an empty map.
    return zdo != null ? text.Parse(zdo.GetString(ZdoKey, "")) : new Dictionary<Slot, string>();
  }

  // Applies the changes (the slots' new reservations, or empty for release) on the ZDO's owner only.
  // Peers forward their changes by RPC; the owner merges each change into the current map.
  internal static void Change(Container container, IReadOnlyDictionary<Slot, string> changes)
  {
    // Returns without sending when there are no changes or the network view is invalid.
    if (changes.Count == 0 || ZdoOf(container) == null) return;
    string changesText = ReservationText.Format(changes);
    if (container.m_nview.IsOwner())
    {
      ApplyAsOwner(container, changesText);
    }
    else
    {
      // `false` marks a first send; a receiver that is not the owner relays it with `true`.
      container.m_nview.InvokeRPC(rpc_changeReservations, changesText, false);
    }
  }

  // Binds the change handler to the container; unregistering first makes re-registering replace the previous handler.
  internal static void Register(Container container)
  {
    container.m_nview.Unregister(rpc_changeReservations);
    container.m_nview.Register<string, bool>(rpc_changeReservations, (sender, changesText, forwarded) =>
      {
        if (ZdoOf(container) == null) return;
        if (container.m_nview.IsOwner())
        {
          ApplyAsOwner(container, changesText);
        }
        else if (!forwarded) // Relay once: never re-broadcast a forwarded change
        {
          container.m_nview.InvokeRPC(rpc_changeReservations, changesText, true);
        }
      });
  }

  /// <summary>
  /// Reads the whole current map, merges the changes into it and writes the whole map back under
  /// the one key.
  /// </summary>
  private static void ApplyAsOwner(Container container, string changesText)
  {
    Dictionary<Slot, string> map = Load(container);
    ReservationText.ApplyChanges(map, changesText);
    ZdoOf(container).Set(ZdoKey, ReservationText.Format(map));
  }

  private static ZDO ZdoOf(Container container)
  {
    return container && container.m_nview && container.m_nview.IsValid() ? container.m_nview.GetZDO() : null;
  }

}

// Registers each container's reservation RPC as the container comes to life.
[HarmonyLib.HarmonyPatch(typeof(Container), "Awake")]
internal static class ContainerReservationsRegistration
{
  [HarmonyLib.HarmonyPostfix]
  static void Awake(Container __instance) => ContainerReservations.Register(__instance);
}
