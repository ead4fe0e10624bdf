// Stand-in for UnityEngine's Camera, Screen, Cursor and GUILayout, written from this project's calls. Nothing is
// drawn: GUILayout.Label records the frame's labels and Button answers the host's Click once.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Loop.Live().OfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class GUILayout
    {
        private static readonly List<string> labels = new List<string>();
        private static readonly HashSet<string> clicks = new HashSet<string>();

        /// <summary>The labels drawn in the last OnGUI phase.</summary>
        public static IReadOnlyList<string> Labels => labels;
        /// <summary>The host clicks a button by its text; the next Button call with that text returns true.</summary>
        public static void Click(string text) => clicks.Add(text);

        internal static void BeginFrame() => labels.Clear();

        public static void Label(string text) => labels.Add(text);
        public static bool Button(string text) => clicks.Remove(text);
    }
}
