/*
 * Records named startup steps against the real-time clock, logging each with time since the
 * previous step and in total, and rewrites the whole list to a text file after every step.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Alt fra at programmet starter til spillet er spilbart måles her.
/// Tiderne skrives til den faste fil starttid.txt.
/// </summary>
public static class StartTid
{
    /// <summary>
    /// -1 means no start time yet, so Mark then takes its own call as the start.
    /// </summary>
    private static float t0 = -1f;
    private static readonly List<string> lines = new List<string>();

    /// <summary>
    /// Runs at Unity's earliest load stage, so each run starts timing from its own launch.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Nulstil()
    {
        t0 = Time.realtimeSinceStartup;
        last = t0;
        lines.Clear();
        lines.Add("Opstart " + System.DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
        Skriv();
    }

    /// <summary>Skriv nu hvad til det her optog, og hvor lang tid det tog fra
    /// sidste skridt til nu</summary>
    public static void Mark(string what)
    {
        float now = Time.realtimeSinceStartup;
        if (t0 < 0f)
        {
            t0 = now;
            last = now;
        }
        // With t0 at 0.5, last at 2.0 and now at 3.5, this gives 1.5 s since the last step and 3.0
        // s in total.
        string line = what + ": " + (now - last).ToString("F1") + " s (i alt " + (now - t0).ToString("F1") + " s)";
        last = now;
        lines.Add(line);
        Debug.Log("Starttid - " + line);
        Skriv();
    }

    private static float last;

    /// <summary>Hele filen skrives hver gang</summary>
    private static void Skriv()
    {
        try
        {
            // In the editor the file lands in the project folder beside Assets, and in a build
            // under persistentDataPath.
            File.WriteAllLines(Path.Combine(
                Application.isEditor ? Path.GetDirectoryName(Application.dataPath) : Application.persistentDataPath,
                "starttid.txt"), lines);
        }
        catch { }
    }
}
