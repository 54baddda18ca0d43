// Stand-in for Unity's player (not Unity): starts the game as Unity would, then reads one command a
// line and prints the screen as text after each.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
    internal static class Program
    {
        /// <summary>
        /// Unity's player loads the scene and runs frames on its own loop. This stub instead runs
        /// the initializers for each load type and one frame, then runs further frames only when a
        /// command from standard input asks for them.
        /// </summary>
        private static void Main()
        {
            Assembly game = Assembly.Load("GalviVo.Game");
            SceneManager.SetStartScene("GalviVoLaunch", "Assets/GalviVo/Scenes/GalviVoLaunch.unity");
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
            Host.RunFrame();
            PrintScreen();

            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string rest = words.Length > 1 ? words[1] : string.Empty;
                string problem = words[0] switch
                {
                    "show" => null,
                    "click" => Click(rest),
                    "type" => Type(rest),
                    "slide" => Slide(rest),
                    "key" => Enum.TryParse(rest, true, out KeyCode key) ? Run(() => Host.Key(key)) : $"Unknown key '{rest}'.",
                    "frames" => int.TryParse(rest, out int n) && n > 0 ? Frames(n) : "frames needs a positive count.",
                    "image" => Image(rest),
                    "quit" => "quit",
                    _ => $"Unknown command '{words[0]}'. Commands: show, click TEXT [#N], type NAME TEXT, slide NAME PERCENT, key KEYCODE, frames N, image N FILE.png, quit.",
                };
                if (problem == "quit")
                    break;
                if (problem != null)
                    Console.WriteLine(problem);
                else
                    PrintScreen();
            }
        }

        private static void RunInitializers(Assembly game, RuntimeInitializeLoadType loadType)
        {
            Type[] types;
            try
            {
                types = game.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            foreach (MethodInfo method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.LoadType != loadType)
                    continue;
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException ex)
                {
                    UnityEngine.Debug.LogException(ex.InnerException);
                }
            }
        }

        private static void PrintScreen()
        {
            if (UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length == 0)
                Console.WriteLine("(no game object exists yet)");
            foreach (ScreenItem item in Host.Screen)
                Console.WriteLine(item);
            Console.WriteLine("----");
        }

        private static string Frames(int count)
        {
            for (int i = 0; i < count && !Application.QuitRequested; i++)
                Host.RunFrame();
            return null;
        }

        /// <summary>Queues the input, then runs the frames that deliver it (at least one).</summary>
        private static string Run(Action queue)
        {
            queue();
            return Frames(Math.Max(1, Host.PendingFrames));
        }

        private static string Click(string rest)
        {
            int n = 1;
            // A leading space is assumed, so "#2" alone picks the second control without text.
            int hash = (" " + rest).LastIndexOf(" #", StringComparison.Ordinal) - 1;
            if (hash >= -1 && int.TryParse(rest.Substring(hash + 2), out int parsed))
            {
                n = parsed;
                rest = rest.Substring(0, Math.Max(0, hash));
            }

            return Host.Click(rest, n) ? Frames(Host.PendingFrames) : $"Nothing enabled on the screen reads '{rest}'" + (n > 1 ? $" #{n}." : ".");
        }

        /// <summary>NAME is the longest start of the line, cut at a space, that names a field on the screen; the rest is the text.</summary>
        private static string Type(string rest)
        {
            for (int cut = rest.Length; cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
            {
                if (Host.Type(rest.Substring(0, cut), rest.Substring(cut).Trim()))
                    return Frames(Host.PendingFrames);
            }

            return $"No text field on the screen has a name or label that '{rest}' starts with.";
        }

        private static string Slide(string rest)
        {
            int space = rest.LastIndexOf(' ');
            if (space < 1 || !int.TryParse(rest.Substring(space + 1).TrimEnd('%'), out int percent) || percent < 0 || percent > 100)
                return "slide needs a slider's label and a percent (0-100) of its track.";
            return Host.Slide(rest.Substring(0, space), percent) ? Frames(Host.PendingFrames) : $"No enabled slider on the screen has a label starting with '{rest.Substring(0, space)}'.";
        }

        /// <summary>Writes the Nth texture drawn on the last screen; a texture without pixels here (a render target) is written blank.</summary>
        private static string Image(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            Texture[] textures = Host.Screen.Where(i => i.Texture != null).Select(i => i.Texture).ToArray();
            if (textures.Length == 0)
                return "No texture is drawn on the last screen.";
            if (parts.Length < 2 || !int.TryParse(parts[0], out int n) || n < 1 || n > textures.Length)
                return $"image needs N between 1 and {textures.Length} and a file name.";
            Texture texture = textures[n - 1];
            int w = texture.width, h = texture.height;
            var data = new byte[w * h * 4];
            if (texture is Texture2D t2)
            {
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = t2.GetPixel(x, h - 1 - y);
                        int i = (y * w + x) * 4;
                        data[i] = (byte)(Mathf.Clamp01(c.r) * 255f);
                        data[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255f);
                        data[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255f);
                        data[i + 3] = (byte)(Mathf.Clamp01(c.a) * 255f);
                    }
                }
            }

            using (FileStream file = File.Create(parts[1]))
                new ImageWriter().WritePng(data, w, h, ColorComponents.RedGreenBlueAlpha, file);
            return $"Wrote {w}x{h} to {parts[1]}.";
        }
    }
}
