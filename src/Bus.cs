/*
 * Drives a bus body along one path (x/z in data coordinates) on the road surface, as STog drives
 * its cars: s is the arc length of the bus, and STog.At turns it into a point. Update steps a state
 * machine (0 waiting, 1 driving, 2 dwelling): the bus stops at each stop, waits between runs, and
 * with a trigger point only runs (and only shows) when the camera comes near.
 */
using UnityEngine;

/// <summary>Bussen — kører sin rute på vejfladen, holder ved stoppestederne og venter mellem turene.
/// Med et udløserpunkt kører den kun, når kameraet kommer tæt på, og er skjult mellem turene.
/// Bruger Time.deltaTime til bevægelsen.</summary>
public class Bus : MonoBehaviour
{
    public Transform body;
    public CourseBuilder course;
    public Vector3[] path;           // x/z i datakoordinater; højden tages fra vejfladen
    public float[] stops;            // stoppestederne som afstand langs ruten
    public float vmax = 9f, acc = 1.2f, dwell = 12f;
    public float minWait = 60f, maxWait = 120f;
    public Vector2 trigger;          // med triggerDist > 0: kør kun når kameraet er inden for triggerDist
    public float triggerDist;

    float[] cum;
    int state;                       // 0 venter  1 kører  2 holder
    int next;                        // næste stoppested
    float s, speed, timer;

    void Prepare()
    {
        cum = new float[path.Length];
        for (int k = 1; k < path.Length; k++) cum[k] = cum[k - 1] + Vector2.Distance(new Vector2(path[k].x, path[k].z), new Vector2(path[k - 1].x, path[k - 1].z));
    }

    /// <summary>Stil bussen holdende ved stoppested i.</summary>
    public void PlaceAtStop(int i)
    {
        Prepare(); s = stops[i]; next = i + 1; speed = 0; state = 2; timer = dwell;
        Place();
    }

    Vector3 At(float d) { return STog.At(path, cum, d); }

    void Place()
    {
        // for- og bagaksel på vejfladen; bussen peger fra bag mod for
        Vector3 fore = At(s + 3.9f), aft = At(s - 2.7f);
        fore.y = course.RoadSurfaceY(fore.x, fore.z); aft.y = course.RoadSurfaceY(aft.x, aft.z);
        Vector3 dir = fore - aft;
        if (dir.sqrMagnitude < 1e-4f) return;
        Vector3 p = aft + dir.normalized * 2.7f;
        body.SetPositionAndRotation(WorldOrigin.ToUnity(p), Quaternion.LookRotation(dir.normalized, Vector3.up));
    }

    void Update()
    {
        if (cum == null) Prepare();
        float dt = Time.deltaTime;
        float total = cum[cum.Length - 1];
        switch (state)
        {
            case 0:
                timer -= dt; if (timer > 0) return;
                if (triggerDist > 0)
                {
                    // kør kun når kameraet er tæt nok på
                    var cam = Camera.main; if (cam == null) return;
                    var d = WorldOrigin.ToData(cam.transform.position);
                    if (new Vector2(d.x - trigger.x, d.z - trigger.y).magnitude > triggerDist) return;
                    body.gameObject.SetActive(true);
                }
                s = 0; speed = 0; next = 0; state = 1;
                break;
            case 1: // kør frem til næste stoppested eller rutens ende
            {
                float goal = next < stops.Length ? stops[next] : total;
                float remain = goal - s;
                float sp = Mathf.Min(vmax, Mathf.Sqrt(2 * acc * Mathf.Max(0, remain)));
                speed = Mathf.MoveTowards(speed, Mathf.Max(sp, 0.4f), acc * dt);
                s += speed * dt;
                if (s >= goal - 0.05f)
                {
                    s = goal; speed = 0;
                    if (next < stops.Length) { next++; state = 2; timer = dwell; }
                    else
                    {
                        // turen er slut: vent, og skjul bussen hvis den venter på kameraet
                        state = 0; timer = Random.Range(minWait, maxWait);
                        if (triggerDist > 0) { body.gameObject.SetActive(false); return; }
                    }
                }
                break;
            }
            case 2: timer -= dt; if (timer <= 0) state = 1; break;
        }
        Place();
    }
}
