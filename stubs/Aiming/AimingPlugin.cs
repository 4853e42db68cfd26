// Stand-in for the companion aiming plug-in, which can't be had here. It is an
// assembly of its own, present only when installed, under the names that
// JoinAiming looks up; its driver keeps the game's cursor up every frame.
using System.Runtime.CompilerServices;
using BepInEx;
using Cleverous.Prodigy.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GarreRel.FateAiming
{
    [BepInPlugin("garrerel.fate.aiming", "FATE Aiming", "1.0.0")]
    public sealed class AimingPlugin : BaseUnityPlugin
    {
        void Awake()
        {
            GameObject host = new GameObject("FATE.AimingDriver");
            DontDestroyOnLoad(host);
            host.AddComponent<Driver>();
        }

        // The quick spell plug-in patches these four methods, so none is inlined into Update.
        sealed class Driver : MonoBehaviour
        {
            void Update()
            {
                RestoreGameCursor();
                PlaceCursorRect();
                PinCursorRect();
                ForceCursorVisible();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void RestoreGameCursor()
            {
                Cursor.lockState = CursorLockMode.None;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void PlaceCursorRect()
            {
                RectTransform rect = CursorRect();
                if (rect != null && Mouse.current != null)
                {
                    Vector2 pointer = Mouse.current.position.ReadValue();
                    rect.position = new Vector3(pointer.x, pointer.y, 0f);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void PinCursorRect()
            {
                RectTransform rect = CursorRect();
                if (rect != null)
                {
                    rect.gameObject.SetActive(true);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ForceCursorVisible()
            {
                Cursor.visible = true;
            }

            static RectTransform CursorRect()
            {
                Object[] managers = Resources.FindObjectsOfTypeAll(typeof(CursorManager));
                return managers.Length == 0 ? null : ((CursorManager)managers[0]).VirtualCursor;
            }
        }
    }
}
