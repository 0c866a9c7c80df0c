/*
 * Runs one two-car train trip at a time along a polyline track and drives the crossing barriers
 * from the train's position. Setup must run first because it builds the points, the cumulative
 * distances, the barriers and the cars that Update reads, and until then Update does nothing.
 * Update either counts down and then picks a trip of up to 900 m either side of the track point
 * nearest the camera, or advances the head distance and places each car with At. Each barrier then
 * closes or opens every frame depending on how far the head is from it.
 */
using System.Collections.Generic;
using UnityEngine;

// Et lille tog af to vogne, der kører en tur ad LilleSyd-banen forbi
// spilleren, med bomme og blinklys ved banens overkørsler.
public class LilleSydTog : MonoBehaviour
{
	Transform[] cars;
	/// <summary>
	/// Cumulative 3D track length up to each point, with cum[0] = 0 and never decreasing; At
	/// searches it, and all train and barrier positions are distances along it.
	/// </summary>
	float[] cum;
	Vector3[] pts; // banens punkter (data-koordinater)
	float head = -1f; // spor-afstand for togets forende (< 0: intet tog)
	float speed = 22f; // turens fart, meter pr. sekund
	float wait = 8f; // venten til næste tur
	/// <summary>
	/// A value of +1 moves toward larger track distances and -1 moves back; it is negated at the
	/// start of every trip, so trips alternate direction.
	/// </summary>
	int dir = 1;
	/// <summary>
	/// Car length is used for car spacing, for the end-of-trip margin and for the barrier closing
	/// window.
	/// </summary>
	const float CarLen = 21f;
	Material lysTaendt, lysSlukket;
	float startS, endS; // spor-afstanden i turens to ender

	static GameObject Box(Transform parent, Color col, Vector3 localPos, Vector3 size)
	{
		GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Collider c = b.GetComponent<Collider>();
		if (c != null)
		{
			// Destroy is deferred and only allowed in play mode, so in the editor the collider is
			// removed at once.
			if (Application.isPlaying) Destroy(c);
			else DestroyImmediate(c);
		}
		b.transform.SetParent(parent, false);
		b.transform.localPosition = localPos;
		b.transform.localScale = size;
		b.GetComponent<Renderer>().sharedMaterial = CourseBuilder.MakeMaterial(col);
		return b;
	}

	// Bygger banen, bommene ved overkørslerne og togets vogne.
	public void Setup()
	{
		float[] p = LilleSyd.T0;
		float[] hoejder = LilleSyd.Y[0];
		// T0 holds x,z pairs and Y[0] holds one height per point, so n is the point count.
		int n = p.Length / 2;
		pts = new Vector3[n];
		cum = new float[n];
		for (int i = 0; i < n; i++)
		{
			pts[i] = new Vector3(p[2 * i], hoejder[i], p[2 * i + 1]);
			if (i > 0) cum[i] = cum[i - 1] + Vector3.Distance(pts[i], pts[i - 1]);
		}
		lysTaendt = CourseBuilder.MakeMaterial(new Color(1f, 0.12f, 0.08f));
		lysSlukket = CourseBuilder.MakeMaterial(new Color(0.25f, 0.06f, 0.05f));

		float[] k = LilleSyd.Kryds;
		// Kryds is read in records of seven values: centre x,z, direction x,z, hw, height, and a
		// flag that skips the record when it is below 0.5.
		for (int q = 0; q + 6 < k.Length; q += 7)
		{
			if (k[q + 6] < 0.5f) continue;
			Vector3 u = new Vector3(k[q], 0f, k[q + 1]);
			Vector3 v = new Vector3(k[q + 2], 0f, k[q + 3]).normalized;
			float hw = k[q + 4], hbane = k[q + 5] + 0.15f;
			// The nearest track point is found by horizontal distance only; its track distance sb
			// is what the barrier compares with the train head.
			float sb = 0f, db = 1e9f; // nærmeste punkt i turen
			for (int i = 0; i < n; i++)
			{
				float dx = pts[i].x - u.x, dz = pts[i].z - u.z;
				float d = new Vector2(dx, dz).magnitude;
				if (d < db) { db = d; sb = cum[i]; }
			}
			// bommens afstand fra krydsets midte (10 m ved det andet kryds)
			float bomAfstand = q == 7 ? 10f : 7f;
			// There is one mast per side: side -1 and +1 flip both the along-track offset and the
			// sideways direction, so the two masts stand diagonally across the crossing.
			for (int side = -1; side <= 1; side += 2)
			{
				Vector3 along = -v * side;
				Vector3 across = new Vector3(along.z, 0f, -along.x);
				Vector3 tip = u + v * (side * bomAfstand) + across * (hw + 0.9f);
				tip.y = hbane;
				GameObject g = new GameObject("Bom");
				g.transform.SetParent(transform, false);
				g.transform.position = WorldOrigin.ToUnity(tip);
				// The mast's local z faces back across the crossing, and the arm below is built
				// along that axis.
				g.transform.rotation = Quaternion.LookRotation(-across, Vector3.up);
				// den hvide mast
				Box(g.transform, new Color(0.85f, 0.85f, 0.86f),
					new Vector3(0f, 1.6f, 0f), new Vector3(0.16f, 3.2f, 0.16f));
				// hvidt andreaskors af to krydsede tavler
				Box(g.transform, Color.white,
					new Vector3(0f, 3f, -0.1f), new Vector3(0.06f, 0.25f, 1.6f))
					.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
				Box(g.transform, Color.white,
					new Vector3(0f, 3f, -0.1f), new Vector3(0.06f, 0.25f, 1.6f))
					.transform.localRotation = Quaternion.Euler(-45f, 0f, 0f);
				// lampehuset (mørk kasse) med et par røde blink-lygter
				Box(g.transform, new Color(0.1f, 0.1f, 0.1f),
					new Vector3(0f, 2.25f, 0f), new Vector3(0.12f, 0.35f, 1f));
				var l0 = Box(g.transform, Color.red,
					new Vector3(-0.08f, 2.25f, -0.3f), new Vector3(0.06f, 0.22f, 0.22f));
				var l1 = Box(g.transform, Color.red,
					new Vector3(-0.08f, 2.25f, 0.3f), new Vector3(0.06f, 0.22f, 0.22f));
				// den rød-hvide bomarm som barn
				Transform arm = new GameObject("Led").transform;
				arm.SetParent(g.transform, false);
				arm.localPosition = new Vector3(0.15f, 1f, 0f);
				float len = hw + 0.6f;
				int seg = 5;
				// Segment centres at len*(0.5+i)/5 tile the arm from 0 to len; for example, len 4
				// gives 0.8 m pieces centred at 0.4, 1.2 and so on up to 3.6.
				for (int i = 0; i < seg; i++)
				    Box(arm, i % 2 == 0 ? new Color(0.85f, 0.1f, 0.1f) : Color.white,
					    new Vector3(0f, 0f, len * (0.5f + i) / seg),
					    new Vector3(0.08f, 0.1f, len / seg));
				var b = new Bom { arm = arm,
					lys = new Renderer[] { l0.GetComponent<Renderer>(),
						l1.GetComponent<Renderer>() }, s = sb };
				bomme.Add(b);
				// Sets the starting pose with both lamps unlit; outside play mode the arm snaps
				// straight to open.
				Apply(b, false, 0f);
			}
		}
		// togets vogne, først skjult
		cars = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			Transform car = new GameObject("LilleSydVogn").transform;
			car.SetParent(transform, false);
			Box(car, new Color(0.92f, 0.92f, 0.9f),
				new Vector3(0f, 2.15f, 0f), new Vector3(2.9f, 3f, 20.4f));
			Box(car, new Color(0.2f, 0.25f, 0.3f),
				new Vector3(0f, 2.6f, 0f), new Vector3(2.95f, 0.8f, 18.5f));
			Box(car, new Color(0.8f, 0.1f, 0.1f),
				new Vector3(0f, 1f, 0f), new Vector3(2.92f, 0.35f, 20.5f));
			// rød front i togets ender
			Box(car, new Color(0.8f, 0.1f, 0.1f),
				new Vector3(0f, 2.1f, (i == 0 ? 1 : -1) * 10f), new Vector3(2.95f, 3f, 1f));
			Box(car, new Color(0.15f, 0.15f, 0.15f),
				new Vector3(0f, 0.45f, 0f), new Vector3(2.4f, 0.9f, 18f));
			cars[i] = car;
			// The cars stay hidden until Update starts a trip.
			car.gameObject.SetActive(false);
		}
	}

	readonly List<Bom> bomme = new List<Bom>();
	class Bom
	{
		public Transform arm;
		public Renderer[] lys;
		/// <summary>
		/// s is the crossing's track distance, which Update compares with the train head.
		/// </summary>
		public float s, ang = 90f; // ang: nuværende vinkel (0 = lukket,
		// 88 = åben)
	}

	void Apply(Bom b, bool closed, float t)
	{
		float goal = closed ? 0f : 88f; // lukket = sænket ned ud for banen
		// At 15 degrees a second, a full swing from 88 to 0 takes about 5.9 s.
		b.ang = Mathf.MoveTowards(b.ang, goal, 15f * Time.deltaTime);
		if (!Application.isPlaying) b.ang = goal;
		// armen drejer om den vandrette svingaksel
		b.arm.localRotation = Quaternion.Euler(-b.ang, 0f, 0f);
		// The lamps keep blinking while a reopening arm is still below 87 degrees.
		bool blink = closed || b.ang < 87f;
		// The two lamps alternate every half second: lamp 0 is lit while the fraction of t is
		// under 0.5 and lamp 1 otherwise, and both are unlit when not blinking.
		bool lamp0 = blink && Mathf.Repeat(t, 1f) < 0.5f;
		b.lys[0].sharedMaterial = lamp0 ? lysTaendt : lysSlukket;
		b.lys[1].sharedMaterial = blink && !lamp0 ? lysTaendt : lysSlukket;
	}

	/// <summary>
	/// Returns the point at track distance s, clamped to the first or last point when s falls
	/// outside 0 to the total length.
	/// </summary>
	Vector3 At(float s)
	{
		if (s <= 0f) return pts[0];
		int n = pts.Length;
		if (s >= cum[n - 1]) return pts[n - 1];
		int lo = 0, hi = n - 1;
		// The binary search keeps cum[lo] <= s < cum[hi] until the two indices are adjacent.
		while (hi - lo > 1) { int m = (lo + hi) / 2; if (cum[m] <= s) lo = m; else hi = m; }
		// For example, cum = 0, 10, 25 and s = 18 give lo 1, hi 2 and a blend of 8/15 ≈ 0.53; the
		// Max guards against zero-length segments.
		return Vector3.Lerp(pts[lo], pts[hi], (s - cum[lo]) / Mathf.Max(0.0001f, cum[hi] - cum[lo]));
	}

	void Update()
	{
		if (pts == null) return;
		float dt = Time.deltaTime;
		float tot = cum[cum.Length - 1];
		Camera cam = Camera.main;
		if (head < 0f)
		{
			wait -= dt;
			// Nothing happens while the countdown runs or while there is no main camera.
			if (wait > 0f || cam == null) { /* vogntiden */ }
			else
			{
				// nærmeste punkt på banen (hvert tredje punkt)
				Vector3 lokal = WorldOrigin.ToData(cam.transform.position);
				float sc = -1f, dc = 900f;
				// Only every third point is checked, and only within 900 m; if none is that close,
				// sc stays -1 and the next try comes after 5 s.
				for (int i = 0; i < pts.Length; i += 3)
				{
					float qx = pts[i].x - lokal.x, qz = pts[i].z - lokal.z;
					float d = new Vector2(qx, qz).magnitude;
					if (d < dc) { dc = d; sc = cum[i]; }
				}
				if (sc >= 0f)
				{
					dir = -dir;
					// For example, sc = 1500, a total of 3000 and a new dir of +1 give a trip from
					// 600 to 2400, with each end clamped to the track.
					startS = Mathf.Clamp(sc - dir * 900f, 0f, tot);
					endS = Mathf.Clamp(sc + dir * 900f, 0f, tot);
					head = startS;
					foreach (Transform p in cars) p.gameObject.SetActive(true);
				}
				else wait = 5f;
			}
		}
		else
		{
			head += dir * speed * dt;
			// The head overshoots endS by two car lengths (42 m), so the rear car also clears the
			// end before the train is hidden.
			bool faerdig = dir > 0 ? head > endS + CarLen * 2f : head < endS - CarLen * 2f;
			if (faerdig)
			{
				head = -1f;
				wait = Random.Range(60f, 120f);
				foreach (Transform p in cars) p.gameObject.SetActive(false);
			}
			else
			{
				for (int i = 0; i < cars.Length; i++)
				{
					// Car centres trail the head by 10.5 m and 31.5 m, and each car's heading
					// comes from track points 9.45 m ahead of and behind its centre.
					float s = head - dir * (i + 0.5f) * CarLen;
					Vector3 a = At(s + dir * CarLen * 0.45f);
					Vector3 bag = At(s - dir * CarLen * 0.45f);
					Vector3 f = a - bag; f.y = 0f;
					// Where both sample points clamp to the same track end, the direction vanishes
					// and the car keeps its last pose.
					if (f.sqrMagnitude < 1e-4f) continue;
					cars[i].SetPositionAndRotation(
						WorldOrigin.ToUnity((a + bag) * 0.5f + Vector3.up * 0.05f),
						Quaternion.LookRotation(f.normalized, Vector3.up));
				}
			}
		}
		// bommene og lysene
		float t = Time.time;
		foreach (Bom b in bomme)
		{
			bool lukket = false;
			if (head >= 0f)
			{
				// A positive d means the crossing is still ahead; the barrier closes from 550 m
				// ahead (25 s at 22 m/s) until the head is 63 m past it.
				float d = (b.s - head) * dir; // meter fra toget
				lukket = d < speed * 25f && d > -CarLen * 3f;
			}
			Apply(b, lukket, t);
		}
	}
}
