/*
 * Turns a renderer off beyond one horizontal camera distance and back on within a smaller one, and
 * keeps it on whenever a recording object exists.
 */
using UnityEngine;

// Skjuler objektets renderer, når kameraet er længere væk end 'skjul'
// (vandret afstand), og viser den igen inden for 'vis'. Under optagelse
// vises den altid.
public class AfstandSkjul : MonoBehaviour
{
	/// <summary>
	/// The gap between vis and skjul keeps a renderer from flickering near a single threshold;
	/// between 480 and 540 the renderer keeps its current state.
	/// </summary>
	public float vis = 480f, skjul = 540f;
	Renderer r;
	float t;
	// optagelse i gang? (tjekkes højst en gang i sekundet)
	static bool opt;
	static float optT = -1f;
	/// <summary>
	/// The Find result is cached for one unscaled second and shared by every instance.
	/// </summary>
	static bool Optager()
	{
		if (Time.unscaledTime - optT > 1f || optT < 0f)
		{
			optT = Time.unscaledTime;
			opt = GameObject.Find("KrydsFoto") != null || GameObject.Find("VideoOptag") != null;
		}
		return opt;
	}

	/// <summary>
	/// In play mode the renderer starts hidden until the first check, which runs on the first
	/// LateUpdate because t starts at 0.
	/// </summary>
	void Awake() { r = GetComponent<Renderer>(); if (r != null && Application.isPlaying) r.enabled = false; t = 0f; }

	// tjekkes fire gange i sekundet
	void LateUpdate()
	{
		if (r == null) return;
		t -= Time.unscaledDeltaTime;
		if (t > 0f) return;
		t = 0.25f;
		if (Optager()) { r.enabled = true; return; }
		Camera cam = Camera.main;
		if (cam == null) return;
		Vector3 pos = cam.transform.position;
		// kun vandret afstand: højden tages fra boksens midte
		Bounds b = r.bounds;
		var cp = new Vector3(pos.x, b.center.y, pos.z);
		// The camera point is lifted to the box's centre height, so only horizontal distance
		// counts; the result is 0 inside the box and is compared with squared thresholds.
		float d = b.SqrDistance(cp);
		if (r.enabled) { if (d > skjul * skjul) r.enabled = false; }
		else if (d < vis * vis) r.enabled = true;
	}
}
