using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Cleverous.Prodigy;
using Cleverous.Prodigy.Input;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Tableflip;

namespace GarreRel.FateQuickSpell
{
    [BepInPlugin(Guid, "FATE Quick Spell", "0.3.1")]
    public sealed class QuickSpellPlugin : BaseUnityPlugin
    {
        public const string Guid = "garrerel.fate.quickspell";

        // How far a different slot's direction must win before the highlight
        // follows, so wobbling just off the centre does not flip between two.
        const float Hysteresis = 0.12f;

        // Flick distance decays so old movement does not linger; this is the
        // per-second survival of it.
        const float TravelDecay = 0.02f;

        // How long the wheel key may be held before a missing panel is
        // declared missing. The key can be down a frame or two before the
        // panel opens, and resting on the key the whole time is normal.
        const float PanelGrace = 0.35f;

        static QuickSpellPlugin active;
        static ManualLogSource log;
        static Driver driver;

        Harmony harmony;
        ConfigEntry<bool> modEnabled;
        ConfigEntry<float> flick;
        ConfigEntry<bool> debug;
        bool stopped;
        float nextStepLog;

        // FATE Aiming also moves the cursor, so both say plainly whether they
        // have found each other.
        static bool aimingJoined;
        static bool cursorGuarded;

        // The cursor handling is one flag plus what to put back: every frame
        // the wheel is open the fake cursor stays hidden and a locked cursor
        // is only confined, Unity's hardware cursor included.
        bool open;
        int selected = -1;
        int lastFrame = -1;
        Vector2 travel;
        Vector2 lastPointer;
        bool pointerKnown;

        SpellbookRadialUI panel;
        bool wheelHeld;
        bool cursorSaved;
        bool arrowWasActive;
        bool cursorVisible;
        CursorLockMode cursorLock;
        Vector2 pointerHome;
        static CursorManager cursorManager;
        static PropertyInfo virtualCursor;
        static AccessTools.FieldRef<PlayerUI, SpellbookRadialUI> wheelField;

        void Awake()
        {
            active = this;
            log = Logger;
            modEnabled = Config.Bind("General", "Enabled", true,
                "Pick spells by the direction of the mouse. Off leaves the game's own click-to-select wheel alone.");
            flick = Config.Bind("Wheel", "FlickPixels", 28f,
                "How far the mouse must travel, in pixels, before a direction is chosen. Lower picks a spell sooner; higher needs a more deliberate flick.");
            debug = Config.Bind("Wheel", "Diagnostics", true,
                "Log each wheel hold and the spell it picks. Turn off once it works.");
            harmony = new Harmony(Guid);
            // Only a prefix is given, so Closing runs before the game's own close logic.
            Patch("OnTweenOutBegin", "Closing");
            JoinAiming();
            EnsureDriver();
            // The driver is re-created on each scene load if it has gone; DontDestroyOnLoad
            // normally keeps it alive.
            SceneManager.sceneLoaded += (_, __) => EnsureDriver();
            Logger.LogInfo("FATE Quick Spell 0.3.1 ready; hold the spell wheel key, flick the mouse, release.");
        }

        void Patch(string method, string prefix = null, string postfix = null)
        {
            try
            {
                MethodInfo target = AccessTools.Method(typeof(SpellbookRadialUI), method, Type.EmptyTypes);
                if (target == null)
                {
                    Logger.LogWarning("SpellbookRadialUI." + method + " is missing; that part of the wheel is off.");
                    return;
                }
                harmony.Patch(target,
                    prefix == null ? null : new HarmonyMethod(typeof(QuickSpellPlugin), prefix) { priority = Priority.VeryHigh },
                    postfix == null ? null : new HarmonyMethod(typeof(QuickSpellPlugin), postfix));
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Could not patch SpellbookRadialUI." + method + ": " + exception.Message);
            }
        }

        void JoinAiming()
        {
            try
            {
                Type aiming = AccessTools.TypeByName("GarreRel.FateAiming.AimingPlugin+Driver");
                if (aiming == null)
                {
                    Log("FATE Aiming is not installed; the wheel hides the cursor on its own.");
                    return;
                }
                // Each of FATE Aiming's cursor methods is skipped while the
                // wheel holds the cursor.
                string[] methods = { "RestoreGameCursor", "PlaceCursorRect", "PinCursorRect", "ForceCursorVisible" };
                int hooked = 0;
                foreach (string name in methods)
                {
                    MethodInfo target = AccessTools.Method(aiming, name);
                    if (target == null)
                    {
                        continue;
                    }
                    harmony.Patch(target,
                        prefix: new HarmonyMethod(typeof(QuickSpellPlugin), "AimingCursor") { priority = Priority.VeryHigh });
                    hooked++;
                }
                // Only when at least one method is hooked does FATE Aiming stand down; otherwise
                // this add-on handles the cursor alone.
                aimingJoined = hooked > 0;
                if (aimingJoined)
                {
                    Log("FATE Aiming found: its cursor handling stands down while the wheel is held (" + hooked + " hooks).");
                }
                else
                {
                    Logger.LogWarning("FATE Aiming is loaded but its cursor methods moved; the wheel hides the cursor on its own.");
                }
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Could not join FATE Aiming's cursor handling: " + exception.Message);
            }
        }

        /// <summary>
        /// This is a Harmony prefix: returning false skips the original FATE Aiming method. It runs
        /// only while the wheel holds the cursor.
        /// </summary>
        static bool AimingCursor()
        {
            return !cursorGuarded;
        }

        static void EnsureDriver()
        {
            if (driver != null)
            {
                return;
            }
            GameObject host = new GameObject("FATE.QuickSpellDriver");
            DontDestroyOnLoad(host);
            driver = host.AddComponent<Driver>();
            Log("driver attached.");
        }

        internal static void Log(string message)
        {
            if (log != null)
            {
                log.LogInfo(message);
            }
        }

        internal static void Warn(string message)
        {
            if (log != null)
            {
                log.LogWarning(message);
            }
        }

        static readonly AccessTools.FieldRef<SpellbookRadialUI, SpellSlot[]> Slots =
            AccessTools.FieldRefAccess<SpellbookRadialUI, SpellSlot[]>("spellSlots");

        /// <summary>
        /// This is a Harmony prefix on OnTweenOutBegin, the wheel's close animation. It only runs
        /// if the patch target was found.
        /// </summary>
        static void Closing(SpellbookRadialUI __instance)
        {
            QuickSpellPlugin plugin = active;
            if (plugin == null)
            {
                return;
            }
            InputBroker broker = SingletonBehaviour<InputBroker>.Instance;
            // A key still down means the wheel is closing while the hold goes
            // on; the choice is then dropped rather than applied.
            plugin.Finish(broker == null || !broker.HoldingSpellWheel);
        }

        static bool MouseMode()
        {
            // Any connected gamepad or joystick turns the mod off, even if the mouse is in use.
            return Gamepad.current == null && Joystick.current == null;
        }

        float holdingSince = -1f;

        /// <summary>
        /// This runs every frame from Driver.Update. A release while open commits the pick. Begin
        /// may leave open false (mod off, controller, no panel), in which case StepFrame is
        /// skipped.
        /// </summary>
        void Tick()
        {
            InputBroker broker = SingletonBehaviour<InputBroker>.Instance;
            bool holding = broker != null && broker.HoldingSpellWheel;
            if (holding != wheelHeld)
            {
                wheelHeld = holding;
                if (debug.Value)
                {
                    Log("wheel key " + (holding ? "down" : "up") + ".");
                }
            }
            if (!holding)
            {
                // The grace timer restarts at every release, so PanelGrace is measured per hold.
                holdingSince = -1f;
                if (open)
                {
                    Finish(true);
                }
                return;
            }
            if (!open)
            {
                Begin();
            }
            if (open)
            {
                StepFrame();
            }
        }

        SpellbookRadialUI Panel()
        {
            // The panel belongs to the scene it was built in; a remembered
            // fallback from an earlier run is nothing but a risk now.
            if (panel != null && panel.gameObject != null && panel.gameObject.scene.IsValid())
            {
                return panel;
            }
            panel = null;

            // The game's own accessor names the panel bound to this player.
            try
            {
                PlayerUI ui = SimpleSingletonBehaviour<PlayerUI>.Instance;
                if (ui != null)
                {
                    wheelField = wheelField ?? AccessTools.FieldRefAccess<PlayerUI, SpellbookRadialUI>("spellWheelUI");
                    panel = wheelField(ui);
                }
            }
            catch
            {
                // If the field ever moves, the object search below still
                // finds the panel.
            }

            if (panel == null)
            {
                // Not FindObjectOfType: that ignores the inactive panel.
                UnityEngine.Object[] panels = Resources.FindObjectsOfTypeAll(typeof(SpellbookRadialUI));
                foreach (UnityEngine.Object found in panels)
                {
                    SpellbookRadialUI candidate = found as SpellbookRadialUI;
                    if (candidate == null || candidate.gameObject == null)
                    {
                        continue;
                    }
                    if (!candidate.gameObject.scene.IsValid())
                    {
                        continue; // a prefab
                    }
                    // An inactive panel in a loaded scene is kept as a fallback, but an active one
                    // found later wins and returns at once.
                    panel = candidate;
                    if (candidate.isActiveAndEnabled)
                    {
                        return panel;
                    }
                }
            }
            return panel;
        }

        void Begin()
        {
            if (!modEnabled.Value)
            {
                if (debug.Value)
                {
                    Log("wheel key held with the mod switched off.");
                }
                return;
            }
            if (!MouseMode())
            {
                // The game's stick wheel is turned from the controller, so the
                // mod stays out of its way rather than fighting it.
                if (debug.Value)
                {
                    Log("a controller is connected; the mod stays out of the wheel.");
                }
                return;
            }
            // Begin runs every frame of a hold until open is set, which is what lets the grace
            // timer below run out.
            SpellbookRadialUI candidate = Panel();
            if (candidate == null)
            {
                // The key is down but the game has not opened anything we can
                // drive. Watch for a while before saying it, because the panel
                // is still building a few frames into the hold.
                if (holdingSince < 0f)
                {
                    holdingSince = Time.unscaledTime;
                }
                if (Time.unscaledTime - holdingSince < PanelGrace)
                {
                    return;
                }
                // After the grace period this warns on every frame the key stays held and no panel
                // is found.
                Warn("wheel key held but no spell wheel panel was found; the mod stays out of it.");
                return;
            }
            SpellSlot[] slots = Slots(candidate);
            if (slots == null || slots.Length == 0)
            {
                Warn("wheel opened with no slots; nothing to pick.");
                return;
            }
            // From here on open is true even when no starting highlight is found. The cursor is
            // hidden before the early return that follows.
            open = true;
            travel = Vector2.zero;
            selected = -1;

            HidePointer();
            List<SpellData> wheel = Wheel();
            if (debug.Value)
            {
                Log("hold started: spells=" + (wheel == null ? 0 : wheel.Count) + ", slots=" + slots.Length
                    + ", panel " + (candidate.isActiveAndEnabled ? "up" : "not up") + ".");
            }
            Player player = Player.PlayerChar;
            SpellData activeSpell = player == null ? null : player.GetActiveSpell;
            if (activeSpell == null)
            {
                return;
            }
            List<SpellData> ring = player.ActiveSpellWheel;
            for (int index = 0; index < slots.Length; index++)
            {
                SpellSlot slot = slots[index];
                if (slot == null || !slot.gameObject.activeSelf || slot.ActiveSpell != activeSpell)
                {
                    continue;
                }
                // Only a slot with a spell behind it in the player's own list
                // starts out highlighted.
                if (ring != null && index >= ring.Count)
                {
                    continue;
                }
                if (ring == null || ring[index] != null)
                {
                    Highlight(slots[index], index);
                    return;
                }
            }
        }

        void StepFrame()
        {
            // Tick can reach here more than once per frame; this guard makes sure travel decays
            // and accumulates only once per frame.
            if (lastFrame == Time.frameCount)
            {
                return;
            }
            lastFrame = Time.frameCount;

            if (panel == null)
            {
                return;
            }
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return;
            }
            Vector2 pointer = mouse.position.ReadValue();
            if (!pointerKnown)
            {
                lastPointer = pointer;
                pointerKnown = true;
            }
            Vector2 delta = pointer - lastPointer;
            lastPointer = pointer;
            // Ignore any jump larger than a fifth of the screen. Relative
            // mouse input or a focus change can report a huge motion in a
            // single frame; treating it as real would select from nowhere.
            float guard = Screen.width * 0.2f;
            if (delta.sqrMagnitude > guard * guard)
            {
                delta = Vector2.zero;
            }
            // Decay is frame-rate independent: after one second a flick keeps TravelDecay (2%) of
            // its length, e.g. 0.02^(1/60) ≈ 0.937 per frame at 60 fps. The decayed sum is what
            // must reach FlickPixels.
            travel = travel * Mathf.Pow(TravelDecay, Time.unscaledDeltaTime) + delta;
            // The pointer is warped back to the centre every frame, so each delta is the motion
            // since the last warp. lastPointer is reset there too, or the warp itself would count
            // as movement.
            PinPointer();

            SpellSlot[] slots = Slots(panel);
            if (slots == null || slots.Length == 0)
            {
                return;
            }
            if (debug.Value && Time.unscaledTime >= nextStepLog)
            {
                nextStepLog = Time.unscaledTime + 0.5f;
                List<SpellData> wheelLog = Wheel();
                Log("wheel: travel=" + travel.magnitude.ToString("0.0") + "px needs " + flick.Value.ToString("0.0")
                    + ", slots=" + slots.Length + ", spells=" + (wheelLog == null ? 0 : wheelLog.Count));
            }
            // With the default 28 px, slow drift that decays before adding up never picks a slot.
            if (travel.magnitude < flick.Value)
            {
                // A direction needs an actual flick; the inputs resting at the
                // centre do not choose anything.
                return;
            }
            Vector2 direction = travel.normalized;
            // The centre is the average of the active slots, not the screen centre, so a wheel
            // drawn off-centre still gives the right directions.
            Vector2 centre = Centre(slots);
            List<SpellData> wheel = Wheel();
            int best = -1;
            float bestScore = -1f;
            for (int index = 0; index < slots.Length; index++)
            {
                SpellSlot slot = slots[index];
                if (slot == null || slot.ActiveSpell == null || !slot.gameObject.activeSelf)
                {
                    continue;
                }
                // The ring of spells and the slots do not have to agree in
                // length; a slot with no spell behind it is not selectable.
                if (wheel != null && (index >= wheel.Count || wheel[index] == null))
                {
                    continue;
                }
                // Slot positions are world positions of the UI transforms, measured from the mean
                // of the active slots. Only x and y count, and only their relative direction
                // matters.
                Vector2 offset = new Vector2(slot.transform.position.x, slot.transform.position.y) - centre;
                // A slot within 1 unit of the centre has no usable direction; normalizing it would
                // give a meaningless score.
                if (offset.sqrMagnitude < 1f)
                {
                    continue; // the centre slot is not a direction
                }
                // The score is the cosine between the slot's direction from the centre and the
                // flick, from -1 to 1. bestScore starts at -1, so the first usable slot always
                // becomes best, even one pointing directly away.
                float score = Vector2.Dot(offset.normalized, direction);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = index;
                }
            }
            // Re-highlighting the already selected slot is skipped, so the game's selection call
            // and the log line fire only on a real change.
            if (best < 0 || best == selected)
            {
                return;
            }
            // Hysteresis: the held slot keeps the highlight while its direction scores within 0.12
            // of the winner's. For example, a held slot at 0.90 still beats a new best of 1.00,
            // because 0.90 ≥ 0.88.
            if (selected >= 0 && selected < slots.Length && slots[selected] != null)
            {
                Vector2 held = new Vector2(slots[selected].transform.position.x, slots[selected].transform.position.y) - centre;
                if (held.sqrMagnitude >= 1f && Vector2.Dot(held.normalized, direction) >= bestScore - Hysteresis)
                {
                    return; // the held slot is still the best match
                }
            }
            Highlight(slots[best], best);
        }

        static List<SpellData> Wheel()
        {
            Player player = Player.PlayerChar;
            return player == null ? null : player.ActiveSpellWheel;
        }

        static Vector2 Centre(SpellSlot[] slots)
        {
            Vector2 sum = Vector2.zero;
            int count = 0;
            for (int index = 0; index < slots.Length; index++)
            {
                SpellSlot slot = slots[index];
                if (slot == null || !slot.gameObject.activeSelf)
                {
                    continue;
                }
                sum += new Vector2(slot.transform.position.x, slot.transform.position.y);
                count++;
            }
            // With no active slots this returns the zero vector rather than dividing by zero.
            return count == 0 ? sum : sum / count;
        }

        void Highlight(SpellSlot slot, int index)
        {
            selected = index;
            // The game's own highlight, through its own call.
            try
            {
                // Any exception from the game's selection call is swallowed; selected is already
                // updated, so the pick still counts.
                UtilityTG.SetSelected(slot.gameObject);
            }
            catch
            {
            }
            if (debug.Value)
            {
                Logger.LogInfo("Spell wheel: slot " + index + " (" + (slot.ActiveSpell == null ? "empty" : slot.ActiveSpell.spellName) + ").");
            }
        }

        /// <summary>
        /// commit false drops the choice but still restores the pointer. Calling this a second time
        /// does nothing, because open is cleared first.
        /// </summary>
        void Finish(bool commit)
        {
            if (!open)
            {
                return;
            }
            open = false;
            pointerKnown = false;
            int pick = selected;
            selected = -1;
            RestorePointer();

            // No flick during the hold and no starting highlight leaves pick at -1, so the active
            // spell stays as it was.
            if (!commit || pick < 0)
            {
                return;
            }
            Player player = Player.PlayerChar;
            List<SpellData> wheel = player == null ? null : player.ActiveSpellWheel;
            if (player == null || wheel == null || pick >= wheel.Count)
            {
                return;
            }
            SpellData data = wheel[pick];
            if (data == null)
            {
                return;
            }
            try
            {
                if (player.SetActiveSpell(data))
                {
                    Logger.LogInfo("Spell wheel picked " + data.spellName + ".");
                }
                else
                {
                    Logger.LogInfo("Could not switch to " + data.spellName + "; the active spell is unchanged.");
                }
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Spell switch failed: " + exception.Message);
            }
        }

        // LateUpdate, after the game's own Update has moved both cursors. The
        // fake cursor is hidden and a locked cursor is only confined on every
        // frame the wheel is open.
        internal void Guard()
        {
            if (!open)
            {
                return;
            }
            try
            {
                if (Cursor.visible)
                {
                    Cursor.visible = false;
                }
                RectTransform arrow = CursorRect();
                if (arrow != null && arrow.gameObject.activeSelf)
                {
                    arrow.gameObject.SetActive(false);
                }
                if (Cursor.lockState == CursorLockMode.Locked)
                {
                    Cursor.lockState = CursorLockMode.Confined;
                }
            }
            catch
            {
                // A hardware cursor that cannot be switched off this frame is
                // trusted to catch up next frame; nothing else is touched.
            }
        }

        void Focus(bool focused)
        {
            // Losing focus mid-hold cancels the pick and gives the cursor back, so it is not left
            // hidden while the window is in the background.
            if (!focused && open)
            {
                Finish(false);
            }
        }

        /// <summary>
        /// stopped guards against running twice. The patches are removed only after an open wheel
        /// has restored the cursor.
        /// </summary>
        void Shutdown()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            if (open)
            {
                Finish(false);
            }
            harmony?.UnpatchAll(Guid);
        }

        // ---- The pointer ---------------------------------------------- //

        // While the wheel is open the system cursor and the game's fake one
        // are hidden and the mouse is held at the screen centre; on close both
        // go back to where the pointer was.
        void HidePointer()
        {
            // cursorSaved makes this idempotent. A second call must not overwrite the saved state
            // with the already-hidden one.
            if (cursorSaved)
            {
                return;
            }
            cursorSaved = true;
            // While this is set, AimingCursor returns false and Harmony skips each of FATE
            // Aiming's hooked cursor methods.
            cursorGuarded = true;
            Mouse mouse = Mouse.current;
            // Without a mouse the home position is (0,0). RestorePointer only warps when a mouse
            // exists, but the fake cursor would still be placed there.
            pointerHome = mouse == null ? Vector2.zero : mouse.position.ReadValue();
            cursorVisible = Cursor.visible;
            cursorLock = Cursor.lockState;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Confined;

            arrowWasActive = false;
            RectTransform arrow = CursorRect();
            if (arrow != null)
            {
                arrowWasActive = arrow.gameObject.activeSelf;
                if (arrowWasActive)
                {
                    arrow.gameObject.SetActive(false);
                }
            }
            // The pointer is forced to be re-read after the warp, then PinPointer marks it known
            // at the centre.
            pointerKnown = false;
            PinPointer();
        }

        // The screen centre, rounded to a whole pixel.
        void PinPointer()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return;
            }
            // At 1366×768 the centre is (683, 384). Rounding to whole pixels means the warp target
            // matches the position read back.
            Vector2 centre = new Vector2(
                Mathf.Round(Screen.width * 0.5f),
                Mathf.Round(Screen.height * 0.5f));
            mouse.WarpCursorPosition(centre);
            lastPointer = centre;
            pointerKnown = true;
            Cursor.visible = false;
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
        }

        void RestorePointer()
        {
            if (!cursorSaved)
            {
                return;
            }
            cursorSaved = false;

            RectTransform arrow = CursorRect();
            if (arrow != null && arrowWasActive)
            {
                arrow.gameObject.SetActive(true);
                // The fake cursor is put back at the saved pointer spot, not at the screen centre
                // where the mouse was pinned.
                arrow.position = new Vector3(pointerHome.x, pointerHome.y, 0f);
            }
            arrowWasActive = false;

            Mouse mouse = Mouse.current;
            if (mouse != null)
            {
                // The hardware cursor goes back to where it was when the hold began. It stays
                // hidden and confined until the saved state is applied on the next lines.
                mouse.WarpCursorPosition(pointerHome);
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Confined;
            }
            Cursor.visible = cursorVisible;
            // A locked cursor comes back only confined, the same rule Guard and PinPointer keep
            // while the wheel is open. Any other saved lock state is restored as it was.
            Cursor.lockState = cursorLock == CursorLockMode.Locked ? CursorLockMode.Confined : cursorLock;
            // This is cleared last, so FATE Aiming's cursor methods stay skipped until the cursor
            // state has been fully put back.
            cursorGuarded = false;
        }

        static RectTransform CursorRect()
        {
            try
            {
                virtualCursor = virtualCursor ?? typeof(CursorManager).GetProperty("VirtualCursor", BindingFlags.Public | BindingFlags.Instance);
                if (virtualCursor == null)
                {
                    return null;
                }
                // The cached manager is searched for again once its scene unloads.
                if (cursorManager == null || cursorManager.gameObject == null || !cursorManager.gameObject.scene.IsValid())
                {
                    // Prefer a manager whose object is active; otherwise keep
                    // the first one found in a loaded scene.
                    cursorManager = null;
                    UnityEngine.Object[] managers = Resources.FindObjectsOfTypeAll(typeof(CursorManager));
                    foreach (UnityEngine.Object found in managers)
                    {
                        CursorManager manager = found as CursorManager;
                        if (manager == null || manager.gameObject == null || !manager.gameObject.scene.IsValid())
                        {
                            continue;
                        }
                        if (cursorManager == null)
                        {
                            cursorManager = manager;
                        }
                        if (manager.gameObject.activeInHierarchy)
                        {
                            cursorManager = manager;
                            break;
                        }
                    }
                }
                return cursorManager == null ? null : virtualCursor.GetValue(cursorManager) as RectTransform;
            }
            catch
            {
                return null;
            }
        }

        sealed class Driver : MonoBehaviour
        {
            bool failed;

            void Start()
            {
                QuickSpellPlugin.Log("driver running.");
            }

            /// <summary>
            /// An exception is logged only the first time; later ticks keep running but fail
            /// quietly.
            /// </summary>
            void Update()
            {
                QuickSpellPlugin plugin = active;
                if (plugin == null)
                {
                    QuickSpellPlugin.Log("driver has no plugin instance.");
                    // With no plugin instance the driver disables itself rather than logging every
                    // frame.
                    enabled = false;
                    return;
                }
                try
                {
                    plugin.Tick();
                }
                catch (Exception exception)
                {
                    if (failed)
                    {
                        return;
                    }
                    failed = true;
                    QuickSpellPlugin.Warn("driver tick failed: " + exception);
                }
            }

            void LateUpdate()
            {
                QuickSpellPlugin plugin = active;
                if (plugin != null)
                {
                    plugin.Guard();
                }
            }

            void OnApplicationFocus(bool focused)
            {
                QuickSpellPlugin plugin = active;
                if (plugin != null)
                {
                    plugin.Focus(focused);
                }
            }

            void OnDestroy()
            {
                QuickSpellPlugin plugin = active;
                if (plugin != null)
                {
                    plugin.Shutdown();
                }
            }
        }
    }
}
