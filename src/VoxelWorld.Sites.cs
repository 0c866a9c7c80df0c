/*
 * Builds pieces of a voxel city: point-in-polygon tests for two mapped sites, a point-to-polyline
 * distance, and voxel models for a bus shelter and stone pillars. The site tests first reject
 * points outside a fixed bounding box and then run an even-odd crossing test. HedgePoly walks a
 * polyline in half-unit steps and emits quads for each step, so its output depends on the ground
 * height at every step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using PanelSettings = UnityEngine.UIElements.PanelSettings;
using PanelScaleMode = UnityEngine.UIElements.PanelScaleMode;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.LookDev;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public partial class VoxelWorld : MonoBehaviour {
    /// <summary>
    /// The bounding box check skips the polygon loop for most of the map.
    /// </summary>
    static bool InZooP(float x, float z) {
        if (x < -339f || x > -126f || z < -453f || z > -389f) return false;
        // On the first call the polygon is built once and cached: ZooP1 in order, then ZooP2
        // reversed, so the two edge lines join into one closed loop.
        if (zooPoly == null) { var loop = new List<Vector2>(ZooP1); for (int i = ZooP2.Length - 1; i >= 0; i--) loop.Add(ZooP2[i]); zooPoly = loop.ToArray(); }
        bool inside = false;
        for (int i = 0, j = zooPoly.Length - 1; i < zooPoly.Length; j = i++) {
            Vector2 pi = zooPoly[i], pj = zooPoly[j];
            // The division cannot hit zero, because the first clause only passes when the two
            // vertices lie on opposite sides of z, so their y values differ.
            if ((pi.y > z) != (pj.y > z) && x < (pj.x - pi.x) * (z - pi.y) / (pj.y - pi.y) + pi.x) inside = !inside;
        }
        return inside;
    }
    /// <summary>
    /// Returns the distance to the nearest segment of an open polyline. For example, with P =
    /// (0,0),(10,0), point (5,3) projects to t = 0.5 and gives 3, while (-4,3) clamps to t = 0 and
    /// gives 5. With fewer than two points it returns sqrt(1e9), about 31623.
    /// </summary>
    static float PolyDist(Vector2[] P, float x, float z) {
        float best = 1e9f; Vector2 p = new Vector2(x, z);
        for (int i = 0; i + 1 < P.Length; i++) {
            Vector2 a = P[i], d = P[i + 1] - a;
            // The Max guard makes a zero-length segment give t = 0, which measures to its start
            // point.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, d) / Mathf.Max(1e-6f, d.sqrMagnitude));
            best = Mathf.Min(best, ((p - (a + d * t))).sqrMagnitude);
        }
        return Mathf.Sqrt(best);
    }

    /// <summary>
    /// Runs the same crossing test on KirkeP, which is used directly and not cached.
    /// </summary>
    static bool InKirkeP(float x, float z) {
        if (x < 416f || x > 452f || z < -74f || z > -63f) return false;
        bool inside = false;
        for (int i = 0, j = KirkeP.Length - 1; i < KirkeP.Length; j = i++) {
            Vector2 pi = KirkeP[i], pj = KirkeP[j];
            if ((pi.y > z) != (pj.y > z) && x < (pj.x - pi.x) * (z - pi.y) / (pj.y - pi.y) + pi.x) inside = !inside;
        }
        return inside;
    }

    // Bus shelter: corner posts, glass back and side walls, steel roof and a wooden bench.
    static Vol BusShelterVol() {
        Vol v = new Vol(18, 13, 6);
        var shadow = Col(0.12f, 0.13f, 0.12f);
        var glass = Col(0.62f, 0.72f, 0.76f);
        var steelD = Col(0.2f, 0.22f, 0.2f);
        var wood = Col(0.45f, 0.32f, 0.2f);
        for (int y = 0; y < 12; y++) {
            // The four corner posts run the full 12 layers, from y = 0 to 11.
            foreach (int x in new int[] { 0, 17 }) foreach (int z in new int[] { 0, 5 }) v.Set(x, y, z, shadow);
            // The glass starts at y = 3, which leaves a gap under the walls. The front at z = 5
            // stays open between the posts.
            if (y >= 3) {
                for (int x = 1; x < 17; x++) v.Set(x, y, 0, glass);
                for (int z = 1; z < 5; z++) { v.Set(0, y, z, glass); v.Set(17, y, z, glass); }
            }
        }
        for (int x = 0; x < 18; x++) for (int z = 0; z < 6; z++) v.Set(x, 12, z, steelD);
        for (int x = 2; x < 16; x++) { v.Set(x, 5, 1, wood); v.Set(x, 5, 2, wood); }
        return v;
    }

    // Hedge wall along a polyline: thin wall segments with hashed height and colour variation.
    void HedgePoly(Vector2[] P, float h, float w, bool stone = false, Color32? col = null) {
        // Each segment is cut into 0.5-unit steps, and segments shorter than 0.01 are skipped.
        for (int s = 0; s + 1 < P.Length; s++) {
            Vector2 a = P[s], b = P[s + 1]; float d = Vector2.Distance(a, b); if (d < 0.01f) continue;
            // h3 is the half-width offset at right angles to the segment in XZ, and u3 is the
            // direction along it.
            Vector2 u = (b - a) / d; Vector3 h3 = new Vector3(-u.y, 0f, u.x) * (w * 0.5f), u3 = new Vector3(u.x, 0f, u.y);
            for (float t = 0f; t < d - 0.001f; t += 0.5f) {
                float t1 = Mathf.Min(t + 0.5f, d); Vector2 p0 = a + u * t, p1 = a + u * t1;
                // The base sits 0.2 below the lower of the two ground samples, so the wall does
                // not float on a slope. For ground heights 10 and 10.4, gp is 9.8.
                float gp = Mathf.Min(GroundAt(p0.x, p0.y), GroundAt(p1.x, p1.y)) - 0.2f;
                // The step index, segment index and seed give repeatable per-step shade and height
                // jitter.
                float v = 0.85f + 0.25f * Hash((int)(t * 2f), s, 77), hh = gp + 0.2f + h + 0.08f * Hash((int)(t * 2f), s, 78);
                Color32 green = Col(0.42f * v, 0.36f * v, 0.2f * v), gTop = Col(0.46f * v, 0.4f * v, 0.22f * v);
                if (stone) { float vv = 0.8f + 0.35f * Hash((int)(t * 2f), s, 79); green = Col(0.52f * vv, 0.51f * vv, 0.48f * vv); gTop = Col(0.58f * vv, 0.57f * vv, 0.54f * vv); }
                // A given colour overrides the stone shades. The sides get 0.9 of the top
                // brightness.
                if (col.HasValue) { var c = col.Value; green = new Color32((byte)(c.r * v * 0.9f), (byte)(c.g * v * 0.9f), (byte)(c.b * v * 0.9f), 255); gTop = new Color32((byte)Mathf.Min(255, c.r * v), (byte)Mathf.Min(255, c.g * v), (byte)Mathf.Min(255, c.b * v), 255); }
                Vector3 L0 = new Vector3(p0.x, 0, p0.y), R0 = new Vector3(p1.x, 0, p1.y);
                Vector3 aIn = L0 - h3, aOut = L0 + h3, bIn = R0 - h3, bOut = R0 + h3;
                QN(new Vector3(aIn.x, gp, aIn.z), new Vector3(aIn.x, hh, aIn.z), new Vector3(bIn.x, hh, bIn.z), new Vector3(bIn.x, gp, bIn.z), -h3.normalized, green);
                QN(new Vector3(bOut.x, gp, bOut.z), new Vector3(bOut.x, hh, bOut.z), new Vector3(aOut.x, hh, aOut.z), new Vector3(aOut.x, gp, aOut.z), h3.normalized, green);
                QN(new Vector3(aIn.x, hh, aIn.z), new Vector3(aOut.x, hh, aOut.z), new Vector3(bOut.x, hh, bOut.z), new Vector3(bIn.x, hh, bIn.z), Vector3.up, gTop);
                // End caps are drawn only at the start and end of each segment.
                if (t == 0f) QN(new Vector3(aOut.x, gp, aOut.z), new Vector3(aOut.x, hh, aOut.z), new Vector3(aIn.x, hh, aIn.z), new Vector3(aIn.x, gp, aIn.z), -u3, green);
                if (t1 >= d - 0.001f) QN(new Vector3(bIn.x, gp, bIn.z), new Vector3(bIn.x, hh, bIn.z), new Vector3(bOut.x, hh, bOut.z), new Vector3(bOut.x, gp, bOut.z), u3, green);
            }
        }
    }

    // Stone pillar: plinth, banded shaft and stepped cap.
    static Vol SmPilleVol(bool big) {
        // A small pillar is 3 wide with totalH 15, and a big one is 5 wide with totalH 22.
        int s = big ? 5 : 3, H = big ? 18 : 11, baseH = 4, totalH = baseH + H;
        Vol v = new Vol(s + 2, totalH + 5, s + 2);
        var concrete = Col(0.58f, 0.57f, 0.54f);
        for (int y = 0; y < totalH; y++)
            for (int x = 0; x < s; x++) for (int z = 0; z < s; z++) {
                // The first six layers form the plinth.
                bool baseP = y < baseH + 2;
                // On big pillars a pale ring sits at layer 18.
                bool ring = big && y == totalH - 4;
                float v0 = 0.92f + 0.12f * Hash(x + 3 * z, y, big ? 41 : 43);
                Color32 c = baseP ? Col(0.62f, 0.61f, 0.58f, v0) : ring ? Col(0.8f, 0.78f, 0.73f, 1f) : (y % 3 == 0) ? Col(0.66f, 0.65f, 0.61f, v0) : Col(0.74f, 0.72f, 0.68f, v0);
                v.Set(x + 1, y, z + 1, c);
            }
        int capY = baseH + H;
        // The cap steps inward: a full square, then s by s, then a square of side s - 2, which is
        // a single voxel for small pillars.
        for (int x = 0; x < s + 2; x++) for (int z = 0; z < s + 2; z++) v.Set(x, capY, z, concrete);
        for (int x = 1; x < s + 1; x++) for (int z = 1; z < s + 1; z++) v.Set(x, capY + 1, z, Col(0.7f, 0.69f, 0.66f));
        for (int x = 2; x < s; x++) for (int z = 2; z < s; z++) v.Set(x, capY + 2, z, Col(0.68f, 0.67f, 0.64f));
        // Big pillars get a two-voxel spike at the centre, at y = 25 and 26, inside the volume
        // height of 27.
        if (big) { v.Set(s / 2 + 1, capY + 3, s / 2 + 1, concrete); v.Set(s / 2 + 1, capY + 4, s / 2 + 1, concrete); }
        return v;
    }
}
