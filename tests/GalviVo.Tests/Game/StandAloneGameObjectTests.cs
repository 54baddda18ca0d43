using System.Collections.Generic;
using System.Linq;
using GalviVo.Game.Audio;
using GalviVo.Game.UI;
using UnityEngine;
using Xunit;

namespace GalviVo.Tests.Game
{
    /// <summary>
    /// The game's own behaviours and GUI helpers that stand alone, driven through the Unity stand-in's frame loop.
    /// One class, so they never run at the same time over the stand-in's shared frame state.
    /// </summary>
    [Collection(UnityStandInCollection.Name)]
    public class StandAloneGameObjectTests
    {
        /// <summary>
        /// The label is drawn over the same rect as the slider, so `Host.Click("slider")` lands on
        /// the slider track.
        /// </summary>
        private sealed class SliderPanel : MonoBehaviour
        {
            public float Value = 20f;

            private void OnGUI()
            {
                var rect = new Rect(0f, 0f, 200f, 20f);
                GUI.Label(rect, "slider");
                // The slider's range is 0 to 100, starting from the field's value of 20.
                Value = GalviVoSlider.Horizontal(rect, Value, 0f, 100f);
            }
        }

        private sealed class ThemedPanel : MonoBehaviour
        {
            /// <summary>
            /// These fields capture `GUI.skin` before the scope, inside it, inside a second scope,
            /// and after, for the reference checks in the theme test.
            /// </summary>
            public GUISkin Outside, Inside, InsideAgain, After;
            public GUIStyle Primary;

            private void OnGUI()
            {
                Outside = GUI.skin;
                using (GalviVoUiTheme.Begin(true))
                {
                    Inside = GUI.skin;
                    Primary = GalviVoUiTheme.GetStyle(GalviVoUiTheme.PrimaryButtonStyleName);
                }

                // A second scope checks that the themed skin is reused rather than built again.
                using (GalviVoUiTheme.Begin(true))
                    InsideAgain = GUI.skin;
                After = GUI.skin;
            }
        }

        [Fact]
        public void MusicPlaylistPlaysEveryTrackInTurnThenWrapsAndKeepsTheSavedVolume()
        {
            var first = new GameObject("Music");
            MusicPlaylistPlayer player = first.AddComponent<MusicPlaylistPlayer>();
            // The starting volume is kept so it can be restored at the end, because the volume set
            // here carries over to the next player.
            float previous = player.Volume;
            player.Volume = 1.7f;
            // 1.7 is clamped to 1.
            Assert.Equal(1f, player.Volume);
            player.Volume = 0.3f;
            AudioSource source = first.GetComponent<AudioSource>();
            var played = new List<string> { source.clip.name };
            for (int frame = 0; frame < 200; frame++)
            {
                Host.RunFrame();
                // `played[^1]` is the last clip recorded, so only changes of clip are appended.
                if (source.clip.name != played[^1])
                    played.Add(source.clip.name);
            }

            // The first five entries are the five tracks in order, and the sixth is the first
            // track again after wrapping.
            Assert.Equal(new[] { "HypnoticChill", "YoungVisionaries", "RidingSkyWaves", "Network", "ScalingUp", "HypnoticChill" }, played.Take(6));
            Object.Destroy(first);

            var second = new GameObject("Music again");
            second.AddComponent<MusicPlaylistPlayer>();
            // A new player starts at the saved 0.3 volume and is already playing.
            Assert.Equal(0.3f, second.GetComponent<AudioSource>().volume, 3);
            Assert.True(second.GetComponent<AudioSource>().isPlaying);
            second.GetComponent<MusicPlaylistPlayer>().Volume = previous;
            Object.Destroy(second);
        }

        [Fact]
        public void SliderJumpsToAClickOnTheTrackThenStepsAndJumpsWithKeys()
        {
            var go = new GameObject("Slider");
            SliderPanel panel = go.AddComponent<SliderPanel>();
            Host.RunFrame();
            var values = new List<float>();
            // The key inputs are wrapped to return true, so all four steps share the click's bool
            // form.
            foreach (System.Func<bool> input in new System.Func<bool>[]
            {
                () => Host.Click("slider"),
                () => { Host.Key(KeyCode.RightArrow); return true; },
                () => { Host.Key(KeyCode.End); return true; },
                () => { Host.Key(KeyCode.Home); return true; },
            })
            {
                Assert.True(input());
                // Pending frames are drained so the panel's value reflects the processed input
                // before it is read.
                while (Host.PendingFrames > 0)
                    Host.RunFrame();
                values.Add(panel.Value);
            }

            Object.Destroy(go);
            // Expected: 50 after the click, 51 after one RightArrow step, 100 after End and 0
            // after Home. Rounding to 3 places absorbs float error.
            Assert.Equal(new[] { 50f, 51f, 100f, 0f }, values.Select(v => (float)System.Math.Round(v, 3)));
        }

        [Fact]
        public void ThemeScopeSwapsInOneCachedThemedCopyAndLeavesTheBaseSkinUntouched()
        {
            var go = new GameObject("Themed");
            ThemedPanel panel = go.AddComponent<ThemedPanel>();
            Host.RunFrame();
            Object.Destroy(go);

            // The themed skin is a different object from the base skin.
            Assert.NotSame(panel.Outside, panel.Inside);
            // Both scopes get the same cached skin object.
            Assert.Same(panel.Inside, panel.InsideAgain);
            // Ending the scope puts back the exact base skin object.
            Assert.Same(panel.Outside, panel.After);
            Assert.Equal(GalviVoUiTheme.PrimaryButtonStyleName, panel.Primary.name);
            Assert.NotNull(panel.Primary.normal.background);
            // The primary button style exists only in the themed copy, and the base skin's button
            // keeps no background.
            Assert.Null(panel.Outside.FindStyle(GalviVoUiTheme.PrimaryButtonStyleName));
            Assert.Null(panel.Outside.button.normal.background);
        }
    }
}
