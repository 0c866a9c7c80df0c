/*
 * Stand-in for the trainer device: a bike the player connects from its options, riding at a fixed
 * speed and cadence, with button presses at given frames. BikeLink reads it each frame.
 */
using System.Collections.Generic;

public static class BikeTrainer
{
    public static bool Connected { get; private set; }
    public static float SpeedKmh { get; private set; }
    public static float CadenceRpm { get; private set; }
    static readonly List<(int frame, string name)> presses = new List<(int, string)>();

    public static void Connect(float kmh, float rpm) { Connected = true; SpeedKmh = kmh; CadenceRpm = rpm; }
    public static void Press(int frame, string name) => presses.Add((frame, name));
    /// <summary>No bike and no presses, as before the player's options.</summary>
    public static void Reset() { Connected = false; SpeedKmh = CadenceRpm = 0f; presses.Clear(); }
    /// <summary>The buttons pressed on the given frame.</summary>
    public static IEnumerable<string> Pressed(int frame) { foreach (var p in presses) if (p.frame == frame) yield return p.name; }
}
