using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GBGravity
{
    // Hotkeys. Newer Unity builds ship the Input System and have the old Input class switched off,
    // so check the new one first and fall back to the old one.
    public static class Keys
    {
        public static Action<string> Log = s => { };

        private static bool resolved;
        private static bool legacyBroken;
        private static Type kbType;
        private static PropertyInfo current;
        private static PropertyInfo pressedProp;
        private static readonly Dictionary<string, PropertyInfo> keyProps = new Dictionary<string, PropertyInfo>();

        private static void Resolve()
        {
            // Set before scanning, so the lookup runs only once even if no keyboard type is found.
            resolved = true;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The Il2Cpp-prefixed name is tried first.
                Type t = a.GetType("Il2CppUnityEngine.InputSystem.Keyboard") ??
                         a.GetType("UnityEngine.InputSystem.Keyboard");
                if (t != null) { kbType = t; break; }
            }
            if (kbType != null)
                current = kbType.GetProperty("current", BindingFlags.Public | BindingFlags.Static);
            Log("input backend: " + (current != null ? "InputSystem" : "legacy Input"));
        }

        public static bool Pressed(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (!resolved) Resolve();
            try
            {
                if (current != null)
                {
                    object kb = current.GetValue(null, null);
                    if (kb != null)
                    {
                        PropertyInfo p;
                        // Looks up a property named key plus "Key", so "g" becomes "gKey". A null
                        // result is cached too, so an unknown name is only reflected once.
                        if (!keyProps.TryGetValue(key, out p)) { p = kbType.GetProperty(key + "Key"); keyProps[key] = p; }
                        object control = p != null ? p.GetValue(kb, null) : null;
                        if (control != null)
                        {
                            // Taken from the first control found and reused for every key.
                            if (pressedProp == null) pressedProp = control.GetType().GetProperty("wasPressedThisFrame");
                            if (pressedProp != null && (bool)pressedProp.GetValue(control, null)) return true;
                        }
                    }
                }
            }
            catch (Exception) { }

            if (!legacyBroken)
            {
                // The name is matched case-insensitively, so "g" becomes KeyCode.G; a name that is no
                // key code is not pressed. The first exception here turns the legacy path off for all keys.
                try { KeyCode code; return Enum.TryParse(key, true, out code) && Input.GetKeyDown(code); }
                catch (Exception) { legacyBroken = true; }
            }
            return false;
        }
    }
}
