/*
 * Plays one landing or takeoff at a time along a straight runway axis, timed so the plane passes
 * the point Over at about the moment the camera reaches it. While idle, Update tracks the camera's
 * smoothed velocity and its closing speed on Over, and from these picks the direction, the
 * starting distance s and the speed v. Stil then advances s, works out the height and pitch for
 * the current phase, and places the plane. FotoStilling can instead read a fixed pose from a file
 * and freeze the plane there.
 */
using System.Globalization;
using System.IO;
using UnityEngine;

// Et lille propelfly, der lander på eller letter fra lufthavnsbanen, så
// det passerer spilleren, når spilleren nærmer sig banens ende.
public class LufthavnFly : MonoBehaviour
{
	Transform plane, prop;
	/// <summary>
	/// s is the distance along the axis from Thr toward Far, and -1 means idle; v is the plane's
	/// current speed, while speed is the smoothed rate at which the camera closes on Over.
	/// </summary>
	float s = -1f, v, speed, wait = 4f, lastDist = -1f;
	/// <summary>
	/// frys stops Update entirely, flyver marks a flight in progress, and letter selects takeoff
	/// instead of landing.
	/// </summary>
	bool frys, flyver, letter;
	// banens tærskel og fjerne ende
	static readonly Vector2 Thr = new Vector2(-1604f, -10260f);
	static readonly Vector2 Far = new Vector2(-3145f, -9496f);
	// punktet uden for banens ende, hvor spilleren ventes at passere:
	static readonly Vector2 Over = new Vector2(-1020f, -10547f);
	static readonly Vector2 VejRet = new Vector2(0.747f, 0.664f);
	const float HOver = 10.5f; // flyvehøjde over punktet Over
	const float TD = 250f;  // sætter hjulene på banen
	const float VFly = 33f;
	const float Roll0 = 700f;
	const float Lift = 100f; // afstand der lettes fra ved afrejse

	/// <summary>
	/// Gives Over's coordinate on the same axis as s, measured from Thr toward Far.
	/// </summary>
	static float SOver { get { return -Vector2.Dot(Over - Thr, (Thr - Far).normalized); } }

	static GameObject Box(Transform parent, Color col, Vector3 p, Vector3 size)
	{
		GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Collider c = b.GetComponent<Collider>();
		if (c != null)
		{
			if (Application.isPlaying) Destroy(c);
			else DestroyImmediate(c);
		}
		b.transform.SetParent(parent, false);
		b.transform.localPosition = p;
		b.transform.localScale = size;
		b.GetComponent<Renderer>().sharedMaterial = CourseBuilder.MakeMaterial(col);
		return b;
	}

	// Stiller flyet fast efter Tools/kryds/fly_foto.txt (spor-afstanden,
	// evt. med "start" først for afrejse).
	public void FotoStilling()
	{
		string sti = Path.Combine(Application.dataPath, "../Tools/kryds/fly_foto.txt");
		if (!File.Exists(sti)) return;
		string tekst = File.ReadAllText(sti).Trim();
		bool start = tekst.StartsWith("start");
		if (start) tekst = tekst.Substring(5).Trim();
		float ss;
		if (!float.TryParse(tekst, NumberStyles.Float, CultureInfo.InvariantCulture, out ss)) return;
		// Builds the plane when this is called before Start has run, for example in the editor.
		if (plane == null) Start();
		// Outside play mode, the generated objects are marked so they are never saved with the
		// scene.
		if (!Application.isPlaying)
			foreach (Transform g in plane.GetComponentsInChildren<Transform>(true))
				g.gameObject.hideFlags = HideFlags.DontSave;
		// Freezing keeps Update from moving the plane, and Stil(0) places it without advancing s.
		frys = true;
		s = ss;
		v = VFly;
		letter = start;
		plane.gameObject.SetActive(true);
		Stil(0f);
		plane.gameObject.SetActive(true);
	}

	void Start()
	{
		if (plane != null) return;
		plane = new GameObject("Propelfly").transform;
		plane.SetParent(transform, false);
		var hvid = new Color(0.95f, 0.95f, 0.95f);
		var rod = new Color(0.75f, 0.12f, 0.1f);
		var glas = new Color(0.25f, 0.35f, 0.45f);
		var sort = new Color(0.1f, 0.1f, 0.1f);
		Box(plane, hvid, new Vector3(0, 1.3f, 0), new Vector3(1.1f, 1.3f, 7f));
		Box(plane, rod, new Vector3(0, 1.0f, 0), new Vector3(1.12f, 0.2f, 7.02f));
		Box(plane, glas, new Vector3(0, 1.8f, 1.2f), new Vector3(1.12f, 0.5f, 1.4f));
		Box(plane, hvid, new Vector3(0, 2.1f, 0.6f), new Vector3(11f, 0.14f, 1.5f));
		Box(plane, rod, new Vector3(5.2f, 2.1f, 0.6f), new Vector3(0.6f, 0.15f, 1.5f));
		Box(plane, rod, new Vector3(-5.2f, 2.1f, 0.6f), new Vector3(0.6f, 0.15f, 1.5f));
		Box(plane, hvid, new Vector3(0, 1.5f, -3.4f), new Vector3(3.4f, 0.1f, 0.9f));
		Box(plane, rod, new Vector3(0, 2.2f, -3.4f), new Vector3(0.1f, 1.5f, 1.1f));
		Box(plane, sort, new Vector3(0, 0.25f, 1.9f), new Vector3(0.15f, 0.5f, 0.5f));
		Box(plane, sort, new Vector3(0.9f, 0.25f, 0), new Vector3(0.2f, 0.5f, 0.5f));
		Box(plane, sort, new Vector3(-0.9f, 0.25f, 0), new Vector3(0.2f, 0.5f, 0.5f));
		// propellen som barn af næsen (roterer om flyets egen akse)
		prop = new GameObject("Propel").transform;
		prop.SetParent(plane, false);
		prop.localPosition = new Vector3(0, 1.3f, 3.6f);
		Box(prop, sort, Vector3.zero, new Vector3(1.9f, 0.15f, 0.05f));
		plane.gameObject.SetActive(false);
	}

	void Update()
	{
		if (plane == null || frys) return;
		float dt = Time.deltaTime;
		if (!flyver)
		{
			wait -= dt;
			Camera cam = Camera.main;
			if (cam == null) return;
			Vector3 lokal = WorldOrigin.ToData(cam.transform.position);
			var p = new Vector2(lokal.x, lokal.z);
			// The camera velocity is smoothed with a weight of 0.7*dt per frame; only its
			// direction is used below.
			if (harPos && dt > 1e-4f) vel = Vector2.Lerp(vel, (p - lastPos) / dt, Mathf.Clamp01(dt * 0.7f));
			lastPos = p;
			harPos = true;
			// spillerens glattede fart mod punktet Over
			float dist = (p - Over).magnitude;
			// The closing speed is the drop in distance per second, clamped to ±30 and smoothed; a
			// negative value means the camera is moving away.
			if (lastDist > 0f && dt > 1e-4f)
				speed = Mathf.Lerp(speed, Mathf.Clamp((lastDist - dist) / dt, -30f, 30f), Mathf.Clamp01(dt * 0.7f));
			lastDist = dist;
			if (wait > 0f || dist > 900f) return;
			// A camera that is barely closing starts nothing unless it is already within 25 m.
			if (speed < 1.5f && dist > 25f) return;
			// tid til spilleren når punktet Over
			float eta = dist < 25f ? 0f : dist / Mathf.Max(speed, 0.5f);
			// The sign of the smoothed velocity along VejRet chooses between a landing and a
			// takeoff.
			if (Vector2.Dot(vel, VejRet) >= 0f)
			{
				// landing: flyet starter så langt ude, at det når Over
				// omtrent samtidig med spilleren
				if (eta > 50f) return;
				letter = false;
				// For example, eta = 20 starts the plane 660 m before Over, but never farther out
				// than -2400.
				s = Mathf.Max(-2400f, SOver - VFly * Mathf.Max(eta, 3f));
				v = VFly;
			}
			else
			{
				// afrejse: flyet ruller ud ad banen og letter, så det
				// passerer Over omtrent samtidig med spilleren
				const float accT = 0.9075f;
				// lettelsesRejse is the airborne time from liftoff to Over, and turUd adds about
				// 36.4 s for accelerating from 0 to 33 m/s.
				float lettelsesRejse = (Lift - SOver) / VFly;
				float turUd = lettelsesRejse + VFly / accT;
				if (eta > turUd) return;
				letter = true;
				float t = Mathf.Max(eta, 3f);
				if (t <= lettelsesRejse)
				{
					s = SOver + VFly * t;
					v = VFly;
				}
				else
				{
					v = Mathf.Max(0f, VFly - accT * (t - lettelsesRejse));
					// The plane is placed where it still needs that acceleration; for example, 10
					// s of acceleration left gives v ≈ 23.9 and s ≈ 100 + 516.6/1.815 ≈ 385.
					s = Lift + (VFly * VFly - v * v) / (2f * accT);
				}
			}
			plane.gameObject.SetActive(true);
			flyver = true;
		}
		Stil(dt);
		// Past either end, the flight ends; lastDist is reset so the first distance of the next
		// watch isn't compared with a stale one.
		if (s > 900f || s < -2500f)
		{
			s = -1f;
			flyver = false;
			lastDist = -1f;
			wait = Random.Range(70f, 130f);
			plane.gameObject.SetActive(false);
		}
	}

	// grundhøjden under flyet, glidende fra groundOver ved Over til
	// groundY ved touchdown
	float Basis(float ss) { return Mathf.Lerp(groundOver, groundY, Mathf.Clamp01((ss - SOver) / (TD - SOver))); }

	public float groundY = 40f; // banens kote
	public float groundOver = 40f; // terrænets kote ved punktet Over

	bool harPos;
	Vector2 lastPos, vel; // spillerens (kameraets) position og glattede fart

	void Stil(float dt)
	{
		// s is measured along u from Thr, and positive values lie toward Far.
		Vector2 u = (Far - Thr).normalized;
		float h, pitch;
		if (!letter)
		{
			// bremser først efter touchdown
			if (s < TD) v = VFly; else v = Mathf.Max(7f, v - 2.2f * dt);
			// When landing, s grows from far out, past Over, to touchdown at TD and beyond.
			s += v * dt;
			if (s < SOver) // i luften uden for banens ende
			{
				// For example, 100 m before Over the height is 10.5 + 7 = 17.5 m.
				h = HOver + (SOver - s) * 0.07f;
				pitch = -2;
			}
			else if (s < TD) // glidebane ind over banen
			{
				// af runs from 1 at Over to 0 at touchdown; at af 0.5 the height is 10.5 * 0.5 *
				// 0.85 ≈ 4.5 m.
				float af = (TD - s) / (TD - SOver);
				h = HOver * af * Mathf.Lerp(0.7f, 1f, af);
				pitch = af < 0.08f ? 3f : 0.5f;
			}
			else { h = 0f; pitch = 0f; }	// rulning på banen
		}
		else
		{
			// On the runway the plane accelerates at 0.9075 m/s² up to 33; after liftoff it holds
			// 33.
			if (s > Lift) v = Mathf.Min(VFly, v + 0.9075f * dt); else v = VFly;
			// When taking off, s shrinks, so the plane moves from the far end toward Thr and out
			// past Over.
			s -= v * dt;
			if (s > Lift) { h = 0f; pitch = s < 140f ? 5f : 0f; }
			else if (s > SOver) { h = HOver * (Lift - s) / (Lift - SOver); pitch = 4f; }
			else { h = HOver + (SOver - s) * 0.12f; pitch = 8f; } // stigning uden for banens ende
		}
		Vector2 d = Thr + u * s;
		Vector2 nose = letter ? -u : u; // næsen vender i flyveretningen
		// Before Over the height is measured from the terrain height at Over; from there on Basis
		// blends toward the runway height.
		float y = (s < SOver ? groundOver : Basis(s)) + 0.1f + h;
		plane.SetPositionAndRotation(WorldOrigin.ToUnity(new Vector3(d.x, y, d.y)),
			Quaternion.LookRotation(new Vector3(nose.x, 0, nose.y), Vector3.up)
			* Quaternion.Euler(-pitch, 0f, 0f));
		// The propeller spins 2200 degrees a second about the plane's nose axis.
		prop.localRotation = Quaternion.Euler(0f, 0f, Time.time * 2200f % 360f);
	}
}
