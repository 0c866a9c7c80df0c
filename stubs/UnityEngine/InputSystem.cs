// Stand-in for Unity's Input System: Keyboard.current with the keys the game reads. The player
// presses keys at given frames (Keyboard.Press).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        internal int down = -1;                 // frame pressed
        public bool wasPressedThisFrame => down == Time.frameCount;
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null here, and it holds only the seven keys below. In the Input System,
        /// Keyboard.current is null while no keyboard is present, and the class has a control for
        /// every key.
        /// </summary>
        public static Keyboard current { get; private set; } = new Keyboard();
        static readonly List<(int frame, string key)> presses = new List<(int, string)>();
        internal static void Reset() { current = new Keyboard(); presses.Clear(); }
        // Presses key (the control's name without "Key", e.g. "u", "f8", "leftArrow") at frame.
        internal static void Press(int frame, string key)
        {
            if (!Has(key)) throw new System.ArgumentException("no key " + key);
            presses.Add((frame, key));
        }
        internal static bool Has(string key) => typeof(Keyboard).GetProperty(key + "Key") != null;
        internal static IEnumerable<string> Names
            => typeof(Keyboard).GetProperties().Where(p => p.PropertyType == typeof(KeyControl)).Select(p => p.Name.Substring(0, p.Name.Length - 3));
        internal static void Frame()
        {
            foreach (var p in presses)
                if (p.frame == Time.frameCount)
                    ((KeyControl)typeof(Keyboard).GetProperty(p.key + "Key").GetValue(current)).down = p.frame;
        }

        public KeyControl cKey { get; } = new KeyControl();
        public KeyControl kKey { get; } = new KeyControl();
        public KeyControl mKey { get; } = new KeyControl();
        public KeyControl uKey { get; } = new KeyControl();
        public KeyControl f8Key { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour { }
}
