/*
 * Reads bundled sidewalk tile data and answers width-class lookups by world position. Load walks
 * the numbered resource parts in order and hands each one's bytes to Parse, which decodes tiles
 * into a shared dictionary and the public All list. The dictionary only becomes visible to Cell,
 * and Loaded only becomes true, after every part has parsed. Cell maps a world x/z to a tile key
 * and a half-metre cell, and returns that cell's class, or 255 when no data covers the point.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Binære kbh-fortove (komprimeret mesh pr. 200x200m-flise).
/// </summary>
public static class KbhFortov
{
    public const float TileSize = 200f;
    /// <summary>
    /// 400 cells per side, each 0.5 m, spanning the 200 m tile.
    /// </summary>
    public const int Cells = 400;

    public class Tile
    {
        public int ti, tj;                 // 200 m-gitterindeks
        public float[] x, z;               // vertices
        public byte[] arm;                 // arm-bit pr. vertex
        public ushort[] k;
        public byte[] t;
        public sbyte[] up;
        public int[][] tris = new int[6][]; // LOD-sæt, trekantsindekse 3 ad gangen
        public int[] edges;                // 2 ad gangen: start, slut
        public byte[] cls;                 // 400x400 celler: bredde-klasse pr 0.5m-celle
    }

    private static Dictionary<long, Tile> tiles;
    /// <summary>Armnavne fra filens hoveddel.</summary>
    public static string[] ArmNames;
    public static bool Loaded => tiles != null;
    public static void Unload() { tiles = null; All.Clear(); }
    public static readonly List<Tile> All = new List<Tile>();
    /// <summary>
    /// The uint cast keeps a negative j from sign-extending into i's high bits, e.g. Key(1,-1) =
    /// 0x1_FFFFFFFF.
    /// </summary>
    private static long Key(int i, int j) => ((long)i << 32) ^ (uint)j;

    public static void Load()
    {
        tiles = null; All.Clear();
        var d = new Dictionary<long, Tile>();
        int parts = 0;
        for (int f = 0; f < 16; f++)
        {
            // Part 0 has no suffix, and later parts are numbered 1 to 15; the first missing later
            // part ends the loop.
            var ta = Resources.Load<TextAsset>(f == 0 ? "Kbh/Fortove" : "Kbh/Fortove_" + f);
            if (ta == null) { if (f == 0) { Debug.LogWarning("KbhFortov: Resources/Kbh/Fortove.bytes mangler"); return; } break; }
            if (!Parse(ta.bytes, d)) return;
            parts++;
        }
        tiles = d;
        Debug.Log("KbhFortov: " + All.Count + " fliser indlæst fra " + parts + " filer");
    }

    // KFV2 (4 trekantsæt), KFV3 (6 trekantsæt); begge med cls.
    private static bool Parse(byte[] b, Dictionary<long, Tile> d)
    {
        int p = 0;
        if (b.Length < 8 || b[0] != 'K' || b[1] != 'F' || b[2] != 'V' || (b[3] != '2' && b[3] != '3')) { Debug.LogWarning("KbhFortov: ukendt format"); return false; }
        // Version '3' carries six triangle sets, and '2' carries four.
        int nsets = b[3] == '3' ? 6 : 4;
        p = 4;
        int nt = I32(b, ref p); int tlen = I32(b, ref p);
        ArmNames = new string[tlen];
        // Each arm name is one length byte followed by that many UTF-8 bytes; each part file
        // replaces ArmNames.
        for (int i = 0; i < tlen; i++) { int n = b[p++]; ArmNames[i] = Encoding.UTF8.GetString(b, p, n); p += n; }
        for (int n = 0; n < nt; n++)
        {
            var t = new Tile();
            t.ti = System.BitConverter.ToInt16(b, p); p += 2;
            t.tj = System.BitConverter.ToInt16(b, p); p += 2;
            int m = I32(b, ref p);
            // Each vertex record is 13 bytes: float x, float z, arm byte, ushort k, byte t, signed
            // byte up.
            t.x = new float[m]; t.z = new float[m]; t.arm = new byte[m]; t.k = new ushort[m]; t.t = new byte[m]; t.up = new sbyte[m];
            for (int i = 0; i < m; i++)
            {
                t.x[i] = System.BitConverter.ToSingle(b, p); p += 4;
                t.z[i] = System.BitConverter.ToSingle(b, p); p += 4;
                t.arm[i] = b[p++];
                t.k[i] = System.BitConverter.ToUInt16(b, p); p += 2;
                t.t[i] = b[p++];
                t.up[i] = (sbyte)b[p++];
            }
            for (int s = 0; s < nsets; s++)
            {
                // The stored count is triangles, and each triangle has three uint32 indices.
                int c = I32(b, ref p) * 3;
                var ia = new int[c];
                for (int i = 0; i < c; i++) { ia[i] = (int)System.BitConverter.ToUInt32(b, p); p += 4; }
                t.tris[s] = ia;
            }
            int ne = I32(b, ref p) * 2;
            t.edges = new int[ne];
            for (int i = 0; i < ne; i++) { t.edges[i] = (int)System.BitConverter.ToUInt32(b, p); p += 4; }
            // rlp is the byte length of the run-length block, and rl is its end offset.
            int rlp = I32(b, ref p); int rl = p + rlp;
            t.cls = new byte[Cells * Cells]; int ri = 0;
            while (p < rl)
            {
                // Each run is 3 bytes, a value then a uint16 length; runs past 160000 cells are
                // dropped, and uncovered cells stay 0.
                byte v = b[p]; int l = System.BitConverter.ToUInt16(b, p + 1); p += 3;
                for (int i = 0; i < l && ri < t.cls.Length; i++) t.cls[ri++] = v;
            }
            // Resynchronises to the block end however the runs were consumed.
            p = rl;
            // A repeated tile key replaces the dictionary entry, but All keeps both tiles.
            d[Key(t.ti, t.tj)] = t; All.Add(t);
        }
        return true;
    }

    private static int I32(byte[] b, ref int p)
    {
        int v = System.BitConverter.ToInt32(b, p); p += 4; return v;
    }

    /// <summary>Bredde-klassen under (x,z), 255 = ingen fortovsdef.</summary>
    public static int Cell(float x, float z)
    {
        if (tiles == null) return 255;
        // For example, x=450 gives i=2 and a local 50 m, so cx=100; x=-10 gives i=-1 and a local
        // 190 m, so cx=380.
        int i = Mathf.FloorToInt(x / TileSize), j = Mathf.FloorToInt(z / TileSize);
        Tile t;
        if (!tiles.TryGetValue(Key(i, j), out t)) return 255;
        int cx = Mathf.FloorToInt((x - i * TileSize) * 2f), cz = Mathf.FloorToInt((z - j * TileSize) * 2f);
        if (cx < 0 || cz < 0 || cx >= Cells || cz >= Cells) return 255;
        // Cells are stored row-major with z as the row.
        return t.cls[cz * Cells + cx];
    }
}
