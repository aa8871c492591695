// Engine stand-in (not the real engine): frame time, input, camera, ray casts, saved settings,
// renderers, sounds and particles as placeholders that keep what is set on them. The host (the
// example) sets the mouse and keys and steps the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// A fixed 0.02 seconds each frame, unlike Unity, where it is the measured length of the
        /// last frame; time therefore grows by exactly 0.02 per NextFrame call.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static int frameCount { get; private set; }
        public static float time { get { return frameCount * deltaTime; } }

        /// <summary>Called by the host after each frame.</summary>
        public static void NextFrame() { frameCount++; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        private static readonly bool[] s_Held = new bool[3];
        private static readonly int[] s_Changed = { -1, -1, -1 };
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses or releases a button; the change is seen in the current frame.</summary>
        public static void SetMouseButton(int _Button, bool _Down)
        {
            if (s_Held[_Button] == _Down) return;
            s_Held[_Button] = _Down;
            s_Changed[_Button] = Time.frameCount;
        }

        public static void SetKey(KeyCode _Key, bool _Down)
        {
            if (_Down) s_Keys.Add(_Key); else s_Keys.Remove(_Key);
        }

        public static bool GetMouseButton(int _Button) { return s_Held[_Button]; }
        public static bool GetMouseButtonDown(int _Button) { return s_Held[_Button] && s_Changed[_Button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int _Button) { return !s_Held[_Button] && s_Changed[_Button] == Time.frameCount; }
        public static bool GetKey(KeyCode _Key) { return s_Keys.Contains(_Key); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 here, whatever the window, unlike Unity's Screen
        /// values.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 _Origin, Vector3 _Direction) { origin = _Origin; direction = _Direction.normalized; }
    }

    public struct RaycastHit
    {
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Collider collider { get; internal set; }
    }

    /// <summary>An orthographic view of the camera's place, looking along its forward axis.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        private float UnitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }

        /// <summary>
        /// The ray is always orthographic: it starts on the camera's plane and runs parallel to its
        /// forward axis. Unity follows the camera's projection, which is perspective unless set
        /// otherwise.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 _Screen)
        {
            Quaternion rot = transform.rotation;
            Vector3 origin = transform.position
                + rot * Vector3.right * ((_Screen.x - Screen.width / 2f) * UnitsPerPixel)
                + rot * Vector3.up * ((_Screen.y - Screen.height / 2f) * UnitsPerPixel);
            return new Ray(origin, rot * Vector3.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 _World)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (_World - transform.position);
            return new Vector3(local.x / UnitsPerPixel + Screen.width / 2f, local.y / UnitsPerPixel + Screen.height / 2f, local.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal virtual bool Bounds(out Vector3 _Min, out Vector3 _Max)
        {
            _Min = _Max = Vector3.zero;
            return false;
        }
    }

    /// <summary>A box in the object's space, tested as its world box (rotation left out).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Bounds(out Vector3 _Min, out Vector3 _Max)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = Vector3.Scale(transform.lossyScale, size) / 2;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            _Min = c - s;
            _Max = c + s;
            return true;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest active object with an enabled collider under the ray.</summary>
        public static bool Raycast(Ray _Ray, out RaycastHit _Hit)
        {
            _Hit = new RaycastHit();
            float best = float.MaxValue;
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                Vector3 min, max;
                if (!c.enabled || !c.Bounds(out min, out max)) continue;
                float near = 0, far = float.MaxValue;
                if (!Slab(_Ray.origin.x, _Ray.direction.x, min.x, max.x, ref near, ref far)) continue;
                if (!Slab(_Ray.origin.y, _Ray.direction.y, min.y, max.y, ref near, ref far)) continue;
                if (!Slab(_Ray.origin.z, _Ray.direction.z, min.z, max.z, ref near, ref far)) continue;
                if (near < best)
                {
                    best = near;
                    _Hit.collider = c;
                }
            }
            return _Hit.collider != null;
        }

        private static bool Slab(float _O, float _D, float _Min, float _Max, ref float _Near, ref float _Far)
        {
            if (Math.Abs(_D) < 1e-6f) return _O >= _Min && _O <= _Max;
            float t1 = (_Min - _O) / _D, t2 = (_Max - _O) / _D;
            _Near = Math.Max(_Near, Math.Min(t1, t2));
            _Far = Math.Min(_Far, Math.Max(t1, t2));
            return _Near <= _Far;
        }
    }

    /// <summary>Saved settings, kept in the file the host names (in memory when none is named).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_Values = new Dictionary<string, string>();
        private static string s_File;

        public static string FilePath
        {
            get { return s_File; }
            set
            {
                s_File = value;
                s_Values = s_File != null && File.Exists(s_File)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(s_File))
                    : new Dictionary<string, string>();
            }
        }

        private static void Save()
        {
            if (s_File != null) File.WriteAllText(s_File, JsonSerializer.Serialize(s_Values));
        }

        public static bool HasKey(string _Key) { return s_Values.ContainsKey(_Key); }
        public static void DeleteKey(string _Key) { s_Values.Remove(_Key); Save(); }
        /// <summary>
        /// Every set or delete writes the whole file at once. Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        public static void SetInt(string _Key, int _Value) { s_Values[_Key] = _Value.ToString(); Save(); }
        public static void SetString(string _Key, string _Value) { s_Values[_Key] = _Value; Save(); }

        public static int GetInt(string _Key)
        {
            int v;
            return s_Values.ContainsKey(_Key) && int.TryParse(s_Values[_Key], out v) ? v : 0;
        }

        public static string GetString(string _Key)
        {
            return s_Values.ContainsKey(_Key) ? s_Values[_Key] : "";
        }
    }

    public static class Debug
    {
        /// <summary>To standard error, apart from the screen the host prints.</summary>
        public static void Log(object _Message) { Console.Error.WriteLine(_Message); }
    }

    public static class Application
    {
        /// <summary>Raised by Quit; the host ends the run.</summary>
        public static event Action quitting;

        public static void Quit() { if (quitting != null) quitting(); }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Nothing to do without a renderer.</summary>
        public static void Combine(GameObject _Root) { }
    }
}
