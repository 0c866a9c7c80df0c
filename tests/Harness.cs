/* Test helper: starts the game in-process through the player stand-in (UnityPlayer.Player) with a
 * fresh temporary folder (Root/Cykel_Data is Application.dataPath, so Brugere/ and Tools/ land in
 * Root; Root/persistent is persistentDataPath) and steps frames. The engine is global, so the tests
 * run one at a time. UserStore keeps what it read for the process: it is forgotten before each start and
 * after it, so each start reads Brugere/brugere.json as a fresh player would. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Harness : IDisposable
{
    public string Root { get; }
    public Options Options { get; }
    bool begun;

    // Files can be put in Root before Begin; setup may change the options (keys, fps, Args, ...).
    public Harness(Action<Options> setup = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "cykel-test-" + Guid.NewGuid().ToString("N"));
        Options = new Options { Data = Path.Combine(Root, "Cykel_Data"), Persistent = Path.Combine(Root, "persistent"), Echo = false };
        setup?.Invoke(Options);
    }

    public static Harness Start(Action<Options> setup = null) { var h = new Harness(setup); h.Begin(); return h; }

    public void Begin() { ForgetStore(); Player.Begin(Options); begun = true; }
    public static void ForgetStore() => typeof(UserStore).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    // Runs n frames; false if the game quit on the way.
    public bool Frames(int n)
    {
        for (int i = 0; i < n; i++) if (!Player.Frame()) return false;
        return true;
    }
    public bool Seconds(float s) => Frames((int)Math.Ceiling(s * Options.Fps));
    public void Press(string key) => Player.Press(key);

    public string In(params string[] parts) => Path.Combine(Root, Path.Combine(parts));     // a path under Root
    public IReadOnlyList<string> Log => Player.Log;
    public string Gui => Player.GuiText;
    public int Exceptions => Player.Exceptions;

    public void Dispose()
    {
        if (begun) Player.End();
        ForgetStore();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
