/*
 * A MelonLoader mod that scales the y component of Physics.gravity by a multiplier taken from
 * configurable presets or fine-tuned by hotkeys. OnInitializeMelon creates the preferences, parses
 * the presets and captures the starting gravity as the base. OnUpdate polls four hotkeys through
 * Keys.Pressed; each one changes the multiplier and then calls Apply, which writes the gravity and
 * starts a timed label. Once per second of unscaled time, Maintain re-applies the scaled gravity,
 * or re-reads the base while the multiplier is 1; a scene load forces that check on the next
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(GBGravity.GravityMod), "GB Gravity", "1.0.0", "GBGravity")]

namespace GBGravity
{
    // Scales the world's gravity by a hotkey-cycled multiplier.
    public class GravityMod : MelonMod
    {
        private MelonPreferences_Entry<string> nextKey, resetKey, upKey, downKey, presetsPref, namesPref;
        private MelonPreferences_Entry<bool> showLabel;
        private MelonPreferences_Entry<float> stepPref;

        private readonly List<float> multipliers = new List<float>();
        private readonly List<string> labels = new List<string>();
        /// <summary>
        /// This fallback base is kept only if reading Physics.gravity throws during initialization.
        /// </summary>
        private Vector3 baseGravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// Position in multipliers and labels; Nudge leaves it alone, so the next preset follows
        /// the last preset chosen.
        /// </summary>
        private int index;
        private float multiplier = 1f;
        /// <summary>
        /// True when the multiplier differs from 1 by more than 0.0001; Maintain uses it to choose
        /// between re-applying gravity and re-reading the base.
        /// </summary>
        private bool modified;
        private float nextCheck;                      // next time we re-assert our gravity
        private string labelText = "";
        private float labelUntil;
        private bool guiBroken;

        public override void OnInitializeMelon()
        {
            MelonPreferences_Category c = MelonPreferences.CreateCategory("GBGravity");
            nextKey = c.CreateEntry("NextPresetKey", "g");
            resetKey = c.CreateEntry("ResetKey", "r");
            upKey = c.CreateEntry("StrongerKey", "equals");
            downKey = c.CreateEntry("WeakerKey", "minus");
            presetsPref = c.CreateEntry("Presets", "1,0.35,0.12,0,2.5");
            namesPref = c.CreateEntry("PresetNames", "Normal,Moon,Float,Zero,Heavy");
            stepPref = c.CreateEntry("FineStep", 0.1f);
            showLabel = c.CreateEntry("ShowLabel", true);

            Keys.Log = s => LoggerInstance.Msg(s);
            ParsePresets();
            // Any exception leaves the default base in place.
            try { baseGravity = Physics.gravity; } catch (Exception) { }

            LoggerInstance.Msg(
                "GB Gravity ready. " + nextKey.Value.ToUpper() + " = next preset, " + resetKey.Value.ToUpper()
                + " = reset, " + upKey.Value + " / " + downKey.Value + " = fine tune. Normal gravity is "
                + baseGravity.y.ToString("0.##", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Values and names are paired by position. An unparsable value is skipped but its name
        /// slot still counts, so "1,x,0.5" with names "A,B,C" yields A and C.
        /// </summary>
        private void ParsePresets()
        {
            multipliers.Clear();
            labels.Clear();
            string[] values = presetsPref.Value.Split(',');
            string[] names = namesPref.Value.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                float v;
                if (float.TryParse(values[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    multipliers.Add(v);
                    // A missing or blank name becomes "Preset N", where N is the number of
                    // multipliers kept so far.
                    labels.Add(i < names.Length && names[i].Trim().Length > 0 ? names[i].Trim() : "Preset " + multipliers.Count);
                }
            }
            // Keeps both lists non-empty so the modulo in NextPreset never divides by zero.
            if (multipliers.Count == 0) { multipliers.Add(1f); labels.Add("Normal"); }
        }

        // A fresh scene can come with a reset gravity, so make sure we are still applied.
        public override void OnSceneWasLoaded(int buildIndex, string sceneName) { nextCheck = 0f; }

        public override void OnUpdate()
        {
            if (Keys.Pressed(nextKey.Value)) NextPreset();
            if (Keys.Pressed(resetKey.Value)) Reset();
            if (Keys.Pressed(upKey.Value)) Nudge(stepPref.Value);
            if (Keys.Pressed(downKey.Value)) Nudge(-stepPref.Value);

            // Unscaled time keeps the check running while the game is paused or slowed.
            if (Time.unscaledTime >= nextCheck)
            {
                nextCheck = Time.unscaledTime + 1f;
                Maintain();
            }
        }

        private void NextPreset()
        {
            // Wraps around, for example from index 4 back to 0 with five presets.
            index = (index + 1) % multipliers.Count;
            multiplier = multipliers[index];
            Apply(labels[index]);
        }

        private void Reset()
        {
            index = 0;
            multiplier = 1f;
            Apply("Normal");
        }

        private void Nudge(float amount)
        {
            // For example, 7.95 plus 0.1 clamps to 8.
            multiplier = Mathf.Clamp(multiplier + amount, -5f, 8f);
            Apply("Custom");
        }

        private void Apply(string name)
        {
            // The tolerance lets float drift count as unchanged, so 0.9 + 0.1 restores the exact
            // base.
            modified = Math.Abs(multiplier - 1f) > 0.0001f;
            Physics.gravity = modified
                ? new Vector3(baseGravity.x, baseGravity.y * multiplier, baseGravity.z)
                : baseGravity;
            labelText = name + " (" + multiplier.ToString("0.##", CultureInfo.InvariantCulture) + "x)";
            labelUntil = Time.unscaledTime + 2.5f;
            LoggerInstance.Msg("Gravity: " + labelText + ", y = " + Physics.gravity.y.ToString("0.##", CultureInfo.InvariantCulture));
        }

        // Something else may reset the value, so keep it applied.
        // We only read the base value while we are NOT modifying, so we never compound ourselves.
        private void Maintain()
        {
            // While unmodified, an outside change to gravity becomes the new base.
            if (!modified) { baseGravity = Physics.gravity; return; }
            float want = baseGravity.y * multiplier;
            // Rewrites gravity only when it has drifted more than 0.001 from the target.
            if (Mathf.Abs(Physics.gravity.y - want) > 0.001f)
                Physics.gravity = new Vector3(baseGravity.x, want, baseGravity.z);
        }

        public override void OnGUI()
        {
            if (guiBroken || !showLabel.Value || Time.unscaledTime > labelUntil) return;
            try
            {
                // A 2160-pixel-high screen gives a scale of 2; anything below 1080 stays at 1.
                float scale = Mathf.Max(1f, Screen.height / 1080f);
                GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
                GUI.Label(new Rect(20f, 20f, 500f, 40f), "Gravity: " + labelText);
                GUI.matrix = Matrix4x4.identity;
            }
            catch (Exception e)
            {
                // The first failure turns the label off for the rest of the session.
                guiBroken = true;
                LoggerInstance.Warning("On-screen label disabled: " + e.Message);
            }
        }
    }
}
