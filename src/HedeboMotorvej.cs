/*
 * Describes one road as a centreline sampled every 4 units (positions X and Z, heights Y, sideways
 * unit normals NX and NZ), and uses it both to shape terrain and to move traffic. Project turns a
 * world point into a distance s along the road, a signed sideways offset u and the road height.
 * Top and Fill turn that into a new ground height: flat under the road, 1:2 ramps out to 40 units,
 * and a capped cut around each Under entry. Init lazily fills a shared padded bounding box and
 * length on the first Project call. MotorvejTrafik reads the same arrays every frame to slide cars
 * along looping lanes.
 */
using UnityEngine;

public static class HedeboMotorvej
{
    /// <summary>
    /// As Top uses them, WL is the road width on the positive-u side and WR on the negative-u side,
    /// with Verge added beyond either. Drop lowers the target ground below Y, UHW is the underpass
    /// half-width and UFill the extra band around it.
    /// </summary>
    public const float WL = 13.15f, WR = 13.95f, Median = 1.55f, Verge = 0.6f;
    public const float Drop = 0.35f, Slope = 2f, UHW = 2.8f, UFill = 2.5f;

    /// <summary>
    /// Sample i lies at distance 4*i along the road. X, Z, Y, NX and NZ must have equal lengths,
    /// because every method reads index i and i+1 from all of them.
    /// </summary>
    public static readonly float[] X = { 8422.3f,8424.83f,8428.22f,8432.04f,8436f,8440f,8444f,8448f,8452f,8456f,8460f,8464f,8468f,8472f,8476f,8480.01f,8484.01f,8488f,8492f,8495.99f,8499.99f,8503.98f,8507.97f,8511.96f,8515.94f,8519.91f,8523.88f,8527.85f,8531.82f,8535.79f,8539.75f,8543.72f,8547.69f,8551.66f,8555.62f,8559.58f,8563.55f,8567.51f,8571.46f,8575.42f,8579.38f,8583.34f,8587.3f,8591.25f,8595.21f,8599.17f,8603.13f,8607.08f,8611.04f,8615f,8618.96f,8622.91f,8626.87f,8630.83f,8634.78f,8638.74f,8642.69f,8646.64f,8650.59f,8654.55f,8658.5f,8662.45f,8666.4f,8670.35f,8674.31f,8678.26f,8682.21f,8686.16f,8690.12f,8694.07f,8698.02f,8701.97f,8705.92f,8709.86f,8713.81f,8717.76f,8721.7f,8725.65f,8729.6f,8733.54f,8737.49f,8741.43f,8745.38f,8749.32f,8753.27f,8757.21f,8761.15f,8765.09f,8769.03f,8772.97f,8776.91f,8780.85f,8784.79f,8788.73f,8792.67f,8796.61f,8800.55f,8804.49f,8808.43f,8812.37f,8816.31f,8820.25f,8824.18f,8828.11f,8832.05f,8835.98f,8839.91f,8843.85f,8847.78f,8851.71f,8855.64f,8859.58f,8863.51f,8867.44f,8871.37f,8875.31f,8879.24f,8883.17f,8887.1f,8891.03f,8894.95f,8898.88f,8902.8f,8906.73f,8910.65f,8914.57f,8918.5f,8922.42f,8926.35f,8930.27f,8934.2f,8938.12f,8942.05f,8945.97f,8949.89f,8953.82f,8957.74f,8961.65f,8965.57f,8969.49f,8973.4f,8977.32f,8981.23f,8985.15f,8989.07f,8992.98f,8996.9f,9000.81f,9004.73f,9008.64f,9012.56f,9016.48f,9020.39f,9024.3f,9028.21f,9032.12f,9036.03f,9039.93f,9043.84f,9047.75f,9051.65f,9055.56f,9059.47f,9063.37f,9067.28f,9071.19f,9075.1f,9079f,9082.91f,9086.81f,9090.72f,9094.62f,9098.52f,9102.42f,9106.32f,9110.22f,9114.12f,9118.01f,9121.91f,9125.81f,9129.71f,9133.6f,9137.47f,9141.19f,9144.49f,9146.95f };
    public static readonly float[] Z = { 4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.92f,4752.91f,4752.86f,4752.77f,4752.61f,4752.42f,4752.2f,4751.97f,4751.73f,4751.48f,4751.19f,4750.83f,4750.4f,4749.92f,4749.42f,4748.91f,4748.4f,4747.88f,4747.37f,4746.86f,4746.35f,4745.83f,4745.3f,4744.75f,4744.19f,4743.62f,4743.04f,4742.46f,4741.88f,4741.3f,4740.72f,4740.14f,4739.56f,4738.98f,4738.4f,4737.82f,4737.23f,4736.65f,4736.07f,4735.49f,4734.9f,4734.31f,4733.71f,4733.1f,4732.48f,4731.87f,4731.25f,4730.63f,4730.02f,4729.4f,4728.78f,4728.17f,4727.55f,4726.93f,4726.32f,4725.7f,4725.08f,4724.46f,4723.83f,4723.19f,4722.55f,4721.9f,4721.25f,4720.6f,4719.94f,4719.29f,4718.64f,4717.98f,4717.33f,4716.68f,4716.01f,4715.34f,4714.67f,4713.98f,4713.29f,4712.61f,4711.92f,4711.23f,4710.54f,4709.85f,4709.16f,4708.47f,4707.78f,4707.09f,4706.4f,4705.72f,4705.02f,4704.33f,4703.63f,4702.91f,4702.19f,4701.46f,4700.73f,4700f,4699.27f,4698.53f,4697.8f,4697.07f,4696.34f,4695.61f,4694.88f,4694.15f,4693.41f,4692.68f,4691.95f,4691.2f,4690.45f,4689.69f,4688.92f,4688.15f,4687.38f,4686.6f,4685.83f,4685.05f,4684.28f,4683.51f,4682.73f,4681.96f,4681.18f,4680.41f,4679.64f,4678.86f,4678.08f,4677.29f,4676.49f,4675.68f,4674.87f,4674.05f,4673.23f,4672.42f,4671.6f,4670.79f,4669.97f,4669.15f,4668.34f,4667.52f,4666.7f,4665.89f,4665.07f,4664.25f,4663.42f,4662.59f,4661.74f,4660.88f,4660.03f,4659.17f,4658.31f,4657.45f,4656.59f,4655.73f,4654.87f,4654.02f,4653.16f,4652.3f,4651.44f,4650.58f,4649.72f,4648.85f,4647.98f,4647.1f,4646.21f,4645.32f,4644.42f,4643.53f,4642.63f,4641.73f,4640.84f,4639.94f,4639.05f,4638.15f,4637.26f,4636.4f,4635.63f,4635.06f };
    public static readonly float[] Y = { 30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.67f,30.66f,30.66f,30.66f,30.65f,30.65f,30.64f,30.64f,30.63f,30.62f,30.61f,30.6f,30.59f,30.58f,30.57f,30.56f,30.56f,30.55f,30.54f,30.54f,30.53f,30.53f,30.53f,30.52f,30.51f,30.5f,30.49f,30.49f,30.48f,30.47f,30.46f,30.45f,30.44f,30.43f,30.42f,30.42f,30.41f,30.4f,30.39f,30.38f,30.37f,30.36f,30.35f,30.34f,30.33f,30.32f,30.31f,30.3f,30.29f,30.28f,30.27f,30.26f,30.25f,30.24f,30.23f,30.22f,30.21f,30.2f,30.19f,30.18f,30.17f,30.16f,30.15f,30.14f,30.13f,30.12f,30.11f,30.09f,30.08f,30.07f,30.06f,30.05f,30.03f,30.02f,30.01f,30f,29.99f,29.97f,29.96f,29.95f,29.94f,29.93f,29.91f,29.9f,29.89f,29.88f,29.86f,29.85f,29.84f,29.82f,29.81f,29.8f,29.79f,29.77f,29.76f,29.75f,29.73f,29.72f,29.71f,29.7f,29.68f,29.67f,29.66f,29.64f,29.63f,29.61f,29.6f,29.59f,29.57f,29.56f,29.54f,29.53f,29.52f,29.5f,29.49f,29.47f,29.46f,29.44f,29.43f,29.42f,29.4f,29.39f,29.37f,29.36f,29.34f,29.32f,29.31f,29.29f,29.28f,29.26f,29.25f,29.23f,29.22f,29.2f,29.18f,29.17f,29.15f,29.14f,29.12f,29.1f,29.09f,29.07f,29.05f,29.04f,29.02f,29f,28.99f,28.97f,28.95f,28.94f,28.92f,28.9f,28.88f,28.87f,28.85f,28.83f,28.81f,28.79f,28.77f,28.75f,28.72f,28.7f,28.67f,28.64f,28.59f,28.54f,28.48f,28.43f,28.4f };
    /// <summary>
    /// Positive u in Project points along (NX, NZ), and the traffic faces along (NZ, -NX). At the
    /// first sample (0, 1) that gives (1, 0), matching X increasing along the road.
    /// </summary>
    public static readonly float[] NX = { -0f,-0f,-0f,-0f,-0f,-0f,-0f,-0f,0f,0f,0.0001f,0.0005f,0.0023f,0.0073f,0.0173f,0.031f,0.0438f,0.0522f,0.056f,0.0578f,0.0609f,0.0684f,0.0818f,0.0987f,0.1136f,0.1226f,0.1264f,0.1274f,0.1277f,0.1277f,0.1278f,0.1281f,0.1292f,0.1315f,0.1349f,0.1385f,0.1413f,0.1431f,0.1442f,0.1449f,0.1452f,0.1453f,0.1453f,0.1453f,0.1453f,0.1453f,0.1453f,0.1453f,0.1453f,0.1453f,0.1455f,0.1461f,0.1474f,0.1493f,0.1514f,0.153f,0.1538f,0.1541f,0.1542f,0.1542f,0.1542f,0.1542f,0.1542f,0.1542f,0.1542f,0.1542f,0.1543f,0.1544f,0.1549f,0.1561f,0.158f,0.1601f,0.1618f,0.1627f,0.1631f,0.1632f,0.1632f,0.1632f,0.1632f,0.1633f,0.1637f,0.1646f,0.1663f,0.1684f,0.1703f,0.1715f,0.172f,0.1722f,0.1722f,0.1722f,0.1722f,0.1722f,0.1722f,0.1722f,0.1722f,0.1723f,0.1723f,0.1725f,0.1733f,0.1748f,0.1772f,0.1797f,0.1815f,0.1824f,0.1828f,0.1828f,0.1829f,0.1829f,0.1829f,0.1829f,0.1829f,0.1829f,0.1829f,0.1829f,0.183f,0.1835f,0.1846f,0.1867f,0.1892f,0.1914f,0.1927f,0.1933f,0.1934f,0.1935f,0.1935f,0.1935f,0.1935f,0.1935f,0.1935f,0.1935f,0.1935f,0.1936f,0.1938f,0.1946f,0.1963f,0.1986f,0.2011f,0.2028f,0.2037f,0.204f,0.2041f,0.2041f,0.2041f,0.2041f,0.2041f,0.2041f,0.2041f,0.2041f,0.2041f,0.2042f,0.2047f,0.2059f,0.208f,0.2106f,0.2127f,0.214f,0.2145f,0.2146f,0.2147f,0.2147f,0.2147f,0.2147f,0.2147f,0.2147f,0.2147f,0.2147f,0.2147f,0.215f,0.2157f,0.2172f,0.2193f,0.2214f,0.2229f,0.2236f,0.2239f,0.2239f,0.2239f,0.224f,0.224f,0.224f,0.2241f,0.2244f,0.2251f,0.226f,0.2269f,0.2274f };
    public static readonly float[] NZ = { 1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,0.9999f,0.9995f,0.999f,0.9986f,0.9984f,0.9983f,0.9981f,0.9977f,0.9966f,0.9951f,0.9935f,0.9925f,0.992f,0.9918f,0.9918f,0.9918f,0.9918f,0.9918f,0.9916f,0.9913f,0.9909f,0.9904f,0.99f,0.9897f,0.9895f,0.9895f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9894f,0.9893f,0.9891f,0.9888f,0.9885f,0.9882f,0.9881f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.988f,0.9879f,0.9877f,0.9874f,0.9871f,0.9868f,0.9867f,0.9866f,0.9866f,0.9866f,0.9866f,0.9866f,0.9866f,0.9865f,0.9864f,0.9861f,0.9857f,0.9854f,0.9852f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.9851f,0.985f,0.985f,0.9849f,0.9846f,0.9842f,0.9837f,0.9834f,0.9832f,0.9832f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.9831f,0.983f,0.9828f,0.9824f,0.9819f,0.9815f,0.9813f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.9811f,0.981f,0.9809f,0.9806f,0.9801f,0.9796f,0.9792f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.979f,0.9789f,0.9788f,0.9786f,0.9781f,0.9776f,0.9771f,0.9768f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9767f,0.9766f,0.9765f,0.9761f,0.9757f,0.9752f,0.9748f,0.9747f,0.9746f,0.9746f,0.9746f,0.9746f,0.9746f,0.9746f,0.9746f,0.9745f,0.9743f,0.9741f,0.9739f,0.9738f };
    /// <summary>
    /// Each underpass uses four entries: centre x, centre z and a near-unit axis direction. The
    /// loops step by four, so more underpasses are added as further groups of four.
    /// </summary>
    public static readonly float[] Under = { 8564.04f,4743.1f,-0.069f,-0.998f };
    /// <summary>
    /// Floor heights along the underpass axis at along = -40, -30, ... +40. Fill indexes up to j +
    /// 1 = 8, so exactly nine values are needed.
    /// </summary>
    public static readonly float[] UnderY = { 25.7f,25.9f,26.14f,26.3f,26.4f,26.53f,26.78f,27.13f,27.49f };
    /// <summary>
    /// Filled once by Init: the sample bounding box padded by 60 units on every side, and len =
    /// 4*(n-1).
    /// </summary>
    private static float minX = float.MaxValue, maxX, minZ, maxZ, len;
    private static bool init;
    private static void Init()
    {
        // minX is seeded where it is declared and the rest here. The flag is set first, so the
        // loop runs only on the first call.
        if (init) return; init = true; minZ = float.MaxValue; maxX = maxZ = float.MinValue;
        for (int i = 0; i < X.Length; i++) { minX = Mathf.Min(minX, X[i]); maxX = Mathf.Max(maxX, X[i]); minZ = Mathf.Min(minZ, Z[i]); maxZ = Mathf.Max(maxZ, Z[i]); }
        minX -= 60; maxX += 60; minZ -= 60; maxZ += 60; len = 4f * (X.Length - 1);
    }
    /// <summary>
    /// Returns false with zeroed outputs for points outside the padded box. Otherwise s is the
    /// distance along the road, u the signed offset along the interpolated normal, and yd the road
    /// height at the nearest point.
    /// </summary>
    public static bool Project(float x, float z, out float s, out float u, out float yd)
    {
        Init(); s = u = yd = 0; if (x < minX || x > maxX || z < minZ || z > maxZ) return false;
        int n = X.Length, e = n - 1; float gx = X[e] - X[0], gz = Z[e] - Z[0], gl = Mathf.Sqrt(gx * gx + gz * gz);
        // Guesses the segment by projecting the point onto the straight chord from the first to
        // the last sample and scaling that fraction by the segment count. A point at the first
        // sample gives 0, and one projecting halfway gives about e/2. Only the nine segments
        // around the guess are tested, so the nearest segment must fall in that window.
        int guess = Mathf.Clamp(Mathf.RoundToInt((((x - X[0]) * gx + (z - Z[0]) * gz) / gl / gl) * e), 0, n - 2);
        float best = float.MaxValue;
        for (int i = Mathf.Max(0, guess - 4); i <= Mathf.Min(n - 2, guess + 4); i++)
        {
            float ax = X[i], az = Z[i], dx = X[i + 1] - ax, dz = Z[i + 1] - az, den = dx * dx + dz * dz;
            float raw = ((x - ax) * dx + (z - az) * dz) / den;
            // t is clamped to the segment except beyond the two outer ends. There it runs on, so s
            // goes negative before the start or past len after the end, which is the overrun Top
            // measures.
            float t = (i == 0 && raw < 0) || (i == n - 2 && raw > 1) ? raw : Mathf.Clamp01(raw);
            float px = ax + dx * t, pz = az + dz * t, d2 = (x - px) * (x - px) + (z - pz) * (z - pz);
            if (d2 < best)
            {
                // Normals and height use the clamped t, so they never extrapolate past the end
                // samples.
                best = d2; s = 4f * (i + t); float nx = Mathf.Lerp(NX[i], NX[i + 1], Mathf.Clamp01(t)), nz = Mathf.Lerp(NZ[i], NZ[i + 1], Mathf.Clamp01(t));
                u = (x - px) * nx + (z - pz) * nz; yd = Mathf.Lerp(Y[i], Y[i + 1], Mathf.Clamp01(t));
            }
        }
        return true;
    }
    /// <summary>
    /// True when the point lies within UHW + extra of an underpass axis and less than 50 units
    /// along it.
    /// </summary>
    public static bool InUnder(float x, float z, float extra)
    {
        for (int i = 0; i + 3 < Under.Length; i += 4)
        {
            float dx = x - Under[i], dz = z - Under[i + 1], along = dx * Under[i + 2] + dz * Under[i + 3];
            // With a unit direction (a, b), the cross term dx*b - dz*a is the perpendicular
            // distance from the axis, and along is the signed distance along it.
            if (Mathf.Abs(dx * Under[i + 3] - dz * Under[i + 2]) < UHW + extra && Mathf.Abs(along) < 50f) return true;
        }
        return false;
    }
    /// <summary>
    /// Ground height g becomes h. True means the road's footprint or slopes reach the point: always
    /// true on the footprint, and on the slopes only when h moves g by more than 0.0001.
    /// </summary>
    public static bool Top(float x, float z, float g, out float h)
    {
        h = g;
        if (!Project(x, z, out float s, out float u, out float yd)) return false;
        // lat is the distance beyond the verge on whichever side the point lies, negative while
        // still on the road.
        float lat = u > 0 ? u - WL - Verge : -u - WR - Verge;
        // Positive only before s = 0 or after s = len. For example, s = -6 gives end = 6.
        float end = Mathf.Max(-s, s - len);
        // Only the positive parts count, so d is the straight distance from the footprint's
        // rectangle in (s, u) space, and 0 anywhere inside it.
        float d = Mathf.Sqrt(Mathf.Max(lat, 0) * Mathf.Max(lat, 0) + Mathf.Max(end, 0) * Mathf.Max(end, 0));
        if (d > 40) return false;
        float t = yd - Drop;
        if (d <= 0) { h = t; return true; }
        // Ramps at 1 in 2 toward the target. For g = 28, t = 30.3 and d = 2, h = max(28, 29.3) =
        // 29.3. At d = 10 the ramp is at 25.3, so g stays 28 and Top returns false.
        h = g < t ? Mathf.Max(g, t - d / 2) : Mathf.Min(g, t + d / 2);
        return Mathf.Abs(h - g) > .0001f;
    }
    /// <summary>
    /// Same contract as Top. Within UHW + UFill of an underpass axis and less than 40 along it, the
    /// ground may only be lowered to the floor profile. Elsewhere it gets the Top shape unless
    /// InUnder marks it as near an underpass.
    /// </summary>
    public static bool Fill(float x, float z, float g, out float h)
    {
        h = g;
        for (int i = 0; i + 3 < Under.Length; i += 4)
        {
            float dx = x - Under[i], dz = z - Under[i + 1], along = dx * Under[i + 2] + dz * Under[i + 3];
            if (Mathf.Abs(dx * Under[i + 3] - dz * Under[i + 2]) < UHW + UFill && Mathf.Abs(along) < 40f)
            {
                // Maps along to the UnderY index. For along = 5, f = 4.5 and j = 4, so limit =
                // lerp(26.4, 26.53, 0.5) - 0.15 = 26.315. The 7.999 cap keeps j + 1 at or below 8.
                float f = Mathf.Clamp((along + 40f) / 10f, 0, 7.999f); int j = (int)f;
                float limit = Mathf.Lerp(UnderY[j], UnderY[j + 1], f - j) - .15f;
                // Top only decides whether the road reaches this point. Its height is discarded
                // and h is based on g and limit alone.
                if (!Top(x, z, g, out float t)) return false;
                h = Mathf.Min(g, limit);
                return h < g - .0001f;
            }
        }
        if (!Top(x, z, g, out h)) return false;
        // Points within UHW + UFill across and between 40 and 50 units along the axis miss the
        // branch above. This test catches them, so their ground is left as g.
        if (InUnder(x, z, UFill)) { h = g; return false; }
        return true;
    }
}
/// <summary>
/// Spawns 18 car objects under this transform and each frame places them by distance along the road
/// and a fixed sideways offset. They loop from one end back to the other.
/// </summary>
public class MotorvejTrafik : MonoBehaviour
{
    /// <summary>
    /// s is the distance along the road, v the speed in units per second, u the sideways offset,
    /// and dir +1 or -1 for increasing or decreasing s.
    /// </summary>
    class Car { public Transform t; public float s, v, u; public int dir; }
    readonly System.Collections.Generic.List<Car> cars = new System.Collections.Generic.List<Car>();
    float len; void Start()
    {
        int n = HedeboMotorvej.X.Length; len = 4f * (n - 1);
        Color[] cols = { new Color(.85f, .85f, .86f), new Color(.12f, .12f, .13f), new Color(.55f, .57f, .6f), new Color(.62f, .1f, .1f), new Color(.13f, .22f, .45f), new Color(.30f, .32f, .34f), new Color(.92f, .92f, .90f), new Color(.20f, .35f, .28f) };
        // Falls back to the unlit voxel shader, then to CourseBuilder.MakeMaterial, so every car
        // shares one material whichever shader is found.
        Shader sh = Shader.Find("Cykel/VoxelLit"); if (sh == null) sh = Shader.Find("Cykel/VoxelUnlit");
        Material m = sh != null ? new Material(sh) : CourseBuilder.MakeMaterial(Color.white);
        int[] kinds = { 0, 1, 2, 3, 4, 0, 2, 3, 5, 0, 1, 3, 5, 2 }; var meshes = new System.Collections.Generic.List<Mesh>();
        // Builds one mesh per kinds entry. Kind 5 always gets the fixed near-white colour, and the
        // rest cycle through the eight-colour palette by position.
        for (int i = 0; i < kinds.Length; i++) meshes.Add(OncomingTraffic.CarMesh(kinds[i] == 5 ? new Color(.92f, .92f, .90f) : cols[i % cols.Length], kinds[i]));
        // A fixed seed gives the same meshes, speeds and starting spacing on every run.
        var rnd = new System.Random(20261201); float off = 2.4499998f;
        // Lane offsets are -4.325, -8.075, 4.325 and 8.075. Lanes 0 and 1 sit on the negative-u
        // side and travel with dir 1, lanes 2 and 3 on the positive-u side with dir -1.
        float[] u = { -(off + 1.875f), -(off + 5.625f), off + 1.875f, off + 5.625f }; int[] countLane = { 4, 5, 4, 5 };
        for (int ln = 0; ln < 4; ln++)
            for (int k = 0; k < countLane[ln]; k++)
            {
                var go = new GameObject("MotorvejBil"); go.transform.SetParent(transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = meshes[rnd.Next(meshes.Count)];
                var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = m; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                bool left = ln == 0 || ln == 2;
                // The inner lanes (0 and 2) get 122 to 135 and the outer lanes 105 to 120, divided
                // by 3.6, for example 122 / 3.6 ≈ 33.9 per second. Car k starts 15 to 75 percent
                // into its own 1/count share of the loop, so cars in one lane never start in the
                // same share.
                cars.Add(new Car { t = go.transform, u = u[ln], dir = ln < 2 ? 1 : -1, v = (left ? (122 + 13 * (float)rnd.NextDouble()) : (105 + 15 * (float)rnd.NextDouble())) / 3.6f, s = len * (k + .15f + .6f * (float)rnd.NextDouble()) / countLane[ln] });
            }
    }
    void Update()
    {
        float dt = Time.deltaTime;
        foreach (var c in cars)
        {
            // Repeat keeps s in [0, len) for both directions, so a car leaving one end reappears
            // at the other.
            c.s = Mathf.Repeat(c.s + c.dir * c.v * dt, len);
            // The index cap keeps i + 1 in range should s land on len itself.
            float f = c.s / 4f; int i = Mathf.Min((int)f, HedeboMotorvej.X.Length - 2); float t = f - i;
            float x = Mathf.Lerp(HedeboMotorvej.X[i], HedeboMotorvej.X[i + 1], t), z = Mathf.Lerp(HedeboMotorvej.Z[i], HedeboMotorvej.Z[i + 1], t), y = Mathf.Lerp(HedeboMotorvej.Y[i], HedeboMotorvej.Y[i + 1], t);
            float nx = Mathf.Lerp(HedeboMotorvej.NX[i], HedeboMotorvej.NX[i + 1], t), nz = Mathf.Lerp(HedeboMotorvej.NZ[i], HedeboMotorvej.NZ[i + 1], t);
            // Shifts the centreline point by u along the interpolated normal and lifts it 0.02
            // above Y. Multiplying the travel direction by dir turns the cars in lanes 2 and 3
            // around.
            var p = new Vector3(x + nx * c.u, y + .02f, z + nz * c.u); var tg = new Vector3(nz, 0, -nx) * c.dir;
            c.t.position = WorldOrigin.ToUnity(p); c.t.rotation = Quaternion.LookRotation(tg);
        }
    }
}
