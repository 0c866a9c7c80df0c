/*
 * Keeps every rider profile in one JSON file under the folder above Application.dataPath, loaded
 * on first access and rewritten after each change. Load reads the file once into the static data
 * field, repairs missing lists, seeds two riders when there are none, runs Ensure on every profile
 * and saves. Every public accessor calls Load first, so callers need no set-up order. Look indices
 * resolve against the color tables through Pick and ApplyLook, zone fields feed PowerZone and
 * HrZone, and workouts are unrolled by Segments into a flat timeline that TotalSec and Clock
 * measure and format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Riders, their looks, zones, display choices and workouts, kept in one JSON file
/// beside the game folder.
/// </summary>
public static class UserStore
{
    /// <summary>
    /// Block kinds are stored in WBlock.kind and copied to Seg.kind; their values also index
    /// BlockNames, whose order matches.
    /// </summary>
    public const int WarmUp = 0;
    public const int Steady = 1;
    public const int Repeat = 2;
    public const int CoolDown = 3;

    /// <summary>
    /// Null until the first Load; every member that touches it calls Load first.
    /// </summary>
    static Data data;
    /// <summary>
    /// True when the file is there but could not be read; Save then leaves it as it is.
    /// </summary>
    static bool unread;
    /// <summary>
    /// Never assigned here; CurrentOrLast returns it ahead of the stored last rider when it is set.
    /// </summary>
    public static User Current;

    /// <summary>
    /// Clamps the stored index, so a value past either end still gives a color: 12 in a ten-entry
    /// table gives entry 9, and -1 gives entry 0.
    /// </summary>
    static Color Pick(NamedColor[] list, int i)
    {
        return list[Mathf.Clamp(i, 0, list.Length - 1)].c;
    }

    /// <summary>
    /// True only for the profile with id "jaldelix", which Load seeds; Add never hands out that id
    /// while it exists, because a second "Jaldelix" becomes "jaldelix2".
    /// </summary>
    public static bool OwnsValken(User u)
    {
        return u != null && u.id == "jaldelix";
    }

    /// <summary>
    /// Joins the seven look indices with dots, prefixed with "V" for that profile; a rider with all
    /// indices 0 gives "0.0.0.0.0.0.0", and null gives "-".
    /// </summary>
    public static string LookKey(User u)
    {
        if (u == null) return "-";
        return (OwnsValken(u) ? "V" : "") + u.lookBike + "." + u.lookJersey + "." + u.lookBand + "."
            + u.lookShorts + "." + u.lookHelmet + "." + u.lookRider + "." + u.lookHair;
    }

    /// <summary>Puts the rider's look on the bike; true when anything changed.</summary>
    public static bool ApplyLook(User u, BikeRider b)
    {
        if (u == null || b == null) return false;
        Color frame = Pick(BikeColors, u.lookBike);
        Color jersey = Pick(JerseyColors, u.lookJersey);
        Color band = Pick(BandColors, u.lookBand);
        Color shorts = Pick(ShortsColors, u.lookShorts);
        Color helmet = Pick(HelmetColors, u.lookHelmet);
        bool showName = OwnsValken(u);
        bool female = u.lookRider == 1;
        Color hair = Pick(HairColors, u.lookHair);
        // Compares all eight values before writing them, so the result reports a difference even
        // though the assignments below always run; lookRider of 1 means female, and any other
        // value does not.
        bool changed = b.frameColor != frame || b.jerseyColor != jersey || b.jersey2Color != band
            || b.shortsColor != shorts || b.helmetColor != helmet || b.showBikeName != showName
            || b.female != female || b.hairColor != hair;
        b.frameColor = frame;
        b.jerseyColor = jersey;
        b.jersey2Color = band;
        b.shortsColor = shorts;
        b.helmetColor = helmet;
        b.showBikeName = showName;
        b.female = female;
        b.hairColor = hair;
        return changed;
    }

    /// <summary>
    /// Falls back from Current to the profile whose id equals the stored last id, then to the first
    /// profile; it returns null only if every profile has been removed since loading.
    /// </summary>
    public static User CurrentOrLast()
    {
        if (Current != null) return Current;
        Load();
        User last = data.users.Find(x => x.id == data.last);
        if (last == null)
        {
            if (data.users.Count <= 0) return null;
            last = data.users[0];
        }
        return last;
    }

    /// <summary>Unrolls a workout into timed segments; repeat blocks expand every rep and step.</summary>
    public static List<Seg> Segments(Workout wo)
    {
        var segs = new List<Seg>();
        if (wo == null || wo.blocks == null) return segs;
        // Running start time, so each segment's t0 is the sum of all earlier durations. For
        // Example: warm-up 0–600 ramping 100→150 W, eighteen repeat segments from 600 to 1320, and
        // cool-down 1320–1920 ramping 140→90 W.
        float t = 0f;
        for (int bi = 0; bi < wo.blocks.Count; bi++)
        {
            WBlock blk = wo.blocks[bi];
            if (blk == null) continue;
            // Repeat blocks ignore their own sec, w and w2; each step becomes a constant-power
            // segment.
            if (blk.kind == Repeat)
            {
                if (blk.steps == null) continue;
                // A reps value below 1 still runs the steps once.
                int reps = Mathf.Max(1, blk.reps);
                for (int r = 0; r < reps; r++)
                {
                    for (int si = 0; si < blk.steps.Count; si++)
                    {
                        WStep st = blk.steps[si];
                        // Skipped steps still count in step numbering and in steps, so step
                        // numbers can have gaps.
                        if (st == null || st.sec <= 0) continue;
                        segs.Add(new Seg
                        {
                            t0 = t, dur = st.sec, w0 = st.w, w1 = st.w, block = bi,
                            rep = r + 1, reps = reps, step = si + 1, steps = blk.steps.Count, kind = Repeat,
                        });
                        t += st.sec;
                    }
                }
            }
            else if (blk.sec > 0)
            {
                // Only Steady holds w throughout; warm-up, cool-down and any unknown kind ramp
                // from w to w2.
                int endW = blk.kind == Steady ? blk.w : blk.w2;
                segs.Add(new Seg
                {
                    t0 = t, dur = blk.sec, w0 = blk.w, w1 = endW, block = bi,
                    rep = 1, reps = 1, step = 1, steps = 1, kind = blk.kind,
                });
                t += blk.sec;
            }
        }
        return segs;
    }

    /// <summary>
    /// Segments are contiguous, so the end of the last one equals the total duration (1920 s for
    /// Example); an empty list gives 0.
    /// </summary>
    public static float TotalSec(List<Seg> segs)
    {
        if (segs.Count == 0) return 0f;
        Seg lastSeg = segs[segs.Count - 1];
        return lastSeg.t0 + lastSeg.dur;
    }

    public static string Clock(float sec)
    {
        // Rounds up to whole seconds, minus a small slack so float noise does not add a second:
        // 59.0004 gives 59, not 60; negatives give 0.
        int s = Mathf.Max(0, Mathf.CeilToInt(sec - 0.001f));
        if (s < 3600) return (s / 60) + ":" + (s % 60).ToString("00");
        // From one hour up the format is h:mm:ss, so 3725 gives "1:02:05"; below that it is m:ss.
        return (s / 3600) + ":" + (s / 60 % 60).ToString("00") + ":" + (s % 60).ToString("00");
    }

    /// <summary>
    /// workout is 1-based and 0 means none, so workout 2 returns workouts[1].
    /// </summary>
    public static Workout SelectedWorkout(User u)
    {
        if (u == null || u.workouts == null || u.workout <= 0 || u.workout > u.workouts.Count) return null;
        return u.workouts[u.workout - 1];
    }

    /// <summary>
    /// Ensure seeds this into profiles that have never had workouts: 600 s warm-up, six rounds of
    /// 60/40/20 s, then 600 s cool-down.
    /// </summary>
    public static Workout Example()
    {
        var wo = new Workout { name = "Eksempel: 60-40-20" };
        wo.blocks.Add(new WBlock { kind = WarmUp, sec = 600, w = 100, w2 = 150 });
        var rep = new WBlock { kind = Repeat, reps = 6 };
        rep.steps.Add(new WStep { sec = 60, w = 130 });
        rep.steps.Add(new WStep { sec = 40, w = 170 });
        rep.steps.Add(new WStep { sec = 20, w = 230 });
        wo.blocks.Add(rep);
        wo.blocks.Add(new WBlock { kind = CoolDown, sec = 600, w = 140, w2 = 90 });
        return wo;
    }

    /// <summary>
    /// s is a count of seconds like the entries in AvgOptions; 0 gets the live label instead of an
    /// average.
    /// </summary>
    public static string AvgName(int s)
    {
        return s > 0 ? "Gns. " + s + " s" : "Lige nu";
    }

    public static string Root => Path.GetFullPath(Path.Combine(Application.dataPath, ".."));

    static string FilePath => Path.Combine(Root, "Brugere", "brugere.json");

    /// <summary>
    /// Returns the live list, so edits made by callers reach the file only when Save is called.
    /// </summary>
    public static List<User> Users
    {
        get { Load(); return data.users; }
    }

    public static string Last
    {
        get { Load(); return data.last; }
    }

    /// <summary>
    /// The getter returns 3 when AreaChoice.Tilladt rejects the stored value, without writing that
    /// back; the setter stores any value and saves it.
    /// </summary>
    public static int Route
    {
        get
        {
            Load();
            return AreaChoice.Tilladt(data.route) ? data.route : 3;
        }
        set
        {
            Load();
            data.route = value;
            Save();
        }
    }

    /// <summary>
    /// Runs once per session. A read or parse failure leaves a fresh Data that gets the two seeded
    /// riders, and the old file is kept: no Save of this session writes over it.
    /// </summary>
    static void Load()
    {
        if (data != null) return;
        unread = false;
        try
        {
            if (File.Exists(FilePath))
                data = JsonUtility.FromJson<Data>(File.ReadAllText(FilePath));
        }
        catch
        {
            unread = true;
        }
        if (data == null) data = new Data();
        if (data.users == null) data.users = new List<User>();
        // Seeds the ids "jaldelix" and "soen" only when the list is empty, not on every load.
        if (data.users.Count == 0)
        {
            data.users.Add(new User { id = "jaldelix", name = "Jaldelix" });
            data.users.Add(new User { id = "soen", name = "Søn" });
        }
        foreach (User u in data.users) Ensure(u);
        // Saves on every first load, so migrations done by Ensure persist even when nothing else
        // changed.
        Save();
    }

    /// <summary>Fills in missing data and migrates older profiles to the current defaults.</summary>
    public static void Ensure(User u)
    {
        // Any token that is not exactly 32 characters is replaced, matching the length NewToken
        // produces.
        if (string.IsNullOrEmpty(u.remoteToken) || u.remoteToken.Length != 32)
            u.remoteToken = NewToken();
        if (u.workouts == null) u.workouts = new List<Workout>();
        foreach (Workout wo in u.workouts)
        {
            if (wo.blocks == null) wo.blocks = new List<WBlock>();
            foreach (WBlock blk in wo.blocks)
                if (blk != null && blk.steps == null) blk.steps = new List<WStep>();
        }
        // The version field makes seeding one-time: a rider who later deletes all workouts is not
        // given the example again.
        if (u.workoutVer < 1)
        {
            u.workoutVer = 1;
            if (u.workouts.Count == 0) u.workouts.Add(Example());
        }
        // A selection above the list count resets to 0, meaning none.
        if (u.workout > u.workouts.Count) u.workout = 0;
        // Sets hillPct to 50 only once per profile; afterwards every call just clamps it to 0–100.
        if (u.hillVer < 1)
        {
            u.hillVer = 1;
            u.hillPct = 50;
        }
        u.hillPct = Mathf.Clamp(u.hillPct, 0, 100);
        // Version 2 is current. Version 1 profiles only gain the graph; version 0 profiles get
        // every display flag and both averages set to defaults.
        if (u.viewVer >= 2) return;
        if (u.viewVer == 1)
        {
            u.vGraph = true;
            u.viewVer = 2;
            return;
        }
        u.viewVer = 2;
        u.vGraph = true;
        u.vSpeed = u.vDist = u.vGrade = true;
        u.vTime = false;
        u.vPower = true;
        u.vCad = true;
        u.vPowerZone = false;
        u.vWkg = false;
        u.vHr = true;
        u.vHrZone = true;
        u.pAvg = 0;
        u.hAvg = 0;
    }

    /// <summary>
    /// Creates the Brugere folder if needed and writes indented JSON; a failed write is logged and
    /// leaves only the in-memory copy.
    /// </summary>
    public static void Save()
    {
        if (unread) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonUtility.ToJson(data, true));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Brugerne blev ikke gemt: " + e.Message);
        }
    }

    /// <summary>
    /// Lowercases, turns æ, ø and å into ae, oe and aa, and drops everything except a–z and 0–9:
    /// "Søn 2" gives "soen2", and a name with nothing left gives "bruger".
    /// </summary>
    static string Slug(string name)
    {
        var sb = new StringBuilder();
        string lower = name.ToLowerInvariant();
        for (int i = 0; i < lower.Length; i++)
        {
            char ch = lower[i];
            if (ch == 'æ') sb.Append("ae");
            else if (ch == 'ø') sb.Append("oe");
            else if (ch == 'å') sb.Append("aa");
            else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) sb.Append(ch);
        }
        return sb.Length != 0 ? sb.ToString() : "bruger";
    }

    public static User Add(string name, User look = null)
    {
        Load();
        name = name.Trim();
        // A blank name returns null without touching the file.
        if (name.Length == 0) return null;
        string id = Slug(name);
        string baseId = id;
        int n = 2;
        // Suffixes always attach to the base id, counting up from 2: with "soen" taken, the next
        // is "soen2", then "soen3".
        while (data.users.Exists(u => u.id == id))
            id = baseId + (n++);
        var user = new User { id = id, name = name };
        // Copies only the seven look indices; stats, zones and workouts start from defaults.
        if (look != null)
        {
            user.lookBike = look.lookBike;
            user.lookJersey = look.lookJersey;
            user.lookBand = look.lookBand;
            user.lookShorts = look.lookShorts;
            user.lookHelmet = look.lookHelmet;
            user.lookRider = look.lookRider;
            user.lookHair = look.lookHair;
        }
        // Runs Ensure before adding, so the new rider gets a token, the example workout and the
        // default display flags.
        Ensure(user);
        data.users.Add(user);
        Save();
        return user;
    }

    /// <summary>
    /// Leaves Current and the stored last id untouched; if the last rider is removed, CurrentOrLast
    /// falls back to the first profile.
    /// </summary>
    public static void Remove(User u)
    {
        Load();
        data.users.Remove(u);
        Save();
    }

    /// <summary>
    /// Each of the 32 random bytes picks one character of the alphabet by remainder, giving the
    /// 32-character length Ensure checks for.
    /// </summary>
    public static string NewToken()
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        var bytes = new byte[32];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            rng.GetBytes(bytes);
        var sb = new StringBuilder(32);
        foreach (byte by in bytes) sb.Append(alphabet[by % alphabet.Length]);
        return sb.ToString();
    }

    /// <summary>
    /// Stores the id rather than the object, so after a reload CurrentOrLast finds the profile
    /// again by id.
    /// </summary>
    public static void SetLast(User u)
    {
        Load();
        data.last = u.id;
        Save();
    }

    /// <summary>
    /// Returns 0 without an FTP, otherwise 1 to 7: zone 1 plus each later PowerPct threshold the
    /// percentage reaches. FTP 200 at 190 W is 95 %, which passes 55, 75 and 90, giving zone 4.
    /// </summary>
    public static int PowerZone(User u, float watts)
    {
        if (u == null || u.ftp <= 0) return 0;
        float pct = watts / u.ftp * 100f;
        int zone = 1;
        for (int i = 1; i < PowerPct.Length; i++)
            if (pct >= PowerPct[i]) zone = i + 1;
        return zone;
    }

    /// <summary>
    /// Lower watt bound of a 1-based zone: FTP 200, zone 4 gives 180; zone 1 always gives 0, and
    /// zone must lie between 1 and 7.
    /// </summary>
    public static int PowerZoneLow(User u, int zone)
    {
        return Mathf.RoundToInt(u.ftp * PowerPct[zone - 1] / 100f);
    }

    /// <summary>
    /// hr1 to hr4 are inclusive upper bounds and must rise in order; with 114/133/152/171, 140 bpm
    /// gives zone 3; 0 when hr1 is unset.
    /// </summary>
    public static int HrZone(User u, float bpm)
    {
        if (u == null || u.hr1 <= 0) return 0;
        if (bpm <= u.hr1) return 1;
        if (bpm <= u.hr2) return 2;
        if (bpm <= u.hr3) return 3;
        if (bpm <= u.hr4) return 4;
        return 5;
    }

    /// <summary>
    /// Sets hr1–hr4 to 60, 70, 80 and 90 % of maxHr, rounded: 190 gives 114, 133, 152 and 171;
    /// without maxHr the zones stay as they were.
    /// </summary>
    public static void DefaultHrZones(User u)
    {
        if (u.maxHr <= 0) return;
        u.hr1 = Mathf.RoundToInt(u.maxHr * 0.6f);
        u.hr2 = Mathf.RoundToInt(u.maxHr * 0.7f);
        u.hr3 = Mathf.RoundToInt(u.maxHr * 0.8f);
        u.hr4 = Mathf.RoundToInt(u.maxHr * 0.9f);
    }

    /// <summary>
    /// Profiles store positions in these tables, so inserting or reordering entries changes saved
    /// looks; shrinking a table is absorbed by Pick's clamp.
    /// </summary>
    public static readonly NamedColor[] BikeColors =
    {
        new NamedColor("Grøn", 0.4f, 0.54f, 0.22f),
        new NamedColor("Sort", 0.1f, 0.1f, 0.11f),
        new NamedColor("Hvid", 0.88f, 0.88f, 0.9f),
        new NamedColor("Rød", 0.8f, 0.12f, 0.12f),
        new NamedColor("Blå", 0.15f, 0.35f, 0.75f),
        new NamedColor("Gul", 0.95f, 0.75f, 0.1f),
        new NamedColor("Orange", 0.95f, 0.45f, 0.1f),
        new NamedColor("Pink", 0.95f, 0.45f, 0.65f),
        new NamedColor("Grå", 0.55f, 0.56f, 0.6f),
        new NamedColor("Turkis", 0.12f, 0.62f, 0.62f),
    };

    public static readonly NamedColor[] JerseyColors =
    {
        new NamedColor("Marineblå", 0.22f, 0.29f, 0.48f),
        new NamedColor("Rød", 0.85f, 0.15f, 0.12f),
        new NamedColor("Gul", 0.95f, 0.75f, 0.1f),
        new NamedColor("Grøn", 0.12f, 0.55f, 0.25f),
        new NamedColor("Sort", 0.1f, 0.1f, 0.12f),
        new NamedColor("Hvid", 0.9f, 0.9f, 0.92f),
        new NamedColor("Orange", 0.95f, 0.45f, 0.1f),
        new NamedColor("Lilla", 0.55f, 0.2f, 0.6f),
        new NamedColor("Lyseblå", 0.35f, 0.62f, 0.88f),
        new NamedColor("Pink", 0.92f, 0.42f, 0.62f),
    };

    public static readonly NamedColor[] BandColors =
    {
        new NamedColor("Lysegrå", 0.72f, 0.74f, 0.82f),
        new NamedColor("Hvid", 0.95f, 0.95f, 0.95f),
        new NamedColor("Sort", 0.12f, 0.12f, 0.14f),
        new NamedColor("Rød", 0.85f, 0.15f, 0.12f),
        new NamedColor("Gul", 0.95f, 0.75f, 0.1f),
        new NamedColor("Blå", 0.15f, 0.35f, 0.75f),
        new NamedColor("Grøn", 0.12f, 0.55f, 0.25f),
    };

    public static readonly NamedColor[] ShortsColors =
    {
        new NamedColor("Mørkeblå", 0.17f, 0.18f, 0.26f),
        new NamedColor("Sort", 0.08f, 0.08f, 0.1f),
        new NamedColor("Grå", 0.3f, 0.3f, 0.33f),
        new NamedColor("Hvid", 0.88f, 0.88f, 0.9f),
        new NamedColor("Rød", 0.7f, 0.12f, 0.1f),
    };

    public static readonly NamedColor[] HelmetColors =
    {
        new NamedColor("Hvid", 0.94f, 0.94f, 0.95f),
        new NamedColor("Sort", 0.1f, 0.1f, 0.12f),
        new NamedColor("Rød", 0.85f, 0.15f, 0.12f),
        new NamedColor("Gul", 0.95f, 0.75f, 0.1f),
        new NamedColor("Blå", 0.15f, 0.35f, 0.75f),
        new NamedColor("Grå", 0.55f, 0.56f, 0.6f),
    };

    /// <summary>
    /// Index 1 is the value ApplyLook treats as female.
    /// </summary>
    public static readonly string[] RiderTypes = { "Mand", "Kvinde" };

    public static readonly NamedColor[] HairColors =
    {
        new NamedColor("Brunt", 0.3f, 0.2f, 0.12f),
        new NamedColor("Mørkt", 0.1f, 0.08f, 0.07f),
        new NamedColor("Lysebrunt", 0.5f, 0.35f, 0.2f),
        new NamedColor("Blondt", 0.86f, 0.7f, 0.4f),
        new NamedColor("Rødt", 0.62f, 0.26f, 0.1f),
        new NamedColor("Gråt", 0.62f, 0.62f, 0.64f),
    };

    /// <summary>
    /// Ordered to match the WarmUp, Steady, Repeat and CoolDown values.
    /// </summary>
    public static readonly string[] BlockNames = { "Opvarmning", "Fast blok", "Gentagelse", "Afrulning" };

    public static readonly int[] AvgOptions = { 0, 3, 5, 10, 30 };

    public static readonly string[] PowerZoneNames = { "Restitution", "Udholdenhed", "Tempo", "Tærskel", "VO2max", "Anaerob", "Sprint" };

    public static readonly string[] HrZoneNames = { "Meget let", "Let", "Moderat", "Hård", "Maksimal" };

    /// <summary>
    /// Lower bounds in percent of FTP for zones 1–7; PowerZone never compares entry 0, because zone
    /// 1 is its starting value.
    /// </summary>
    static readonly float[] PowerPct = { 0f, 55f, 75f, 90f, 105f, 120f, 150f };

    /// <summary>
    /// Seven entries, the same count as PowerZoneNames.
    /// </summary>
    public static readonly Color[] ZoneColors =
    {
        new Color(0.55f, 0.62f, 0.68f),
        new Color(0.42f, 0.62f, 0.82f),
        new Color(0.45f, 0.72f, 0.55f),
        new Color(0.82f, 0.76f, 0.45f),
        new Color(0.85f, 0.6f, 0.4f),
        new Color(0.82f, 0.45f, 0.45f),
        new Color(0.7f, 0.5f, 0.75f),
    };

    /// <summary>
    /// JsonUtility uses field names as file keys, so renaming a field loses its saved value, and
    /// new fields load as defaults; the version fields let Ensure tell old profiles from new ones.
    /// </summary>
    [Serializable]
    public class User
    {
        public string id;
        public string name;
        public int age;
        public int heightCm;
        public int ftp;
        public int maxHr;
        public int restHr;
        public float weightKg;
        public int hr1;
        public int hr2;
        public int hr3;
        public int hr4;
        public int viewVer;
        public bool vSpeed;
        public bool vDist;
        public bool vGrade;
        public bool vTime;
        public bool vPower;
        public bool vPowerZone;
        public bool vWkg;
        public bool vCad;
        public bool vHr;
        public bool vHrZone;
        public bool vGraph;
        public int pAvg;
        public int hAvg;
        public bool pacerOn;
        public int pacerWatt;
        /// <summary>
        /// 1-based index into workouts, with 0 meaning none selected.
        /// </summary>
        public int workout;
        public int workoutVer;
        public string remoteToken;
        public bool remoteLinked;
        public int lookBike;
        public int lookJersey;
        public int lookBand;
        public int lookShorts;
        public int lookHelmet;
        public int lookRider;
        public int lookHair;
        public int hillPct;
        public int hillVer;
        public List<Workout> workouts = new List<Workout>();
    }

    public struct NamedColor
    {
        public string name;
        public Color c;
        public NamedColor(string n, float r, float g, float b)
        {
            name = n;
            c = new Color(r, g, b);
        }
    }

    [Serializable]
    public class WStep
    {
        public int sec;
        public int w;
    }

    /// <summary>
    /// For Repeat blocks only reps and steps are used; for other blocks only sec, w and w2, with w2
    /// as the ramp's end power.
    /// </summary>
    [Serializable]
    public class WBlock
    {
        public int kind;
        public int sec;
        public int w;
        public int w2;
        public int reps = 1;
        public List<WStep> steps = new List<WStep>();
    }

    [Serializable]
    public class Workout
    {
        public string name = "Ny workout";
        public List<WBlock> blocks = new List<WBlock>();
    }

    /// <summary>
    /// The whole file: last holds a rider id, route the raw stored value that Route checks on read.
    /// </summary>
    [Serializable]
    class Data
    {
        public string last;
        public int route;
        public List<User> users = new List<User>();
    }

    /// <summary>
    /// One flat span of a workout timeline: t0 and dur in seconds, power running from w0 to w1, and
    /// 1-based rep and step with their totals.
    /// </summary>
    public struct Seg
    {
        public float t0;
        public float dur;
        public int w0;
        public int w1;
        public int block;
        public int rep;
        public int reps;
        public int step;
        public int steps;
        public int kind;
    }
}
