/*
 * The start/finish portal across the road: two posts just outside the paved edges joined by a
 * beam, with a chequered screen under the beam when asked for. Build makes it one static mesh in
 * the voxel material, placed at a course point (data coordinates) and facing along the road;
 * KrydsFoto finds the portals by this component.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Start/mål-portalen hen over vejen.</summary>
public class FinishPortal : MonoBehaviour
{
    /// <summary>
    /// Bygger portalen ved pos på tværs af vejen, der løber i retning forward. halfL og halfR er
    /// vejens halve bredde til venstre og højre, y er fodens højde, og flag giver den ternede skærm.
    /// </summary>
    public static FinishPortal Build(Transform parent, Vector3 pos, Vector3 forward, float halfL, float halfR, Material mat, bool flag, float y)
    {
        List<Vector3> v = new List<Vector3>();
        List<Color32> c = new List<Color32>();
        List<int> t = new List<int>();
        Color32 post = new Color32(56, 66, 87, 255), red = new Color32(204, 51, 46, 255);
        Color32 dark = new Color32(26, 26, 31, 255), light = new Color32(242, 242, 235, 255);
        // Local frame: x to the right of travel, y up, z along the road. The posts stand 1 m
        // outside the paved edges and are 5.5 m tall; the beam lies on top of them.
        float xl = -halfL - 1f, xr = halfR + 1f;
        Box(v, c, t, new Vector3(xl - 0.2f, 0f, -0.2f), new Vector3(xl + 0.2f, 5.5f, 0.2f), post);
        Box(v, c, t, new Vector3(xr - 0.2f, 0f, -0.2f), new Vector3(xr + 0.2f, 5.5f, 0.2f), post);
        Box(v, c, t, new Vector3(xl - 0.2f, 5.5f, -0.25f), new Vector3(xr + 0.2f, 5.9f, 0.25f), red);
        // Skærmen: two rows of 0.3 m squares in alternating colours under the beam.
        if (flag)
            for (int row = 0; row < 2; row++)
                for (int k = 0; xl + 0.2f + 0.3f * k < xr - 0.2f; k++)
                {
                    float x0 = xl + 0.2f + 0.3f * k, y0 = 4.9f + 0.3f * row;
                    Box(v, c, t, new Vector3(x0, y0, -0.05f), new Vector3(Mathf.Min(x0 + 0.3f, xr - 0.2f), y0 + 0.3f, 0.05f),
                        ((k + row) & 1) == 0 ? dark : light);
                }
        Mesh m = new Mesh { name = "Maalportal" };
        m.SetVertices(v); m.SetColors(c); m.SetTriangles(t, 0);
        m.RecalculateBounds();
        GameObject go = new GameObject("Maalportal");
        go.transform.SetParent(parent, false);
        go.transform.SetPositionAndRotation(WorldOrigin.ToUnity(new Vector3(pos.x, y, pos.z)), Quaternion.LookRotation(forward, Vector3.up));
        go.isStatic = true;
        go.AddComponent<MeshFilter>().sharedMesh = m;
        go.AddComponent<MeshRenderer>().sharedMaterial = mat;
        return go.AddComponent<FinishPortal>();
    }

    // Kasse mellem hjørnerne a og b med top og fire sider (ingen bund), hver side vendt udad.
    static void Box(List<Vector3> v, List<Color32> c, List<int> t, Vector3 a, Vector3 b, Color32 col)
    {
        Vector3[] k = {
            new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), new Vector3(a.x, a.y, b.z),
            new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z) };
        // Corner indices per face: top, -z, +x, +z, -x.
        int[] f = { 4, 7, 6, 5, 0, 4, 5, 1, 1, 5, 6, 2, 2, 6, 7, 3, 3, 7, 4, 0 };
        for (int q = 0; q < f.Length; q += 4)
        {
            int n = v.Count;
            for (int j = 0; j < 4; j++) { v.Add(k[f[q + j]]); c.Add(col); }
            t.Add(n); t.Add(n + 1); t.Add(n + 2);
            t.Add(n); t.Add(n + 2); t.Add(n + 3);
        }
    }
}
