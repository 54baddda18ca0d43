/*
 * Once the first scene has loaded, checks whether the active scene is a launch scene or a backup
 * scene and, if no launch runner exists anywhere in it, creates one on a new GameObject. Other
 * scenes, and scenes that already hold a runner, are left unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace GalviVo.Game.Launch
{
    public static class GalviVoLaunchBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void EnsureLaunchRunnerExists()
        {
            Scene activeScene = SceneManager.GetActiveScene();
            if (!activeScene.IsValid())
                return;

            if (!IsLaunchScene(activeScene) && !IsBackupScene(activeScene))
                return;

            // Inactive runners are included, so a disabled runner already placed in the scene
            // still prevents a duplicate from being created.
            GalviVoLaunchRunner[] launches =
                UnityEngine.Object.FindObjectsByType<GalviVoLaunchRunner>(
                    FindObjectsInactive.Include,
                    FindObjectsSortMode.None);

            if (launches != null && launches.Length > 0)
                return;

            var go = new GameObject("GalviVoLaunchRunner");
            go.AddComponent<GalviVoLaunchRunner>();
            Debug.Log("[LaunchBootstrap] Launch runner created at runtime.");
        }

        private static bool IsLaunchScene(Scene scene)
        {
            // Exact asset paths are checked first, then the bare scene name, so a launch scene
            // stored under another folder still matches; every comparison ignores case.
            if (string.Equals(scene.path, "Assets/GalviVo/Scenes/GalviVoLaunch.unity", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(scene.path, "Assets/Modules/M8.UI/Game/Scenes/GalviVoBuildLaunch.unity", StringComparison.OrdinalIgnoreCase))
                return true;

            return string.Equals(scene.name, "GalviVoLaunch", StringComparison.OrdinalIgnoreCase)
                || string.Equals(scene.name, "GalviVoBuildLaunch", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsBackupScene(Scene scene)
        {
            // An unsaved scene has an empty path, so it never counts as a backup scene.
            if (string.IsNullOrWhiteSpace(scene.path))
                return false;

            return scene.path.IndexOf("__Backupscenes", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
