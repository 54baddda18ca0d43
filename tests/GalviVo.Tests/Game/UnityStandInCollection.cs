using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace GalviVo.Tests.Game
{
    /// <summary>
    /// The Unity stand-in keeps one scene and one frame state, so tests that drive it never run at the same time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class UnityStandInCollection : ICollectionFixture<TestPlayerFolder>
    {
        public const string Name = "Unity stand-in";
    }

    /// <summary>
    /// The tests' own folder: the stand-in's Assets become a copy here, so Player Info and PlayerPrefs.json, which
    /// the game and the stand-in keep beside Assets, never touch the player's own saves and settings.
    /// </summary>
    public sealed class TestPlayerFolder : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "GalviVo.Tests-" + Guid.NewGuid().ToString("N"));

        public TestPlayerFolder()
        {
            string assets = Application.dataPath;
            foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Root, "Assets", Path.GetRelativePath(assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            Application.dataPath = Path.Combine(Root, "Assets");
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
