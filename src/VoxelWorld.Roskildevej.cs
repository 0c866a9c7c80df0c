using System;
using System.Collections.Generic;
using UnityEngine;
#if ENABLE_INPUT_SYSTEM
using UnityEngine.InputSystem;
#endif
public partial class VoxelWorld : MonoBehaviour {
    private void SteelFencePoly(Vector2[] P, float h = 2.0f, bool black = false, float baseY = 0f, Color32? col = null) {
        Color32 post = col ?? (black ? Col(0.09f, 0.09f, 0.10f, 1) : Col(0.27f, 0.31f, 0.30f, 1));
        Color32 mesh = col ?? (black ? Col(0.07f, 0.07f, 0.08f, 1) : Col(0.23f, 0.27f, 0.26f, 1));
        float s = 0f, next = 0f;
        for (int k = 0; k < P.Length - 1; k++) {
            Vector2 a = P[k], b = P[k + 1];
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) continue;
            Vector2 t = (b - a) / len;
            Vector3 right = new Vector3(-t.y, 0, t.x);
            Vector3 fwd = new Vector3(t.x, 0, t.y);
            for (float w = 0f; w < len - 0.001f; w += 0.12f) {
                float u1 = Mathf.Min(w + 0.12f, len);
                Vector2 pa = a + t * w, pb = a + t * u1;
                float y1 = GroundAt(pa.x, pa.y) - 0.15f + baseY, y2 = GroundAt(pb.x, pb.y) - 0.15f + baseY;
                Vector3 A = new Vector3(pa.x, 0, pa.y), B = new Vector3(pb.x, 0, pb.y);
                bool stolpe = s + w >= next;
                if (stolpe) next += 2f;
                float th = stolpe ? 0.09f : 0.022f, top = stolpe ? h + 0.12f : h - 0.05f;
                Color32 cc = stolpe ? post : mesh;
                Vector3 o = right * (stolpe ? 0.045f : 0.011f);
                QN(new Vector3(A.x, y1, A.z) - o, new Vector3(A.x, y1 + top, A.z) - o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) - o, new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th) - o, -right, cc);
                QN(new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th) + o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) + o, new Vector3(A.x, y1 + top, A.z) + o, new Vector3(A.x, y1, A.z) + o, right, cc);
                QN(new Vector3(A.x, y1, A.z) + o, new Vector3(A.x, y1 + top, A.z) + o, new Vector3(A.x, y1 + top, A.z) - o, new Vector3(A.x, y1, A.z) - o, -fwd, cc);
                QN(new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th) - o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) - o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) + o, new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th) + o, fwd, cc);
                if (stolpe) QN(new Vector3(A.x, y1 + top, A.z) - o, new Vector3(A.x, y1 + top, A.z) + o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) + o, new Vector3(A.x + fwd.x * th, y1 + top, A.z + fwd.z * th) - o, Vector3.up, cc);
                float[] rails = { 0.10f, h - 0.16f };
                for (int j = 0; j < 2; j++) {
                    Vector3 A2 = new Vector3(A.x, y1 + rails[j], A.z), B2 = new Vector3(B.x, y2 + rails[j], B.z);
                    Vector3 u = Vector3.up * 0.06f, x = right * 0.025f;
                    QN(A2 - x, A2 - x + u, B2 - x + u, B2 - x, -right, post);
                    QN(B2 + x, B2 + x + u, A2 + x + u, A2 + x, right, post);
                    QN(A2 - x + u, A2 + x + u, B2 + x + u, B2 - x + u, Vector3.up, post);
                }
            }
            s += len;
        }
    }
    private void BuildRoskildevejNord(Transform parent) {
        L = course.TotalLength; V.Clear(); Cc.Clear(); I.Clear();
        Vector2[] plankevaerk = {
            new Vector2(340.43f,-417.97f), new Vector2(339.66f,-422.06f), new Vector2(331.90f,-466.60f),
            new Vector2(331.20f,-468.90f), new Vector2(329.81f,-470.15f), new Vector2(327.78f,-471.12f),
            new Vector2(306.01f,-468.27f), new Vector2(299.43f,-467.40f), new Vector2(291.20f,-466.24f),
            new Vector2(279.44f,-464.61f), new Vector2(279.88f,-462.05f) };
        Color32 planke = Col(0.22f, 0.23f, 0.24f, 1);
        Color32 kant = Col(0.15f, 0.15f, 0.16f, 1);
        float s = 0f;
        for (int k = 0; k + 1 < plankevaerk.Length; k++) {
            Vector2 a = plankevaerk[k], b = plankevaerk[k + 1];
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) continue;
            Vector2 t = (b - a) / len;
            Vector3 right = new Vector3(-t.y, 0, t.x);
            for (float w = 0f; w < len - 0.01f; w += 0.5f) {
                float u1 = Mathf.Min(w + 0.5f, len);
                Vector2 pa = a + t * w, pb = a + t * u1;
                float y1 = GroundAt(pa.x, pa.y) - 0.30f, y2 = GroundAt(pb.x, pb.y) - 0.30f;
                Vector3 A = new Vector3(pa.x, 0, pa.y), B = new Vector3(pb.x, 0, pb.y);
                Vector3 A1 = A + right * 0.1f, B1 = B + right * 0.1f;
                const float bw = 0.15f;
                for (int p = 0; p < 17; p++) {
                    float v1 = p * bw, v2 = v1 + bw;
                    Color32 c = Shade(planke, 0.86f + 0.24f * Hash(p, (int)(s + w) / 3, 17));
                    QN(new Vector3(A.x, y1 + v1, A.z), new Vector3(A.x, y1 + v2 - 0.015f, A.z), new Vector3(B.x, y2 + v2 - 0.015f, B.z), new Vector3(B.x, y2 + v1, B.z), -right, c);
                    QN(new Vector3(B1.x, y2 + v1, B1.z), new Vector3(B1.x, y2 + v2 - 0.015f, B1.z), new Vector3(A1.x, y1 + v2 - 0.015f, A1.z), new Vector3(A1.x, y1 + v1, A1.z), right, c);
                    QN(new Vector3(A.x, y1 + v2 - 0.015f, A.z) - right * 0.005f, new Vector3(A.x, y1 + v2, A.z) - right * 0.005f, new Vector3(B.x, y2 + v2, B.z) - right * 0.005f, new Vector3(B.x, y2 + v2 - 0.015f, B.z) - right * 0.005f, -right, kant);
                }
                float hk = 2.5f;
                QN(new Vector3(A.x, y1 + hk, A.z), new Vector3(A1.x, y1 + hk, A1.z), new Vector3(B1.x, y2 + hk, B1.z), new Vector3(B.x, y2 + hk, B.z), Vector3.up, kant);
                // Standere bag plankerne hver 2,4 m
                if (Mathf.Repeat(s + w, 2.4f) < 0.49f) {
                    Vector3 L1 = A1, R1 = A1 + right * 0.1f;
                    Vector3 g = new Vector3(t.x, 0, t.y) * 0.1f;
                    QN(new Vector3(L1.x, y1, L1.z), new Vector3(L1.x, y1 + hk + 0.05f, L1.z), new Vector3(L1.x + g.x, y1 + hk + 0.05f, L1.z + g.z), new Vector3(L1.x + g.x, y1, L1.z + g.z), right, kant);
                    QN(new Vector3(R1.x, y1, R1.z), new Vector3(R1.x, y1 + hk + 0.05f, R1.z), new Vector3(R1.x + g.x, y1 + hk + 0.05f, R1.z + g.z), new Vector3(R1.x + g.x, y1, R1.z + g.z), right, kant);
                }
            }
            s += len;
        }
        Spawn(MakeMesh("KroegersPlankevaerk"), Vector3.zero, Quaternion.identity, parent, "KroegersPlankevaerk", true);
        V.Clear(); Cc.Clear(); I.Clear();
        // Trådhegn med grønne stolper, blåt banner og hvid skrift
        Vector2[] kb = { new Vector2(279.44f, -464.61f), new Vector2(259.03f, -461.90f), new Vector2(254.91f, -461.25f) };
        Color32 traad = Col(0.56f, 0.58f, 0.58f, 1);
        Color32 groen = Col(0.20f, 0.36f, 0.26f, 1);
        Color32 blaa = Col(0.12f, 0.17f, 0.36f, 1);
        Color32 hvid = Col(0.92f, 0.93f, 0.95f, 1);
        s = 0f;
        for (int k = 0; k + 1 < kb.Length; k++) {
            Vector2 a = kb[k], b = kb[k + 1];
            float len = Vector2.Distance(a, b);
            Vector2 t = (b - a) / len;
            Vector3 right = new Vector3(-t.y, 0, t.x);
            Vector3 fwd = new Vector3(t.x, 0, t.y);
            for (float w = 0f; w < len - 0.01f; w += 0.25f) {
                Vector2 pa = a + t * w;
                float y1 = GroundAt(pa.x, pa.y) - 0.10f;
                Vector3 A = new Vector3(pa.x, 0, pa.y);
                bool stolpe = Mathf.Repeat(s + w, 2.5f) < 0.24f;
                float th = stolpe ? 0.07f : 0.012f;
                Color32 cc = stolpe ? groen : traad;
                QN(new Vector3(A.x, y1, A.z), new Vector3(A.x, y1 + 3f, A.z), new Vector3(A.x + fwd.x * th, y1 + 3f, A.z + fwd.z * th), new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th), -right, cc);
                QN(new Vector3(A.x + fwd.x * th, y1, A.z + fwd.z * th) + right * 0.02f, new Vector3(A.x + fwd.x * th, y1 + 3f, A.z + fwd.z * th) + right * 0.02f, new Vector3(A.x, y1 + 3f, A.z) + right * 0.02f, new Vector3(A.x, y1, A.z) + right * 0.02f, right, cc);
                float u1 = Mathf.Min(w + 0.25f, len);
                Vector2 pb = a + t * u1;
                float y2 = GroundAt(pb.x, pb.y) - 0.10f;
                Vector3 B = new Vector3(pb.x, 0, pb.y);
                foreach (float rh in new[] { 0.15f, 2.95f })
                    QN(new Vector3(A.x, y1 + rh, A.z), new Vector3(A.x, y1 + rh + 0.05f, A.z), new Vector3(B.x, y2 + rh + 0.05f, B.z), new Vector3(B.x, y2 + rh, B.z), -right, groen);
                float sb = s + w;
                if (sb > 2.5f && sb < 22.5f) {
                    Vector3 Ab = A + right * 0.03f, Bb = B + right * 0.03f;
                    QN(new Vector3(Ab.x, y1 + 1.2f, Ab.z), new Vector3(Ab.x, y1 + 2.8f, Ab.z), new Vector3(Bb.x, y2 + 2.8f, Bb.z), new Vector3(Bb.x, y2 + 1.2f, Bb.z), -right, blaa);
                    QN(new Vector3(Bb.x, y2 + 1.2f, Bb.z) + right * 0.01f, new Vector3(Bb.x, y2 + 2.8f, Bb.z) + right * 0.01f, new Vector3(Ab.x, y1 + 2.8f, Ab.z) + right * 0.01f, new Vector3(Ab.x, y1 + 1.2f, Ab.z) + right * 0.01f, right, blaa);
                    if (sb > 8f && sb < 20f && Hash((int)(sb * 4f), 3, 29) > 0.45f)
                        foreach (float ty in new[] { 2.15f, 1.85f })
                            QN(new Vector3(Ab.x, y1 + ty, Ab.z) - right * 0.005f, new Vector3(Ab.x, y1 + ty + 0.12f, Ab.z) - right * 0.005f, new Vector3(Bb.x, y2 + ty + 0.12f, Bb.z) - right * 0.005f, new Vector3(Bb.x, y2 + ty, Bb.z) - right * 0.005f, -right, hvid);
                }
            }
            s += len;
        }
        Spawn(MakeMesh("KBTraadhegn"), Vector3.zero, Quaternion.identity, parent, "KBTraadhegn", true);
        V.Clear(); Cc.Clear(); I.Clear();
        // Stålhegn langs banens højre kant
        if (Road(22f, -440f, out _, out float sa) && Road(-116f, -420f, out _, out float se)) {
            if (se < sa) { var tt = sa; sa = se; se = tt; }
            if (se - sa > 400f) { var tt = sa; sa = se; se = tt + L; }
            var st = new System.Collections.Generic.List<Vector2>();
            for (float sf = sa; sf <= se + 0.01f; sf += 2f) {
                float ss = Mathf.Repeat(sf, L);
                Vector3 p = course.GetPosition(ss);
                Vector3 d2 = course.GetPosition(Mathf.Repeat(sf + 1f, L)) - course.GetPosition(Mathf.Repeat(sf - 1f, L));
                d2.y = 0f; d2.Normalize();
                Vector3 r2 = new Vector3(d2.z, 0f, -d2.x);
                Vector3 e = p + r2 * (course.PavedExtent(ss, -1) + 0.35f);
                if (e.x > -41.5f && e.x < -23.7f) {
                    if (st.Count > 1) SteelFencePoly(st.ToArray());
                    st.Clear(); continue;
                }
                st.Add(new Vector2(e.x, e.z));
            }
            if (st.Count > 1) SteelFencePoly(st.ToArray());
            Spawn(MakeMesh("SlotStaalhegn"), Vector3.zero, Quaternion.identity, parent, "SlotStaalhegn", true);
            V.Clear(); Cc.Clear(); I.Clear();
        }
        Spawn(VolMesh(BusShelterVol(), "BusskurRoskildevej"), new Vector3(268.5f, GroundAt(268.5f, -464.4f) - 0.5f, -464.4f),
            Quaternion.Euler(0, 172.5f, 0), parent, "BusskurRoskildevej", true).transform.localScale = Vector3.one * 0.5f;
    }
    /// <summary>Fa Kirkegaard: mur mod kirkegården og en promenade mellem muren og banen.</summary>
    private void BuildFaKirkegaard(Transform parent) {
        L = course.TotalLength; V.Clear(); Cc.Clear(); I.Clear();
        Func<float, float> murZ = x => -75f - 0.17362f * (x - 458.83f);
        BrickWallPoly(new[] { new Vector2(624f, murZ(624f)), new Vector2(462f, murZ(462f)) },
            0f, 2.2f, false, 0.84f, 0.68f, 0.61f, Col(0.62f, 0.52f, 0.48f, 1f), false);
        Spawn(MakeMesh("FaKirkegaardMur"), Vector3.zero, Quaternion.identity, parent, "FaKirkegaardMur", true);
        V.Clear(); Cc.Clear(); I.Clear();
        // Promenade mellem muren og banen
        float cA, cB;
        if (!Road(624f, murZ(624f) + 15f, out _, out cA) || !Road(462f, murZ(462f) + 15f, out _, out cB)) return;
        if (cB < cA) { var tt = cA; cA = cB; cB = tt; }
        Func<float, Vector3> Pt = s => course.GetPosition(Mathf.Repeat(s, L));
        Func<float, Vector3> R = s => {
            Vector3 d = Pt(s + 1f) - Pt(s - 1f);
            d.y = 0f;
            d.Normalize();
            return new Vector3(-d.z, 0, d.x);
        };
        for (float s = cA; s < cB - 0.01f; s += 1f) {
            float s1 = Mathf.Min(s + 1f, cB);
            Vector3 r0 = R(s), r1 = R(s1);
            Vector3 p0 = Pt(s), p1 = Pt(s1);
            Vector3 A = p0 + r0 * (course.PavedExtent(Mathf.Repeat(s, L), 1) - 0.05f), B = p1 + r1 * (course.PavedExtent(Mathf.Repeat(s1, L), 1) - 0.05f);
            // Afstand langs sideretningen til murens linje
            float off = (murZ(p0.x) - p0.z) / (r0.z + 0.17362f * r0.x);
            float off1 = (murZ(p1.x) - p1.z) / (r1.z + 0.17362f * r1.x);
            Vector3 A2 = p0 + r0 * (off - 0.02f), B2 = p1 + r1 * (off1 - 0.02f);
            if (off < course.PavedExtent(Mathf.Repeat(s, L), 1) + 0.2f) continue;
            float y0 = course.RoadSurfaceY(A.x, A.z) + 0.11f, y1 = course.RoadSurfaceY(B.x, B.z) + 0.11f;
            Color32 c = Col(0.80f, 0.74f, 0.62f, 0.94f + 0.08f * Hash((int)s, 3, 11));
            QN(new Vector3(A.x, y0, A.z), new Vector3(A2.x, y0, A2.z), new Vector3(B2.x, y1, B2.z), new Vector3(B.x, y1, B.z), Vector3.up, c);
        }
        Spawn(MakeMesh("FaPromenade"), Vector3.zero, Quaternion.identity, parent, "FaPromenade", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }
    /// <summary>
    /// Pileallé: teglmur med lys afdækning langs banens side, lygter ved lågen,
    /// Storm P-museet og de gamle huse langs vejen.
    /// </summary>
    private void BuildPileAlle(Transform parent) {
        L = course.TotalLength;
        if (!Road(410f, -49f, out _, out float s0)) return;
        Road(412f, -103f, out _, out float sLaage);
        Func<float, Vector3> Pt = s => course.GetPosition(Mathf.Repeat(s, L));
        Func<float, Vector3> R = s => {
            Vector3 d = Pt(s + 1f) - Pt(s - 1f);
            d.y = 0f;
            d.Normalize();
            return new Vector3(-d.z, 0, d.x);
        };
        Road(409f, -119.5f, out _, out float sSlut);
        if (sSlut < s0 + 20f) sSlut = s0 + 60f;
        V.Clear(); Cc.Clear(); I.Clear();
        Color32 stone = Col(0.95f, 0.95f, 0.93f, 1f);
        for (float s = s0 + 12f; s < sSlut - 0.6f; s += 0.5f) {
            if (Mathf.Abs(s - sLaage) < 2.6f || Mathf.Abs(s + 0.5f - sLaage) < 2.6f) continue; // låge
            Vector3 r0 = R(s), r1 = R(s + 0.5f);
            float o0 = course.PavedExtent(Mathf.Repeat(s, L), 1) + 0.25f, o1 = course.PavedExtent(Mathf.Repeat(s + 0.5f, L), 1) + 0.25f;
            Vector3 A = Pt(s) + r0 * o0, B = Pt(s + 0.5f) + r1 * o1;
            float y0 = course.RoadSurfaceY(A.x, A.z) + 0.10f, y1 = course.RoadSurfaceY(B.x, B.z) + 0.10f;
            Vector3 A2 = A + r0 * 0.45f, B2 = B + r1 * 0.45f;
			float shade = 0.92f + 0.12f * Hash((int)(s * 2f), 1, 5);
            Color32 c = Col(0.88f, 0.60f, 0.50f, shade), dark = Col(0.70f, 0.48f, 0.40f, 1f);
            Q(new Vector3(A.x, y0 - 0.4f, A.z), new Vector3(A.x, y0 + 1.75f, A.z), new Vector3(B.x, y1 + 1.75f, B.z), new Vector3(B.x, y1 - 0.4f, B.z), c);
            Q(new Vector3(B2.x, y1 - 0.4f, B2.z), new Vector3(B2.x, y1 + 1.75f, B2.z), new Vector3(A2.x, y0 + 1.75f, A2.z), new Vector3(A2.x, y0 - 0.4f, A2.z), c);
            Q(new Vector3(A.x, y0 - 0.4f, A.z) - r0 * 0.02f, new Vector3(A.x, y0 + 0.15f, A.z) - r0 * 0.02f, new Vector3(B.x, y1 + 0.15f, B.z) - r1 * 0.02f, new Vector3(B.x, y1 - 0.4f, B.z) - r1 * 0.02f, dark);
            // Afdækningen oven på muren, buet mellem pillerne
            float ph = ((s - s0) / 1.2f) % 1f;
            float ah = 1.87f + 0.16f * Mathf.Abs(Mathf.Sin(ph * Mathf.PI));
            Vector3 A0 = A - r0 * 0.08f, A2p = A2 + r0 * 0.08f, B0 = B - r1 * 0.08f, B2p = B2 + r1 * 0.08f;
            Q(new Vector3(A0.x, y0 + 1.75f, A0.z), new Vector3(A0.x, y0 + ah, A0.z), new Vector3(B0.x, y1 + ah, B0.z), new Vector3(B0.x, y1 + 1.75f, B0.z), stone);
            Q(new Vector3(B2p.x, y1 + 1.75f, B2p.z), new Vector3(B2p.x, y1 + ah, B2p.z), new Vector3(A2p.x, y0 + ah, A2p.z), new Vector3(A2p.x, y0 + 1.75f, A2p.z), stone);
            Q(new Vector3(A0.x, y0 + ah, A0.z), new Vector3(A2p.x, y0 + ah, A2p.z), new Vector3(B2p.x, y1 + ah, B2p.z), new Vector3(B0.x, y1 + ah, B0.z), stone);
            Q(new Vector3(B0.x, y1 + ah, B0.z), new Vector3(B2p.x, y1 + ah, B2p.z), new Vector3(A2p.x, y0 + ah, A2p.z), new Vector3(A0.x, y0 + ah, A0.z), stone);
        }
        Spawn(MakeMesh("Kirkemur"), Vector3.zero, Quaternion.identity, parent, "Kirkemur", true);
        V.Clear(); Cc.Clear(); I.Clear();
        // Lygter på hver side af lågen
        Mesh lamp = VolMesh(GateLampVol(), "KirkeLaageLygte");
        foreach (float dl in new[] { -2.6f, 2.6f }) {
            float sl = sLaage + dl;
            Vector3 lp = Pt(sl) + R(sl) * (course.PavedExtent(Mathf.Repeat(sl, L), 1) + 0.6f);
            Spawn(lamp, new Vector3(lp.x, course.RoadSurfaceY(lp.x, lp.z) + 0.10f - 1f, lp.z), Quaternion.identity, parent, "KirkeLaageLygte", true);
        }
        Mesh gitter = VolMesh(FenceVol(), "KirkeGitter");
        for (float sg = s0 - 52f; sg < s0 - 52f; sg += 4f) {
            Vector3 rg = R(sg);
            Vector3 gp = Pt(sg) + rg * (course.PavedExtent(Mathf.Repeat(sg, L), 1) + 0.4f);
            Spawn(gitter, new Vector3(gp.x, course.RoadSurfaceY(gp.x, gp.z) + 0.10f - 1f, gp.z), Quaternion.LookRotation(rg, Vector3.up), parent, "KirkeGitter", false);
        }
        // Storm P-museet på den modsatte side af banen
        if (Road(396.5f, -87f, out _, out float sc)) {
            Vector3 p = Pt(sc), inn = -R(sc);
            float o = course.PavedExtent(sc, -1);
            Vector3 a0 = p + inn * (o + 0.35f), a1 = a0 + inn * 5.5f;
            float y0 = course.RoadSurfaceY(a0.x, a0.z) + 0.10f;
            Spawn(VolMesh(StormPVol(), "StormP"), new Vector3(a1.x, y0 - 1f, a1.z), Quaternion.LookRotation(inn, Vector3.up), parent, "StormPMuseet", true);
        }
        // Husene på selve Pileallé
        foreach (PileHus h in PileHuse) {
            Vol v = FbgModel(h.Name);
            if (v == null) continue;
            FillDown(v, 2);
            Vector3 inn = new Vector3(h.Dx, 0, h.Dz);
            float y0 = course.RoadSurfaceY(h.Fx, h.Fz) + 0.10f;
            Spawn(VolMesh(v, h.Name), new Vector3(h.Cx, y0 - 1f, h.Cz), Quaternion.LookRotation(inn, Vector3.up), parent, h.Name, true);
        }
    }
    /// <summary>Fylder hver søjle ned til bunden med farven fra dens laveste voxel,
    /// når den laveste voxel ligger præcis i højden g.</summary>
    private static void FillDown(Vol v, int g) {
        for (int z = 0; z < v.sz; z++)
            for (int x = 0; x < v.sx; x++) {
                int f = -1;
                for (int y = 0; y < v.sy; y++) if (v.Has(x, y, z)) { f = y; break; }
                if (f != g) continue;
                Color32 c = v.d[(f * v.sz + z) * v.sx + x];
                for (int y = 0; y < g; y++) v.Set(x, y, z, c);
            }
    }
}
