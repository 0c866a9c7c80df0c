using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public partial class VoxelWorld : MonoBehaviour
{
    void BuildBanebro(Transform parent)
    {
        if (!course.Kbh) return;
        V.Clear();
        Cc.Clear();
        I.Clear();
        // One ground sample near the deck centre sets every height here, so the deck spans gw+4.7
        // to gw+6.0.
        float gw = GroundAt(-1277.5f, -328f);
        float y0 = gw + 4.7f, y1 = y0 + 1.3f;
        Color32 conc = Col(0.26f, 0.32f, 0.3f, 1f), concD = Col(0.2f, 0.24f, 0.23f, 1f),
            abutment = Col(0.52f, 0.32f, 0.25f, 1f), foliage = Col(0.3f, 0.48f, 0.2f, 1f),
            ballast = Col(0.36f, 0.42f, 0.22f, 1f), railMet = Col(0.45f, 0.43f, 0.4f, 1f),
            rail = Col(0.3f, 0.27f, 0.25f, 1f);
        // Makes six QN calls, one per face, each with four corners and that face's outward axis.
        // Callers keep x0<x1, ya<yb and z0<z1 so those directions point away from the box.
        Action<float, float, float, float, float, float, Color32> Box = delegate (float x0, float x1, float ya, float yb, float z0, float z1, Color32 c)
        {
            QN(new Vector3(x0, ya, z0), new Vector3(x0, yb, z0), new Vector3(x1, yb, z0), new Vector3(x1, ya, z0), Vector3.back, c);
            QN(new Vector3(x1, ya, z1), new Vector3(x1, yb, z1), new Vector3(x0, yb, z1), new Vector3(x0, ya, z1), Vector3.forward, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, yb, z1), new Vector3(x0, yb, z0), new Vector3(x0, ya, z0), Vector3.left, c);
            QN(new Vector3(x1, ya, z0), new Vector3(x1, yb, z0), new Vector3(x1, yb, z1), new Vector3(x1, ya, z1), Vector3.right, c);
            QN(new Vector3(x0, yb, z0), new Vector3(x0, yb, z1), new Vector3(x1, yb, z1), new Vector3(x1, yb, z0), Vector3.up, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, ya, z0), new Vector3(x1, ya, z0), new Vector3(x1, ya, z1), Vector3.down, c);
        };
        Box(-1285.5f, -1269.5f, y0, y1, -353.5f, -304.5f, conc);
        // The side walls are flush with the deck's x edges and reach 0.3 below the deck and 1.1
        // above it.
        foreach (float wx in new float[] { -1285.5f, -1270.2f })
            Box(wx, wx + .7f, y0 - .3f, y1 + 1.1f, -353.5f, -304.5f, concD);
        // tz runs -352, -349, …, -307, which gives 16 strips, each 0.45 deep.
        for (float tz = -352; tz < -305; tz += 3f)
            Box(-1285f, -1270f, y0 - .45f, y0, tz, tz + .35f, concD);
        Box(-1284.8f, -1270.9f, y1, y1 + .35f, -353.5f, -304.5f, railMet);
        // These strips run from z -400 to -260, past both deck ends. Everything beneath them (the
        // deck layer, the end blocks and the embankment layer) tops out at y1+0.35, so they rest
        // level along their whole length.
        foreach (float px in new float[] { -1282.2f, -1280.8f, -1275.2f, -1273.8f })
            Box(px, px + .12f, y1 + .35f, y1 + .55f, -400f, -260f, rail);
        // Each block overlaps a deck end by 1.5 and reaches 1 below the sampled ground.
        Box(-1288f, -1267f, gw - 1f, y1 + .35f, -306f, -296f, abutment);
        Box(-1288f, -1267f, gw - 1f, y1 + .35f, -362f, -352f, abutment);
        Box(-1292f, -1263f, gw - 1f, y1 + .3f, -296f, -255f, ballast);
        // Starts at y1+0.29, which is 0.01 inside the ballast top.
        Box(-1287f, -1268f, y1 + .29f, y1 + .35f, -296f, -255f, foliage);
        Box(-1292f, -1263f, gw - 1f, y1 + .3f, -405f, -362f, ballast);
        Box(-1287f, -1268f, y1 + .29f, y1 + .35f, -405f, -362f, foliage);
        Box(-1284.8f, -1270.9f, y1 + .3f, y1 + .35f, -405f, -255f, railMet);
        Spawn(MakeMesh("Banebro"), Vector3.zero, Quaternion.identity, parent, "Banebro");

        V.Clear();
        Cc.Clear();
        I.Clear();
        Color32 lit = Col(0.78f, 0.78f, 0.75f, 1f);
        // Second mesh: two brick wall runs, each a two-point line with the same settings.
        BrickWallPoly(new[] { new Vector2(-2066f, -284.4f), new Vector2(-2029f, -285.9f) }, 0f, 1.1f, false, .7f, .7f, .67f, lit);
        BrickWallPoly(new[] { new Vector2(-2062f, -332.8f), new Vector2(-2028f, -331.4f) }, 0f, 1.1f, false, .7f, .7f, .67f, lit);
        Spawn(MakeMesh("BroRaekvaerk"), Vector3.zero, Quaternion.identity, parent, "BroRaekvaerk");
        V.Clear();
        Cc.Clear();
        I.Clear();
    }

    void BuildHvidovreBroer(Transform parent)
    {
        if (!course.Kbh) return;
        V.Clear();
        Cc.Clear();
        I.Clear();
        float cx = -3255.3f;
        // The deck is 48 wide in x around cx and 41 deep in z. Piles and fences take their own
        // ground samples instead of using this one.
        float gy = GroundAt(cx, -1201.5f) + 5.2f;
        float ty = gy + 1.4f;
        Color32 beam = Col(0.66f, 0.66f, 0.63f, 1f), beamD = Col(0.52f, 0.52f, 0.5f, 1f),
            pileC = Col(0.9f, 0.9f, 0.87f, 1f), railMet = Col(0.45f, 0.43f, 0.4f, 1f),
            rail = Col(0.3f, 0.27f, 0.25f, 1f), fence = Col(0.55f, 0.57f, 0.56f, 1f);
        Action<float, float, float, float, float, float, Color32> Box = delegate (float x0, float x1, float ya, float yb, float z0, float z1, Color32 c)
        {
            QN(new Vector3(x0, ya, z0), new Vector3(x0, yb, z0), new Vector3(x1, yb, z0), new Vector3(x1, ya, z0), Vector3.back, c);
            QN(new Vector3(x1, ya, z1), new Vector3(x1, yb, z1), new Vector3(x0, yb, z1), new Vector3(x0, ya, z1), Vector3.forward, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, yb, z1), new Vector3(x0, yb, z0), new Vector3(x0, ya, z0), Vector3.left, c);
            QN(new Vector3(x1, ya, z0), new Vector3(x1, yb, z0), new Vector3(x1, yb, z1), new Vector3(x1, ya, z1), Vector3.right, c);
            QN(new Vector3(x0, yb, z0), new Vector3(x0, yb, z1), new Vector3(x1, yb, z1), new Vector3(x1, yb, z0), Vector3.up, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, ya, z0), new Vector3(x1, ya, z0), new Vector3(x1, ya, z1), Vector3.down, c);
        };
        float wW = cx - 24f, wE = cx + 24f, zS = -1222f, zN = -1181f;
        Box(wW, wE, gy, ty, zS, zN, beam);
        // sz runs -1221, -1215, …, -1185, which gives seven strips.
        for (float sz = zS + 1f; sz < zN - 1f; sz += 6f)
            Box(wW, wE, gy - .6f, gy, sz, sz + .8f, beamD);
        Box(wW, wE, ty, ty + .9f, zS, zS + .3f, beamD);
        Box(wW, wE, ty, ty + .9f, zN - .3f, zN, beamD);
        // The pile rows sit at x -3246.7 and -3265.1. pz runs from -1220.5 in steps of 4.5 to
        // -1184.5, giving nine piles per row, each from 0.5 below its own ground up to gy-0.6.
        foreach (float px in new float[] { cx + 8.6f, cx - 9.8f })
        {
            for (float pz = zS + 1.5f; pz < zN - 1f; pz += 4.5f)
                Box(px - .45f, px + .45f, GroundAt(px, pz) - .5f, gy - .6f, pz - .6f, pz + .6f, pileC);
            // The fence sits 2.4 beyond its pile row, on the side away from cx. One ground height,
            // taken at mid z, serves its whole length.
            float fx = px + (px > cx ? 2.4f : -2.4f);
            float fy = GroundAt(fx, (zS + zN) * .5f);
            Box(fx - .05f, fx + .05f, fy + 1f, fy + 1.1f, zS, zN, fence);
            // Posts go from -1222 to -1182 inclusive, 21 in all.
            for (float fz = zS; fz <= zN; fz += 2f)
                Box(fx - .05f, fx + .05f, fy, fy + 1.1f, fz, fz + .08f, fence);
            // End blocks, 1.2 by 0.6, stand at both z ends and run from below the fence ground up
            // to gy.
            Box(fx - .6f, fx + .6f, fy - .5f, gy, zS, zS + .6f, beamD);
            Box(fx - .6f, fx + .6f, fy - .5f, gy, zN - .6f, zN, beamD);
        }
        // This layer is inset 0.4 between the 0.3-deep end beams, leaving a 0.1 gap at each end.
        Box(wW, wE, ty, ty + .3f, zS + .4f, zN - .4f, railMet);
        // Each rz gives two strips 1.5 apart. The last pair ends at -1184.88, still inside this
        // layer.
        foreach (float rz in new float[] { -1218f, -1213.5f, -1206f, -1201.5f, -1196f, -1191.5f, -1186.5f })
        {
            Box(wW, wE, ty + .3f, ty + .5f, rz, rz + .12f, rail);
            Box(wW, wE, ty + .3f, ty + .5f, rz + 1.5f, rz + 1.62f, rail);
        }
        Spawn(MakeMesh("HvidovreBanebro"), Vector3.zero, Quaternion.identity, parent, "HvidovreBanebro");
        V.Clear();
        Cc.Clear();
        I.Clear();

        Color32 rc = Col(0.78f, 0.78f, 0.75f, 1f);
        // Both polylines go to MetalRail and are baked together as this method's second mesh.
        MetalRail(new[] { new Vector2(-3143.8f, -2583.5f), new Vector2(-3142.3f, -2587.2f), new Vector2(-3140.3f, -2592f), new Vector2(-3138.9f, -2595.4f), new Vector2(-3136.4f, -2600.8f), new Vector2(-3134.6f, -2604.5f), new Vector2(-3131.8f, -2610f), new Vector2(-3130f, -2613.6f), new Vector2(-3127.2f, -2618.9f), new Vector2(-3125.4f, -2622.4f), new Vector2(-3122.9f, -2627.9f) });
        MetalRail(new[] { new Vector2(-3178.5f, -2581f), new Vector2(-3175.9f, -2586.7f), new Vector2(-3174.3f, -2590.3f), new Vector2(-3172.2f, -2595.7f), new Vector2(-3170.6f, -2599.5f), new Vector2(-3168.1f, -2605.3f), new Vector2(-3166.4f, -2609f), new Vector2(-3163.9f, -2614.5f), new Vector2(-3162.3f, -2618.1f), new Vector2(-3159.8f, -2623.5f), new Vector2(-3158.2f, -2627.1f), new Vector2(-3155.9f, -2632.6f) });
        Spawn(MakeMesh("MotorvejsbroRaekvaerk"), Vector3.zero, Quaternion.identity, parent, "MotorvejsbroRaekvaerk");
        V.Clear();
        Cc.Clear();
        I.Clear();
    }
}
