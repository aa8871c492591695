// Engine stand-in (not the real engine): objects, game objects, components and their cloning,
// as the scripts use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;

        public virtual string name { get; set; }

        /// <summary>A live object is true; a destroyed or missing one is false.</summary>
        public static implicit operator bool(Object _Obj) { return !ReferenceEquals(_Obj, null) && !_Obj.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        /// <summary>
        /// Destroy takes effect at once here: the object reads as null, and a game object leaves
        /// the scene list, straight after the call. Unity instead waits until the end of the
        /// current frame's update.
        /// </summary>
        public static void Destroy(Object _Obj)
        {
            if (!_Obj) return;
            GameObject go = _Obj as GameObject;
            if (go != null)
            {
                go.transform.parent = null;
                go.Kill();
                return;
            }
            Component c = _Obj as Component;
            if (c != null)
            {
                c.gameObject.m_Components.Remove(c);
            }
            _Obj.m_Destroyed = true;
        }

        /// <summary>The components of that type on active game objects.</summary>
        public static Object[] FindObjectsOfType(Type _Type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (_Type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Clones a game object, or the game object of a component, with its children and
        /// components: each component is a new instance (its field initialisers run), its saved
        /// fields copied, lists copied, and references into the cloned tree pointed at the clones.
        /// </summary>
        public static Object Instantiate(Object _Original)
        {
            GameObject source = _Original as GameObject ?? ((Component)_Original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            clone.transform.localRotation = source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            // No Awake or OnEnable runs on the cloned scripts, unlike Unity, which sends both to
            // each new script.
            return map[_Original];
        }

        private static GameObject CloneTree(GameObject _Source, Dictionary<Object, Object> _Map)
        {
            GameObject go = new GameObject(_Source.name);
            go.tag = _Source.tag;
            go.m_Active = _Source.m_Active;
            _Map[_Source] = go;
            _Map[_Source.transform] = go.transform;
            go.transform.localPosition = _Source.transform.localPosition;
            go.transform.localRotation = _Source.transform.localRotation;
            go.transform.localScale = _Source.transform.localScale;
            foreach (Component c in _Source.m_Components)
            {
                if (c is Transform) continue;
                Component copy = Create(c.GetType());
                go.Attach(copy);
                _Map[c] = copy;
            }
            foreach (Transform child in _Source.transform.m_Children.ToArray())
            {
                GameObject childCopy = CloneTree(child.gameObject, _Map);
                childCopy.transform.SetParentLocal(go.transform);
            }
            return go;
        }

        /// <summary>A new component; one with no empty constructor is made without one, its fields left unset.</summary>
        internal static Component Create(Type _Type)
        {
            return _Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Component)Activator.CreateInstance(_Type, true)
                : (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(_Type);
        }

        private static void CopyFields(Object _From, Object _To, Dictionary<Object, Object> _Map)
        {
            for (Type t = _From.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    // For scripts' own types, only public fields are copied, so a private field
                    // marked SerializeField keeps its initial value in the clone. Unity copies
                    // such fields too.
                    if (!engine && !f.IsPublic) continue;
                    f.SetValue(_To, MapValue(f.GetValue(_From), _Map));
                }
            }
        }

        private static object MapValue(object _Value, Dictionary<Object, Object> _Map)
        {
            Object obj = _Value as Object;
            if (obj != null)
            {
                Object mapped;
                return _Map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            IList list = _Value as IList;
            if (list != null && _Value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(_Value.GetType());
                foreach (object item in list) copy.Add(MapValue(item, _Map));
                return copy;
            }
            Array array = _Value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int k = 0; k < copy.Length; k++) copy.SetValue(MapValue(array.GetValue(k), _Map), k);
                return copy;
            }
            return _Value;
        }
    }

    public static class Resources
    {
        /// <summary>The objects of that type, active or not: game objects or components.</summary>
        public static Object[] FindObjectsOfTypeAll(Type _Type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (_Type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (_Type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        private readonly Transform m_Transform;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string _Name)
        {
            name = _Name;
            m_Transform = new Transform();
            Attach(m_Transform);
            s_All.Add(this);
        }

        internal void Attach(Component _Component)
        {
            _Component.m_GameObject = this;
            m_Components.Add(_Component);
        }

        internal void Kill()
        {
            m_Destroyed = true;
            s_All.Remove(this);
            foreach (Component c in m_Components) c.m_Destroyed = true;
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.Kill();
        }

        public Transform transform { get { return m_Transform; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return m_Active && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes here; Unity would also send OnEnable or OnDisable to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool _Value) { m_Active = _Value; }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_Components)
            {
                T found = c as T;
                if (found != null) return found;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            // The component is made and attached with no Awake or OnEnable call, unlike Unity.
            T c = (T)Create(typeof(T));
            Attach(c);
            return c;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        private bool m_Disabled;

        public bool enabled { get { return !m_Disabled; } set { m_Disabled = !value; } }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting a parent keeps the world place, as the engine does.</summary>
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                SetParentLocal(value);
                position = pos;
                rotation = rot;
                Vector3 ps = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) { return b == 0 ? a : a / b; }

        internal void SetParentLocal(Transform _Parent)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = _Parent;
            if (m_Parent != null) m_Parent.m_Children.Add(this);
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        internal Vector3 TransformPoint(Vector3 _Local)
        {
            return position + rotation * Vector3.Scale(lossyScale, _Local);
        }

        internal Vector3 InverseTransformPoint(Vector3 _World)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (_World - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public int childCount { get { return m_Children.Count; } }
        public int GetChildCount() { return m_Children.Count; }
        public Transform GetChild(int _Index) { return m_Children[_Index]; }

        /// <summary>The direct child of that name; a path "a/b" goes down level by level.</summary>
        public Transform FindChild(string _Name)
        {
            string[] parts = _Name.Split('/');
            Transform at = this;
            foreach (string part in parts)
            {
                Transform next = null;
                foreach (Transform c in at.m_Children)
                {
                    if (c.name == part) { next = c; break; }
                }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        public void Rotate(Vector3 _Euler) { localRotation = localRotation * Quaternion.Euler(_Euler); }
        public void Rotate(float _X, float _Y, float _Z) { Rotate(new Vector3(_X, _Y, _Z)); }
        public void Rotate(Vector3 _Axis, float _Degrees) { localRotation = localRotation * Quaternion.AngleAxis(_Degrees, _Axis); }

        /// <summary>Turns about its own place, around a world axis, by an angle in radians.</summary>
        public void RotateAround(Vector3 _Axis, float _Angle)
        {
            rotation = Quaternion.AngleAxis(_Angle * Mathf.Rad2Deg, _Axis) * rotation;
        }

        /// <summary>Turns about its own place, around a local axis, by an angle in radians.</summary>
        public void RotateAroundLocal(Vector3 _Axis, float _Angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(_Angle * Mathf.Rad2Deg, _Axis);
        }
    }
}
