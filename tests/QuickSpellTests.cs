// The plug-in's jobs and the rules they rest on, played through the example
// host's own scene and commands, as the loader and the game join the plug-in.
using System;
using System.IO;
using System.Reflection;
using GarreRel.FateQuickSpell.Example;
using HarmonyLib;
using Tableflip;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine's state is static, as Unity's is, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreRel.FateQuickSpell.Tests
{
    public sealed class QuickSpellTests : IDisposable
    {
        static readonly string ConfigPath = Path.Combine("BepInEx", "config", QuickSpellPlugin.Guid + ".cfg");
        static readonly MethodInfo CloseMethod = AccessTools.Method(typeof(SpellbookRadialUI), "OnTweenOutBegin");

        readonly StringWriter log = new StringWriter();
        Host host;

        // The settings file is written as a user would edit it, before the game starts.
        void Start(string settings = "", bool aiming = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, settings);
            Console.SetOut(log);
            host = new Host(new[] { "Fireball", "Frost", "Heal", "Shield" }, aiming);
        }

        void Play(params string[] commands)
        {
            foreach (string command in commands)
            {
                host.Play(command);
            }
        }

        string Active()
        {
            return host.Player.GetActiveSpell.spellName;
        }

        void AssertCursorBack()
        {
            Assert.True(Cursor.visible);
            Assert.Equal(new Vector2(400f, 300f), Mouse.current.position.ReadValue());
            Assert.True(host.DrawnCursor.gameObject.activeSelf);
            Assert.Equal(400f, host.DrawnCursor.position.x);
        }

        public void Dispose()
        {
            Engine.Quit();
        }

        [Fact]
        public void LoadWritesTheSettingsPatchesTheWheelAndRunsTheDriver()
        {
            Start();
            string settings = File.ReadAllText(ConfigPath);
            Assert.Contains("[General]", settings);
            Assert.Contains("Enabled = True", settings);
            Assert.Contains("[Wheel]", settings);
            Assert.Contains("FlickPixels = 28", settings);
            Assert.Contains("Diagnostics = True", settings);
            Assert.Contains(QuickSpellPlugin.Guid, Harmony.GetPatchInfo(CloseMethod).Owners);
            Play("wait");
            Assert.Contains("driver running.", log.ToString());
        }

        [Fact]
        public void HoldFlickReleasePicksTheSpellAndGivesTheCursorBack()
        {
            Start();
            Play("hold", "move 40 0");
            Assert.False(Cursor.visible);
            Assert.Equal(new Vector2(683f, 384f), Mouse.current.position.ReadValue());
            Assert.False(host.DrawnCursor.gameObject.activeSelf);
            Play("release");
            Assert.Equal("Frost", Active());
            AssertCursorBack();
        }

        [Fact]
        public void ClosingLosingFocusOrQuittingMidHoldCancels()
        {
            Start();
            Play("hold", "move 40 0", "close", "release");
            Assert.Equal("Fireball", Active());
            AssertCursorBack();
            Play("hold", "move 40 0", "unfocus");
            Assert.Equal("Fireball", Active());
            AssertCursorBack();
            Play("focus", "hold", "move 40 0");
            Engine.Quit();
            Assert.Equal("Fireball", Active());
            AssertCursorBack();
            Assert.False(Harmony.HasAnyPatches(QuickSpellPlugin.Guid));
        }

        [Theory]
        [InlineData("[General]\nEnabled = false", "wait")]
        [InlineData("", "gamepad")]
        public void SwitchedOffOrWithAGamepadTheWheelIsLeftAlone(string settings, string first)
        {
            Start(settings);
            Play(first, "hold", "move 40 0");
            Assert.True(Cursor.visible);
            Assert.Equal(new Vector2(440f, 300f), Mouse.current.position.ReadValue());
            Play("release");
            Assert.Equal("Fireball", Active());
        }

        [Fact]
        public void FlickPixelsAboveTheFlickPicksNothingAndDiagnosticsOffIsQuiet()
        {
            Start("[Wheel]\nFlickPixels = 100\nDiagnostics = false");
            Play("hold", "move 60 0", "release");
            Assert.Equal("Fireball", Active());
            Assert.DoesNotContain("hold started", log.ToString());
            Assert.DoesNotContain("travel=", log.ToString());
        }

        [Fact]
        public void AfterANewLevelAPickWorksOnTheNewWheel()
        {
            Start();
            Play("hold", "move 40 0", "release", "level", "hold", "move 0 -40", "release");
            Assert.Equal("Heal", Active());
        }

        [Fact]
        public void WithTheAimingPlugInItsCursorStandsDownWhileTheWheelIsHeld()
        {
            Start(aiming: true);
            Assert.Contains("FATE Aiming found: its cursor handling stands down while the wheel is held (4 hooks).", log.ToString());
            Type driverType = AccessTools.TypeByName("GarreRel.FateAiming.AimingPlugin+Driver");
            UnityEngine.Object aimingDriver = Resources.FindObjectsOfTypeAll(driverType)[0];
            Play("hold", "move 40 0");
            AccessTools.Method(driverType, "ForceCursorVisible").Invoke(aimingDriver, null);
            Assert.False(Cursor.visible);
            Play("release");
            Cursor.visible = false;
            Play("wait");
            Assert.True(Cursor.visible);
        }

        [Fact]
        public void TheActiveSpellsSlotStartsHighlighted()
        {
            Start();
            Play("hold", "move 40 0", "release");
            UtilityTG.Selected = null;
            Play("hold");
            Assert.Equal("Slot 1", UtilityTG.Selected.name);
        }

        [Fact]
        public void TheHeldSlotKeepsTheHighlightWhileItScoresWithinTheMargin()
        {
            Start();
            // The second move leaves right 0.08 behind up; the third, 0.61.
            Play("hold", "move 40 0", "move 0 42");
            Assert.Equal("Slot 1", UtilityTG.Selected.name);
            Play("move 0 60");
            Assert.Equal("Slot 0", UtilityTG.Selected.name);
        }

        [Theory]
        [InlineData(300, 1)]
        [InlineData(1, 120)]
        public void AJumpOverAFifthOfTheScreenOrASlowDriftPicksNothing(int pixels, int frames)
        {
            Start();
            Play("hold");
            for (int frame = 0; frame < frames; frame++)
            {
                Play("move " + pixels + " 0");
            }
            Play("release");
            Assert.Equal("Fireball", Active());
        }

        [Fact]
        public void ASlotWithNoSpellBehindItIsNeverPicked()
        {
            Start();
            host.Player.ActiveSpellWheel[1] = null;
            Play("hold", "move 40 0");
            Assert.Equal("Slot 0", UtilityTG.Selected.name);
        }

        [Fact]
        public void ARefusedSwitchLeavesTheSpellAndSaysSo()
        {
            Start();
            Harmony refusal = new Harmony("tests.refuse");
            refusal.Patch(AccessTools.Method(typeof(Player), "SetActiveSpell"),
                prefix: new HarmonyMethod(typeof(QuickSpellTests), nameof(Refuse)));
            try
            {
                Play("hold", "move 40 0", "release");
            }
            finally
            {
                refusal.UnpatchAll("tests.refuse");
            }
            Assert.Equal("Fireball", Active());
            Assert.Contains("Could not switch to Frost; the active spell is unchanged.", log.ToString());
        }

        static bool Refuse(ref bool __result)
        {
            __result = false;
            return false;
        }
    }
}
