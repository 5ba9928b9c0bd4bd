/*
 * Stand-in for the game's loop, driven by typed commands, one a line, from standard input. It loads
 * the plugin through Host, opens the inventory window with a chest, and after each command prints
 * both grids. Type "help" for the commands. Not the game.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    private const string Help = @"commands:
  press|release|tap <KeyCode>      key or mouse button (Mouse0 left, Mouse1 right, Mouse2 middle)
  point player|chest <x> <y>       pointer over a slot of the player's or the open container's grid
  frame [n] | wait <seconds>       run frames (0.1 s each)
  open [chest|nearby] | close      show the window (with a container) or hide it
  use chest|nearby [hold]          use key on a container: opens it, or held
  pickup <item> <count>            the item lies beside the player; auto pickup runs
  drop                             click outside the window: the held amount is dropped on the ground
  set <key or section/key> = <value>  change a setting
  gamepad on|off | button <name> [down|up]  gamepad state; a button name alone taps it
  buttons | click <name>           list the window's buttons and places / click one (as listed; Player/Trash is the trash can)
  tooltip <x> <y>                  tooltip of a player slot
  messages | new | quit";

    public static void Main(string[] args)
    {
        Host.Load(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "zim-runner"));
        var host = new Host(keepSettings: true);
        Console.WriteLine(host.State());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            try
            {
                if (words[0] == "quit") return;
                if (words[0] == "new") host = new Host(host);
                else if (!Run(host, words, line)) continue;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e));
                continue;
            }
            Console.WriteLine(host.State());
        }
    }

    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    private static bool Run(Host host, string[] w, string line)
    {
        switch (w[0])
        {
            case "press": host.Press(Key(w[1])); break;
            case "release": host.Release(Key(w[1])); break;
            case "tap": host.Tap(Key(w[1])); break;
            case "point": host.Point(w[1] != "player", int.Parse(w[2]), int.Parse(w[3])); host.Frame(); break;
            case "frame": host.Frame(w.Length > 1 ? int.Parse(w[1]) : 1); break;
            case "wait": host.Wait(float.Parse(w[1])); break;
            case "open": host.Open(w.Length < 2 ? null : w[1] == "nearby" ? host.NearbyChest : host.Chest); break;
            case "close": host.Close(); break;
            case "use": host.Use(w[1] == "nearby" ? host.NearbyChest : host.Chest, w.Length > 2 && w[2] == "hold"); break;
            case "pickup": host.DropNear(w[1], int.Parse(w[2])); break;
            case "drop": host.Drop(); break;
            case "set":
                var assignment = line.Substring(line.IndexOf("set", StringComparison.Ordinal) + 3).Split(new[] { '=' }, 2);
                host.Set(assignment[0].Trim(), assignment[1].Trim());
                host.Frame();
                break;
            case "gamepad": ZInput.GamepadActive = w[1] == "on"; host.Frame(); break;
            case "button":
                if (w.Length < 3 || w[2] == "down") { ZInput.Press(w[1]); host.Frame(); }
                if (w.Length < 3 || w[2] == "up") { ZInput.Release(w[1]); host.Frame(); }
                break;
            case "buttons":
                Console.WriteLine("buttons: " + string.Join(", ", host.Buttons().Select(b => Host.NameOf(b) + " " + Host.PlaceOf(b).anchoredPosition
                    + string.Concat(Host.HintsOf(b).Select(h => $" [{h}]").ToArray())).ToArray()));
                return false;
            case "click":
                if (!host.Click(w[1])) Console.WriteLine("no such button");
                break;
            case "tooltip":
                var item = host.Player.GetInventory().GetItemAt(int.Parse(w[1]), int.Parse(w[2]));
                Console.WriteLine(item == null ? "empty slot" : ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, item.m_worldLevel));
                return false;
            case "messages":
                Console.WriteLine(string.Join("\n", MessageHud.instance.m_messages.ToArray()));
                return false;
            case "help":
                Console.WriteLine(Help);
                return false;
            default:
                Console.WriteLine("unknown command; type help");
                return false;
        }
        return true;
    }
}
