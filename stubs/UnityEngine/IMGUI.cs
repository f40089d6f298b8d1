// Stand-in for the Unity engine's immediate-mode GUI: nothing is drawn. A button answers true when a
// test has pressed it by name; a text field gives back what a test typed into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        /// <summary>The label of the button pressed for the next GUI pass (stand-in's own; set by a test).</summary>
        public static string pressed;
        /// <summary>Text typed into the next text field (stand-in's own; set by a test).</summary>
        public static string typed;
        /// <summary>The labels of the buttons offered by the last GUI passes, in order.</summary>
        public static readonly List<string> buttons = new List<string>();

        static GUILayout() { Engine.OnReset += Reset; }

        public static bool Button(string text)
        {
            buttons.Add(text);
            if (pressed == null || pressed != text) return false;
            pressed = null;
            return true;
        }

        public static void Label(string text) { }

        public static string TextField(string text)
        {
            if (typed == null) return text;
            string t = typed;
            typed = null;
            return t;
        }

        public static void Space(float pixels) { }

        /// <summary>Back to the defaults: nothing pressed, typed or offered.</summary>
        public static void Reset()
        {
            pressed = null;
            typed = null;
            buttons.Clear();
        }
    }
}
