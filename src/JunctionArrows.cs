/*
 * The turn arrows at a junction. CourseFollower shows them with the sign texts of the roads that
 * leave the junction and reads Choice at the gate. A drawer object, made on the first Show, draws
 * them in the bottom-left slots CourseFollower.OnGUI keeps free, the chosen one highlighted, and
 * moves Choice with the left and right arrow keys among the arrows shown.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Pilene ved krydset: venstre, ligeud og højre med vejskiltenes tekst.</summary>
public static class JunctionArrows
{
    public static bool Showing { get; private set; }
    /// <summary>-1 venstre, 0 ligeud, 1 højre.</summary>
    public static int Choice { get; private set; }
    static readonly bool[] has = new bool[3];
    static readonly string[] text = new string[3];
    static readonly string[] pil = { "←", "↑", "→" };
    static Drawer drawer;

    public static void Show(bool left, bool straight, bool right, string leftText, string straightText, string rightText, int def)
    {
        has[0] = left; has[1] = straight; has[2] = right;
        text[0] = leftText; text[1] = straightText; text[2] = rightText;
        Choice = def;
        Showing = true;
        if (drawer == null) drawer = new GameObject("Krydspile").AddComponent<Drawer>();
    }

    public static void Hide() { Showing = false; }

    class Drawer : MonoBehaviour
    {
        void Update()
        {
            var kb = Keyboard.current;
            if (!Showing || kb == null) return;
            int step = kb.leftArrowKey.wasPressedThisFrame ? -1 : kb.rightArrowKey.wasPressedThisFrame ? 1 : 0;
            // Nærmeste viste pil i tastens retning; ingen dér: valget bliver.
            for (int c = Choice + step; step != 0 && c >= -1 && c <= 1; c += step)
                if (has[c + 1]) { Choice = c; break; }
        }

        void OnGUI()
        {
            if (!Showing) return;
            // Samme pladser som CourseFollower.OnGUI holder fri: tre felter á 150u x 30u nederst til venstre.
            float u = Mathf.Clamp(Screen.height / 1080f, 0.8f, 2f);
            float pw = 150f * u, ph = 30f * u, pg = 8f * u, y = Screen.height - ph - 12f * u;
            var st = new GUIStyle(GUI.skin.button) { fontSize = Mathf.RoundToInt(15f * u) };
            for (int i = 0; i < 3; i++)
                if (has[i])
                {
                    GUI.color = i - 1 == Choice ? Color.yellow : Color.white;
                    GUI.Box(new Rect(12f * u + i * (pw + pg), y, pw, ph), pil[i] + " " + text[i], st);
                }
            GUI.color = Color.white;
        }
    }
}
