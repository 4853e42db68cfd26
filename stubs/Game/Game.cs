// Stand-in for the game's own classes that the plug-in reads, calls or patches.
// The game can't be had here; these hold only what the plug-in uses, and the
// host (example/) builds the scene from them and plays the game's part.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cleverous.Prodigy;
using UnityEngine;

namespace Cleverous.Prodigy
{
    // The game's singletons register themselves as they wake.
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        public static T Instance;

        void Awake()
        {
            Instance = (T)this;
        }
    }

    public class SimpleSingletonBehaviour<T> : MonoBehaviour where T : SimpleSingletonBehaviour<T>
    {
        public static T Instance;

        void Awake()
        {
            Instance = (T)this;
        }
    }
}

namespace Cleverous.Prodigy.Input
{
    public sealed class InputBroker : SingletonBehaviour<InputBroker>
    {
        public bool HoldingSpellWheel;
    }

    public sealed class CursorManager : MonoBehaviour
    {
        // The game's own drawn cursor.
        public RectTransform VirtualCursor { get; set; }
    }
}

namespace Tableflip
{
    public sealed class SpellData
    {
        public string spellName;
    }

    public sealed class SpellSlot : MonoBehaviour
    {
        public SpellData ActiveSpell;
    }

#pragma warning disable CS0169, CS0649 // Private fields are filled in by the scene, as Unity's serializer does.
    public sealed class SpellbookRadialUI : MonoBehaviour
    {
        SpellSlot[] spellSlots;

        // The start of the wheel's close. Harmony patches it, so it is kept a call of its own.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnTweenOutBegin()
        {
            gameObject.SetActive(false);
        }
    }

    public sealed class PlayerUI : SimpleSingletonBehaviour<PlayerUI>
    {
        SpellbookRadialUI spellWheelUI;
    }
#pragma warning restore CS0169, CS0649

    public sealed class Player : MonoBehaviour
    {
        public static Player PlayerChar;

        public List<SpellData> ActiveSpellWheel = new List<SpellData>();
        SpellData activeSpell;

        public SpellData GetActiveSpell
        {
            get { return activeSpell; }
        }

        void Awake()
        {
            PlayerChar = this;
        }

        public bool SetActiveSpell(SpellData data)
        {
            activeSpell = data;
            return true;
        }
    }

    public static class UtilityTG
    {
        // The slot the game shows highlighted.
        public static GameObject Selected;

        public static void SetSelected(GameObject target)
        {
            Selected = target;
        }
    }
}
