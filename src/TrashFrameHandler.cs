/*
 * Each frame, shows the trash can frame only when the gamepad is active and group 1 is focused.
 */
using UnityEngine;

namespace ZIM;

public class TrashFrameHandler : MonoBehaviour
{
  internal GameObject frame;

  protected void Update()
  {
    frame.SetActive(ZInput.IsGamepadActive() && InventoryGui.instance.m_activeGroup == 1);
  }
}
