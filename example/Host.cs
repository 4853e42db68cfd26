// The example host: it does the mod loader's and the game's part on the
// stand-ins in stubs/, loads the plug-in, and plays typed input, one frame a line.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Cleverous.Prodigy.Input;
using GarreRel.FateAiming;
using HarmonyLib;
using Tableflip;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GarreRel.FateQuickSpell.Example
{
    public sealed class Host
    {
        readonly string[] spells;
        InputBroker broker;
        SpellbookRadialUI panel;

        public Player Player;
        public RectTransform DrawnCursor;

        public Host(string[] spells, bool aiming)
        {
            this.spells = spells;
            Screen.width = 1366;
            Screen.height = 768;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Gamepad.current = null;
            Mouse.current = new Mouse();
            Mouse.current.WarpCursorPosition(new Vector2(400f, 300f));
            BuildLevel();

            // The loader's part: every plug-in is a component of one kept object.
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            if (aiming)
            {
                LoadAiming(manager);
            }
            manager.AddComponent<QuickSpellPlugin>();
        }

        // Kept out of line, so the aiming assembly is loaded only when it is installed.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LoadAiming(GameObject manager)
        {
            manager.AddComponent<AimingPlugin>();
        }

        void BuildLevel()
        {
            broker = new GameObject("InputBroker").AddComponent<InputBroker>();
            Player = new GameObject("Player").AddComponent<Player>();
            GameObject wheel = new GameObject("SpellWheel");
            panel = wheel.AddComponent<SpellbookRadialUI>();
            SpellSlot[] slots = new SpellSlot[spells.Length];
            for (int index = 0; index < spells.Length; index++)
            {
                SpellData data = new SpellData { spellName = spells[index] };
                Player.ActiveSpellWheel.Add(data);
                slots[index] = new GameObject("Slot " + index).AddComponent<SpellSlot>();
                slots[index].ActiveSpell = data;
                // The first slot is straight up and the rest follow clockwise, y up.
                double angle = 2.0 * Math.PI * index / spells.Length;
                slots[index].transform.position = new Vector3(Screen.width * 0.5f + 200f * (float)Math.Sin(angle),
                    Screen.height * 0.5f + 200f * (float)Math.Cos(angle), 0f);
            }
            Player.SetActiveSpell(Player.ActiveSpellWheel[0]);
            AccessTools.FieldRefAccess<SpellbookRadialUI, SpellSlot[]>("spellSlots")(panel) = slots;
            wheel.SetActive(false);
            PlayerUI ui = new GameObject("PlayerUI").AddComponent<PlayerUI>();
            AccessTools.FieldRefAccess<PlayerUI, SpellbookRadialUI>("spellWheelUI")(ui) = panel;

            DrawnCursor = new GameObject("Cursor").AddComponent<RectTransform>();
            Vector2 pointer = Mouse.current.position.ReadValue();
            DrawnCursor.position = new Vector3(pointer.x, pointer.y, 0f);
            new GameObject("CursorManager").AddComponent<CursorManager>().VirtualCursor = DrawnCursor;
        }

        public void Play(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float dx = 0f;
            float dy = 0f;
            switch (words.Length == 0 ? "" : words[0])
            {
                case "hold":
                    broker.HoldingSpellWheel = true;
                    panel.gameObject.SetActive(true);
                    break;
                case "move" when words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
                    && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dy):
                    Mouse.current.WarpCursorPosition(Mouse.current.position.ReadValue() + new Vector2(dx, dy));
                    break;
                case "release":
                    Release();
                    break;
                case "close":
                    panel.OnTweenOutBegin();
                    break;
                case "unfocus":
                    Engine.Focus(false);
                    // The input system lets go of every key when the window loses focus.
                    Release();
                    break;
                case "focus":
                    Engine.Focus(true);
                    break;
                case "gamepad":
                    Gamepad.current = new Gamepad();
                    break;
                case "level":
                    Engine.LoadLevel(BuildLevel);
                    break;
                case "wait":
                    break;
                default:
                    Console.WriteLine("unknown command, skipped: " + line);
                    return;
            }
            Engine.Frame(1f / 60f);
            Vector2 pointer = Mouse.current.position.ReadValue();
            Console.WriteLine("frame " + Time.frameCount + ": " + Player.GetActiveSpell.spellName + " active; cursor "
                + (Cursor.visible ? "shown" : "hidden") + " at " + pointer.x + "," + pointer.y + "; drawn cursor "
                + (DrawnCursor.gameObject.activeSelf ? "at " + DrawnCursor.position.x + "," + DrawnCursor.position.y : "off"));
        }

        // The key goes up and the game closes the wheel.
        void Release()
        {
            if (broker.HoldingSpellWheel)
            {
                broker.HoldingSpellWheel = false;
                panel.OnTweenOutBegin();
            }
        }

        public static int Main(string[] args)
        {
            bool aiming = Array.IndexOf(args, "--aiming") >= 0;
            string[] spells = Array.FindAll(args, argument => argument != "--aiming");
            if (spells.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- [--aiming] SPELL [SPELL ...] < moves.txt");
                Console.WriteLine("one command a frame: hold, move DX DY, release, close, unfocus, focus, gamepad, level, wait");
                return 1;
            }
            Host host = new Host(spells, aiming);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Play(line);
            }
            // The input ends as the game does, by quitting.
            Engine.Quit();
            return 0;
        }
    }
}
