/*
 * The link to the bike trainer, on the rider beside CourseFollower. Each frame it reads the
 * trainer's connection, speed and cadence, and raises ButtonPressed for each button pressed on it.
 * Without a connected trainer Connected stays false and the follower simulates power.
 */
using UnityEngine;

/// <summary>Forbindelsen til hometraineren: fart, kadence og knapper.</summary>
public class BikeLink : MonoBehaviour
{
    /// <summary>Knappens navn, fx "hoejre_forreste" (kort tryk) og "hoejre_forreste_lang" (langt tryk).</summary>
    public static event System.Action<string> ButtonPressed;
    public bool Connected { get; private set; }
    public float speedKmh, cadenceRpm;

    void Update()
    {
        Connected = BikeTrainer.Connected;
        speedKmh = BikeTrainer.SpeedKmh;
        cadenceRpm = BikeTrainer.CadenceRpm;
        foreach (var b in BikeTrainer.Pressed(Time.frameCount)) ButtonPressed?.Invoke(b);
    }
}
