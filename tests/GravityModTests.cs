/*
 * Tests that drive GravityMod the way the loader and the game do, and check its console messages
 * and the resulting Physics.gravity. The constructor gives each test its own temporary working
 * directory and resets the shared static values. Start writes a settings file, initializes a new
 * mod and runs one frame. Frame advances unscaled time, marks keys as pressed, then calls OnUpdate
 * before OnGUI and returns only the text written during that frame.
 */
using System;
using System.IO;
using GBGravity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in is static, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GBGravity.Tests
{
    // Drives GravityMod as the loader and the game do: OnInitializeMelon, then frames.
    public class GravityModTests
    {
        /// <summary>
        /// Console output is redirected here and cleared at the start of each frame, so each
        /// frame's return value holds only that frame's messages.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private GravityMod mod;

        /// <summary>
        /// xUnit builds a new instance for every test, so these resets undo whatever the previous
        /// test changed in the static state.
        /// </summary>
        public GravityModTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "UserData"));
            // Start writes its settings file through a relative path, so it lands in this fresh
            // directory.
            Directory.SetCurrentDirectory(dir);
            Console.SetOut(output);
            // Every expected value below scales this -9.81 base, for example Moon's 0.35 × -9.81 =
            // -3.4335.
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Time.unscaledTime = 100f;
            // At a height of 1080 the label draws at scale 1.
            Screen.height = 1080;
            // The keyboard is recreated here because one test sets it to null.
            Keyboard.current = new Keyboard();
        }

        /// <summary>
        /// With no argument, the file holds only the section header, so every setting keeps its
        /// default.
        /// </summary>
        private void Start(string settings = "")
        {
            File.WriteAllText("UserData/MelonPreferences.cfg", "[GBGravity]\n" + settings);
            mod = new GravityMod();
            mod.OnInitializeMelon();
            Frame(0.1f);
        }

        private string Frame(float seconds, params KeyCode[] keys)
        {
            output.GetStringBuilder().Clear();
            Time.unscaledTime += seconds;
            // Keys count as pressed only between this line and the Clear below, so each press
            // lasts exactly one frame.
            Input.pressed.UnionWith(keys);
            mod.OnUpdate();
            mod.OnGUI();
            Input.pressed.Clear();
            return output.ToString();
        }

        private string Press(params KeyCode[] keys) { return Frame(0.1f, keys); }

        /// <summary>
        /// The comparison uses three decimal places, so the float result -3.4335 matches.
        /// </summary>
        private static void AssertY(double expected) { Assert.Equal(expected, Physics.gravity.y, 3); }

        [Fact]
        public void StartNamesTheKeysAndNormalGravity()
        {
            // No settings file: every entry keeps its default.
            mod = new GravityMod();
            mod.OnInitializeMelon();
            Assert.Contains("[GB Gravity] GB Gravity ready. G = next preset, R = reset, equals / minus = fine tune. Normal gravity is -9.81", output.ToString());
        }

        [Fact]
        public void NextPresetCyclesAndRestoresTheBaseExactly()
        {
            Start();
            Assert.Contains("Gravity: Moon (0.35x), y = -3.43", Press(KeyCode.G));
            Assert.Contains("Gravity: Float (0.12x)", Press(KeyCode.G));
            Assert.Contains("Gravity: Zero (0x)", Press(KeyCode.G));
            AssertY(0);
            Assert.Contains("Gravity: Heavy (2.5x)", Press(KeyCode.G));
            AssertY(-24.525);
            Assert.Contains("Gravity: Normal (1x)", Press(KeyCode.G));
            // The exact match shows that 1x puts back the stored base, not a product of earlier
            // multipliers.
            Assert.Equal(-9.81f, Physics.gravity.y);
        }

        [Fact]
        public void ResetGoesToNormalAndTheNextPresetIsTheSecond()
        {
            Start();
            Press(KeyCode.G);
            Press(KeyCode.G);
            // Two presses reach Float, and reset also moves the preset index back, so the next G
            // gives Moon.
            Assert.Contains("Gravity: Normal (1x)", Press(KeyCode.R));
            Assert.Equal(-9.81f, Physics.gravity.y);
            Assert.Contains("Gravity: Moon (0.35x)", Press(KeyCode.G));
        }

        [Fact]
        public void FineTuneStepsFromTheCurrentMultiplier()
        {
            Start();
            // The default step is 0.1, so 1.1 × -9.81 = -10.791.
            Assert.Contains("Gravity: Custom (1.1x)", Press(KeyCode.Equals));
            AssertY(-10.791);
            Press(KeyCode.G);
            // From Moon's 0.35, one step down gives 0.25.
            Assert.Contains("Gravity: Custom (0.25x)", Press(KeyCode.Minus));
            // The index is left alone: the next preset follows Moon.
            Assert.Contains("Gravity: Float (0.12x)", Press(KeyCode.G));

            // Clamped to -5..8.
            Start("FineStep = 5\n");
            Press(KeyCode.Equals);
            // With a step of 5, 1 goes to 6, then 11, which is clamped to 8.
            Assert.Contains("Gravity: Custom (8x)", Press(KeyCode.Equals));
            Press(KeyCode.Minus);
            Press(KeyCode.Minus);
            // Going down from 8 gives 3, then -2, then -7, which is clamped to -5.
            Assert.Contains("Gravity: Custom (-5x)", Press(KeyCode.Minus));
        }

        [Fact]
        public void GravityTheGameSetsIsPutBackAtTheNextCheckOrSceneLoad()
        {
            Start();
            Press(KeyCode.G);
            Physics.gravity = new Vector3(0f, -20f, 0f);
            Frame(0.5f);
            // Half a second later the game's value still stands, so the check does not run on
            // every frame.
            AssertY(-20);
            Frame(0.5f);
            // A second after the game's change, gravity is back at Moon's value on the old base.
            AssertY(-3.4335);
            // A scene load checks at once.
            Physics.gravity = new Vector3(0f, -20f, 0f);
            mod.OnSceneWasLoaded(1, "Level");
            Frame(0.1f);
            AssertY(-3.4335);
        }

        [Fact]
        public void WhileUnchangedTheGamesGravityBecomesTheBase()
        {
            Start();
            Physics.gravity = new Vector3(1f, -5f, 2f);
            Frame(1f);
            Press(KeyCode.G);
            Assert.Equal(1f, Physics.gravity.x);
            // Only y is scaled, 0.35 × -5 = -1.75, while x and z are kept as the game set them.
            AssertY(-1.75);
            Assert.Equal(2f, Physics.gravity.z);
        }

        [Fact]
        public void LabelShowsForTwoAndAHalfSecondsAfterAChange()
        {
            Start();
            Assert.Contains("[screen, scale 1] Gravity: Moon (0.35x)", Press(KeyCode.G));
            // This frame comes 2.3 s after the change, still under 2.5 s.
            Assert.Contains("[screen, scale 1] Gravity: Moon (0.35x)", Frame(2.3f));
            // This frame comes 2.6 s after the change, so nothing is drawn.
            Assert.DoesNotContain("[screen", Frame(0.3f));
        }

        [Fact]
        public void LabelIsNeverShownWithShowLabelFalse()
        {
            Start("ShowLabel = false\n");
            Assert.DoesNotContain("[screen", Press(KeyCode.G));
        }

        [Fact]
        public void LabelIsScaledUpOnATallScreenOnly()
        {
            Screen.height = 2160;
            Start();
            Assert.Contains("[screen, scale 2] Gravity: Moon", Press(KeyCode.G));
            Screen.height = 720;
            // At 720 the scale stays 1 and does not drop below it.
            Assert.Contains("[screen, scale 1] Gravity: Float", Press(KeyCode.G));
        }

        [Fact]
        public void SettingsSetPresetsNamesKeysAndStep()
        {
            Start("Presets = \"1, 3\"\nPresetNames = \"Plain,Triple\"\nNextPresetKey = \"n\"\n"
                + "ResetKey = \"b\"\nStrongerKey = \"u\"\nFineStep = 0.5\n");
            // The spaces after the commas still parse. N moves from Plain, at index 0, to Triple.
            Assert.Contains("Gravity: Triple (3x)", Press(KeyCode.N));
            Assert.Contains("Gravity: Custom (3.5x)", Press(KeyCode.U));
            // Reset always shows "Normal", whatever the first preset is named.
            Assert.Contains("Gravity: Normal (1x)", Press(KeyCode.B));
        }

        [Fact]
        public void PresetsThatDoNotParseAreSkippedAndNoneLeavesNormal()
        {
            Start("Presets = \"1,x,2\"\nPresetNames = \"\"\n");
            // Empty names fall back to "Preset N", and the x entry is dropped.
            Assert.Contains("Gravity: Preset 2 (2x)", Press(KeyCode.G));
            Assert.Contains("Gravity: Preset 1 (1x)", Press(KeyCode.G));
            // None that parses gives one Normal preset.
            Start("Presets = \"x,y\"\n");
            Assert.Contains("Gravity: Normal (1x)", Press(KeyCode.G));
            // With only one preset, the next preset is always the same one.
            Assert.Contains("Gravity: Normal (1x)", Press(KeyCode.G));
        }

        [Fact]
        public void HotkeysComeThroughTheKeyboardOrTheLegacyInput()
        {
            // The unparsable reset key name must not stop the other hotkeys from working.
            Start("WeakerKey = \"t\"\nResetKey = \"nokey\"\n");
            Assert.Contains("Gravity: Moon", Press(KeyCode.G));
            // The keyboard stand-in has no tKey, so T comes through the legacy Input, even with a
            // key name that is no key code.
            Assert.Contains("Gravity: Custom (0.25x)", Press(KeyCode.T));
            Keyboard.current = null;
            // With no keyboard at all, G still arrives through the legacy Input.
            Assert.Contains("Gravity: Float", Press(KeyCode.G));
        }
    }
}
