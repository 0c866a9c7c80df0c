/* Stand-in for the Unity player: loads the game's scripts (Assembly-CSharp), runs the
 * [RuntimeInitializeOnLoadMethod] hooks in Unity's order around the scene load, then frames with
 * simulated time. Prints the Debug lines as they come and, at the end, the text OnGUI drew in the
 * last frame; exits non-zero if an exception was logged. Tests drive it in-process through
 * Begin / Frame / End. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
    public class Options
    {
        public int Frames = 600;
        public float Seconds;                   // > 0: run this long instead of Frames
        public int Fps = 30;
        public List<(int frame, string key)> Keys = new List<(int, string)>();
        public string Data, Persistent;         // Application.dataPath / persistentDataPath (default beside the player)
        public string[] Args;                   // in-process runs: the command line the game sees (else the process's)
        public bool Echo = true;                // print the Debug lines
        public float[] Bike;                    // the trainer stand-in connected: { km/h, rpm }; null: none
        public List<(int frame, string name)> Presses = new List<(int, string)>();   // its button presses

        // --frames N | --seconds S | --fps F | --key FRAME:NAME | --data DIR | --persistent DIR |
        // --bike KMH,RPM | --press FRAME:NAME (a trainer button, e.g. hoejre_forreste or hoejre_forreste_lang);
        // any other argument is left for the game (Environment.GetCommandLineArgs).
        public static Options Parse(string[] args)
        {
            var o = new Options();
            var inv = CultureInfo.InvariantCulture;
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--frames": o.Frames = int.Parse(Next(), inv); break;
                    case "--seconds": o.Seconds = float.Parse(Next(), inv); break;
                    case "--fps": o.Fps = int.Parse(Next(), inv); break;
                    case "--data": o.Data = Next(); break;
                    case "--persistent": o.Persistent = Next(); break;
                    case "--bike": o.Bike = Next().Split(',').Select(v => float.Parse(v, inv)).ToArray(); break;
                    case "--press": var p = Next().Split(':', 2); o.Presses.Add((int.Parse(p[0], inv), p[1])); break;
                    case "--key":
                        var k = Next().Split(':');
                        if (k.Length < 2 || !Keyboard.Has(k[1])) throw new ArgumentException("--key FRAME:NAME, NAME one of " + string.Join(", ", Keyboard.Names));
                        o.Keys.Add((int.Parse(k[0], inv), k[1]));
                        break;
                }
            }
            return o;
        }
    }

    public static class Player
    {
        static readonly RuntimeInitializeLoadType[] BeforeScene =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };
        static readonly FieldInfo commandLine = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
        static string[] savedArgs;
        static List<string> lastGui = new List<string>();

        public static IReadOnlyList<string> Log => UnityEngine.Debug.lines.Select(l => l.type == LogType.Log ? l.text : l.type + ": " + l.text).ToList();
        public static int Exceptions => UnityEngine.Debug.exceptions;
        public static string GuiText => string.Join("\n", lastGui);     // drawn by OnGUI in the last frame

        public static void Begin(Options o)
        {
            Engine.Reset();
            lastGui = new List<string>();
            UnityEngine.Debug.echo = o.Echo;
            Time.step = 1f / o.Fps;
            Application.dataPath = Path.GetFullPath(o.Data ?? Path.Combine(AppContext.BaseDirectory, "Cykel_Data"));
            Application.persistentDataPath = Path.GetFullPath(o.Persistent ?? Path.Combine(AppContext.BaseDirectory, "persistent"));
            Directory.CreateDirectory(Application.dataPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            foreach (var k in o.Keys) Keyboard.Press(k.frame, k.key);
            BikeTrainer.Reset();
            if (o.Bike != null) BikeTrainer.Connect(o.Bike[0], o.Bike[1]);
            foreach (var p in o.Presses) BikeTrainer.Press(p.frame, p.name);
            if (o.Args != null)
            {
                savedArgs = Environment.GetCommandLineArgs();
                commandLine.SetValue(null, new[] { savedArgs[0] }.Concat(o.Args).ToArray());
            }

            var hooks = Assembly.Load("Assembly-CSharp").GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(h => h.a != null).ToList();
            void Run(RuntimeInitializeLoadType when)
            {
                foreach (var h in hooks.Where(h => h.a.loadType == when))
                    try { h.m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
            foreach (var when in BeforeScene) Run(when);
            SceneManager.Loaded();
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // Presses a key in the next frame; NAME as for --key.
        public static void Press(string key) => Keyboard.Press(Time.frameCount + 1, key);

        // One frame; false once Application.Quit was called.
        public static bool Frame()
        {
            if (Engine.quit) return false;
            Engine.Frame();
            lastGui = GUI.text.ToList();
            return !Engine.quit;
        }

        // The end of the run: OnApplicationQuit, then every object is destroyed.
        public static void End()
        {
            Engine.Shutdown();
            if (savedArgs != null) { commandLine.SetValue(null, savedArgs); savedArgs = null; }
        }

        // A whole run; the exit code: 0, or 1 if an exception was logged.
        public static int Run(Options o)
        {
            Begin(o);
            int frames = o.Seconds > 0f ? (int)Math.Ceiling(o.Seconds * o.Fps) : o.Frames;
            for (int i = 0; i < frames && Frame(); i++) { }
            End();
            Console.WriteLine("--- OnGUI text, last frame (" + Time.frameCount + ") ---");
            foreach (var s in lastGui) Console.WriteLine(s);
            if (Exceptions > 0) Console.WriteLine(Exceptions + " exception(s) logged");
            return Exceptions > 0 ? 1 : 0;
        }

        static int Main(string[] args)
        {
            Options o;
            try { o = Options.Parse(args); }
            catch (Exception e) { Console.Error.WriteLine("Player: " + e.Message); return 2; }
            return Run(o);
        }
    }
}
