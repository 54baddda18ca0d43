/*
 * Starts the full game and checks what it keeps on disk between runs. The first test changes the
 * volume and display settings through the options screen, resets the screen, and starts again to
 * read them back. The second checks that a start writes a build manifest and a runtime log under
 * the tests' Player Info folder.
 */
using System.IO;
using System.Linq;
using GalviVo.Game.RuntimeData;
using UnityEngine;
using Xunit;

namespace GalviVo.Tests.Game
{
    /// <summary>
    /// What the game keeps between runs, started as the player does (GameLaunchTests.StartGame), in the tests' own
    /// folder (TestPlayerFolder).
    /// </summary>
    [Collection(UnityStandInCollection.Name)]
    public class PlayerOptionsTests
    {
        [Fact]
        public void OptionsChosenInOneRunAreRestoredWhenTheGameStartsAgain()
        {
            GameLaunchTests.StartGame();
            GameLaunchTests.Run(Host.Click("Options"));
            GameLaunchTests.Run(Host.Slide("Music Volume", 30));
            GameLaunchTests.Run(Host.Click("1600 x 900"));
            GameLaunchTests.Run(Host.Click("Full screen"));
            GameLaunchTests.Run(Host.Click("Apply Display Settings"));
            // A new run starts on the display's own screen.
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);

            // A second start in the same test process stands in for a new run of the game.
            GameLaunchTests.StartGame();
            GameLaunchTests.Run(Host.Click("Options"));

            // The volume set to 30 on the slider is shown as "30%".
            Assert.Contains("30%", GameLaunchTests.ScreenLines);
            Assert.Contains("Current Resolution: 1600 x 900", GameLaunchTests.ScreenLines);
            Assert.Contains("Display Mode: Full screen", GameLaunchTests.ScreenLines);
        }

        [Fact]
        public void TheStartWritesTheBuildManifestAndARuntimeLogOfTheGamesLinesUnderTheTestsOwnPlayerInfo()
        {
            // The log sink is set up before the start, so the launch lines go to the log file.
            GalviVoRuntimeLogSink.EnsureInitializedForCurrentProcess();
            GameLaunchTests.StartGame();

            string playerInfo = Path.Combine(TestPlayerFolder.Root, "Player Info");
            Assert.True(File.Exists(Path.Combine(playerInfo, "Generated Assets", "build-manifest.json")));
            // `Single` also requires exactly one log file in the Logs folder.
            Assert.Contains("[LaunchBootstrap] Launch runner created at runtime.", File.ReadAllText(Directory.GetFiles(Path.Combine(playerInfo, "Logs")).Single()));
        }
    }
}
