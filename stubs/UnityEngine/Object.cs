// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        internal bool dead;
        internal string n;
        public string name
        {
            get => this is Component c ? c.go.n : n;
            set { if (this is Component c) c.go.n = value; else n = value; }
        }
        static bool Dead(Object o) => o is null || o.dead;
        public static bool operator ==(Object a, Object b) => a is null ? Dead(b) : b is null ? Dead(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && dead;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";
        public static void Destroy(Object obj) => Engine.doomed.Add(obj);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) =>
            Engine.Scene(false).SelectMany(g => g.comps).Where(type.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool self = true, asset;
        public Transform transform { get; }
        public GameObject(string name)
        {
            n = name;
            transform = new Transform { go = this };
            comps.Add(transform);
            Engine.roots.Add(transform);
        }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.p == null || transform.p.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.Activated(this, !was);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            comps.Add(c);
            if (Engine.building == 0 && Engine.Live(this) && activeInHierarchy) Engine.Wake(c);
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        IEnumerable<T> Down<T>(bool inc) => inc || activeInHierarchy ? Engine.Tree(this, inc).SelectMany(g => g.comps.OfType<T>()) : new T[0];
        IEnumerable<T> Up<T>(bool inc)
        {
            for (var t = transform; t != null; t = t.p)
                if (inc || t.go.activeInHierarchy) foreach (var c in t.go.comps.OfType<T>()) yield return c;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => Down<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Down<T>(includeInactive).ToArray();
        public T GetComponentInParent<T>() => Up<T>(false).FirstOrDefault();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (var c in comps.ToArray()) found |= c is MonoBehaviour && Engine.Call(c, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool woke, started, on = true;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (woke && go.activeInHierarchy && Engine.building == 0 && Engine.Live(go)) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Engine.Method(GetType(), methodName);
            return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
        }
        public void StopCoroutine(string methodName) => Engine.Stop(this, c => c.name == methodName);
        public void StopAllCoroutines() => Engine.Stop(this, c => true);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform p;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Matrix4x4 localToWorldMatrix => (p == null ? Matrix4x4.identity : p.localToWorldMatrix) * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => p == null ? localPosition : p.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = p == null ? value : p.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => p == null ? localRotation : p.rotation * localRotation;
            set => localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value;
        }
        public Vector3 lossyScale => p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Transform root => p == null ? this : p.root;
        public Transform parent { get => p; set => SetParent(value); }
        public int childCount => kids.Count;
        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
        /// a UnityException.
        /// </summary>
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var s in n.Split('/')) if ((t = t.kids.FirstOrDefault(k => k.name == s)) == null) break;
            return t;
        }
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            (p?.kids ?? Engine.roots).Remove(this);
            p = parent;
            (p?.kids ?? Engine.roots).Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var s = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ws.x / s.x, ws.y / s.y, ws.z / s.z);
            }
            if (was != go.activeInHierarchy) Engine.Activated(go, !was);
        }
        public IEnumerator GetEnumerator() { for (int i = 0; i < kids.Count; i++) yield return kids[i]; }
    }
}
