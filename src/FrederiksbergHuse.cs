/*
 * Parses a bundled text resource once, lazily, into three caches: skipped indices, placed
 * buildings and a map from shape key to model line. Every public accessor calls Load first, so the
 * first use of Skip, Place or Model does the parsing and later calls get the same arrays. Reset
 * clears the caches at subsystem registration so each play session parses again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Frederiksberg-huse indlæst fra Resources/Fbg/FrederiksbergHuse.txt.
///
/// Format (én linje pr. hus): P|name|x|z|yaw|scale|g
/// Linjer med "#SKIP " giver en kommasepareret liste af indeks,
/// linjer med "M|" giver model-linjen for en husform (nøgle = første felt).
/// </summary>
public static class FrederiksbergHuse
{
    static int[] skip;
    static P[] place;
    static Dictionary<string, string> data;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        // Domænereload kan være slået fra: statik nulstilles ikke af sig selv
        place = null;
        skip = null;
        data = null;
    }

    static void Load()
    {
        // place is the loaded flag and is assigned last, so a parse that throws leaves it null and
        // the next access retries.
        if (place != null)
            return;
        TextAsset ta = Resources.Load<TextAsset>("Fbg/FrederiksbergHuse");
        var skipList = new List<int>();
        var places = new List<P>();
        data = new Dictionary<string, string>();
        // A missing resource still yields empty arrays and an empty map, so Skip and Place never
        // return null.
        if (ta != null)
        {
            System.Globalization.CultureInfo inv =
                System.Globalization.CultureInfo.InvariantCulture;
            foreach (string raw in ta.text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("#SKIP "))
                {
                    // Entries that fail to parse, such as an empty one from a trailing comma, are
                    // dropped.
                    foreach (string t in line.Substring(6).Split(','))
                    {
                        int k;
                        if (int.TryParse(t, out k)) skipList.Add(k);
                    }
                }
                else if (line.StartsWith("P|"))
                {
                    string[] f = line.Split('|');
                    places.Add(new P
                    {
                        Name = f[1],
                        X = float.Parse(f[2], inv),
                        Z = float.Parse(f[3], inv),
                        Yaw = float.Parse(f[4], inv),
                        Scale = int.Parse(f[5]),
                        G = int.Parse(f[6])
                    });
                }
                else if (line.StartsWith("M|"))
                {
                    string rest = line.Substring(2);
                    // The key is the text up to the next '|', and the stored value keeps it; for
                    // "M|a|b" the key is "a" and the value "a|b". A repeated key overwrites the
                    // earlier line.
                    data[rest.Substring(0, rest.IndexOf('|'))] = rest;
                }
            }
        }
        else Debug.LogWarning("FrederiksbergHuse: Resources/Fbg/FrederiksbergHuse.txt mangler");
        skip = skipList.ToArray();
        place = places.ToArray();
    }

    public static int[] Skip { get { Load(); return skip; } }
    public static P[] Place { get { Load(); return place; } }

    /// <summary>Model-linjen for en husform, eller null hvis den ikke findes.</summary>
    public static string Model(string name)
    {
        Load();
        string v;
        return data.TryGetValue(name, out v) ? v : null;
    }

    public class P
    {
        public string Name;
        public float X, Z, Yaw;
        public int Scale;
        public int G;
    }
}
