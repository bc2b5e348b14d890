// Stand-in for the Unity engine: objects, components, the frame loop, coroutines, events, rendering and UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
#pragma warning disable 660, 661

namespace UnityEngine
{
    public class Object
    {
        internal bool dead;
        string objName = "";
        public virtual string name { get => objName; set => objName = value; }
        internal static bool Dead(Object o) => ReferenceEquals(o, null) || o.dead;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (!Dead(obj)) Engine.doomed.Add(obj); }
        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Engine.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, false, position);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Clone(original, parent, false, position);
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool tileInstance, active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)AddComponent(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.par == null || transform.par.gameObject.activeInHierarchy);

        /// <summary>
        /// Activation here only runs Awake for components not yet awoken; Unity also calls OnEnable
        /// on activation and OnDisable on deactivation, and this stub calls neither.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            if (c is Transform t && transform != null)
            {
                // a RectTransform replaces the plain Transform
                Transform old = transform;
                t.localPosition = old.localPosition;
                t.par = old.par;
                t.kids = old.kids;
                foreach (Transform k in t.kids) k.par = t;
                if (t.par != null) t.par.kids[t.par.kids.IndexOf(old)] = t;
                old.dead = true;
                comps[0] = t;
                transform = t;
            }
            else comps.Add(c);
            Engine.comps.Add(c);
            if (transform != null && activeInHierarchy) Engine.Awake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps)
                if (!c.dead && c is T t) return t;
            return default;
        }

        /// <summary>Depth first, active GameObjects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform k in transform.kids)
            {
                found = k.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>By name, or by path "A/B" ("/A/B" from a root object); active objects only.</summary>
        public static GameObject Find(string name)
        {
            bool root = name.StartsWith("/");
            string[] segs = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (GameObject g in Engine.objects)
            {
                if (g.dead || g.name != segs[0] || (root && g.transform.par != null) || !g.activeInHierarchy) continue;
                Transform t = g.transform;
                for (int i = 1; i < segs.Length && t != null; i++)
                    t = t.kids.FirstOrDefault(k => k.name == segs[i] && k.gameObject.active);
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform par;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 position
        {
            // Position only adds the parent's position, with no rotation or scale, while Unity
            // also applies the parent's rotation and scale.
            get => par == null ? localPosition : par.position + localPosition;
            set => localPosition = par == null ? value : value - par.position;
        }
        public Transform parent { get => par; set => SetParent(value); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays) position = world;
            if (!was && gameObject.activeInHierarchy) Engine.Activate(gameObject);
        }
        /// <summary>A child by name or by path "a/b", inactive ones too.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string s in n.Split('/'))
                if ((t = t?.kids.FirstOrDefault(k => k.name == s)) == null) return null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>The rectangle on screen, in pixels (set by the scene).</summary>
        public Rect screenRect;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The test uses the fixed screenRect that the scene assigns, not the rectangle's corners
        /// projected through a camera as Unity does.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.screenRect.Contains(screenPoint);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so toggling it calls nothing, while Unity's enabled property calls
        /// OnEnable or OnDisable on a MonoBehaviour.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.routines.Add(c);
            Engine.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only Awake is sent here; Unity also calls OnEnable on a new ScriptableObject.
            T so = (T)Activator.CreateInstance(typeof(T), true);
            Engine.Call(so, "Awake");
            return so;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal bool done;
        internal int frame;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitUntil
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX;
        public Color color = Color.white;
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are ignored and no pixels are stored, unlike Unity, which allocates a
        /// texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
        /// <summary>
        /// Texture, rect and pivot are ignored, so the sprite holds no image data, unlike Unity,
        /// which builds the sprite from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float depth;
        /// <summary>The enabled, active camera tagged MainCamera.</summary>
        public static Camera main => Engine.comps.OfType<Camera>().FirstOrDefault(c => !c.dead && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
        /// <summary>The ray's origin is the world point under the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            // Assumes an orthographic camera with no rotation, so the ray always points along +z
            // from the world point under the pixel, while Unity also uses the camera's projection
            // mode and orientation.
            float ppu = Screen.height / (2 * orthographicSize);
            Vector3 c = transform.position;
            return new Ray(new Vector3(c.x + (pos.x - Screen.width / 2f) / ppu, c.y + (pos.y - Screen.height / 2f) / ppu, c.z), new Vector3(0, 0, 1));
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Seconds a Play lasts (the clip is silent).</summary>
        public float clipLength;
        float end = -1;
        /// <summary>
        /// Play needs no clip and makes no sound, and isPlaying depends only on clipLength and
        /// Time.time, whereas in Unity it reflects the assigned clip actually playing.
        /// </summary>
        public void Play() { end = Time.time + clipLength; }
        public bool isPlaying => Time.time < end;
        internal bool heard;
    }

    /// <summary>The host: frame loop and object bookkeeping.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> comps = new List<Component>();
        internal static List<MonoBehaviour> fresh = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Object> doomed = new List<Object>();
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        /// <summary>
        /// A frame runs only input dispatch, Start, Update, coroutine steps and then destruction;
        /// Unity's FixedUpdate, LateUpdate, OnEnable and OnDisable are never called here.
        /// </summary>
        public static void Frame()
        {
            frame++;
            Keyboard.current.Begin();
            Mouse.current.Begin();
            foreach (PlayerInput p in comps.OfType<PlayerInput>().ToArray())
                if (!p.dead && p.enabled && p.gameObject.activeInHierarchy) p.Dispatch();
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour b in fresh.ToArray())
                {
                    if (b.dead || b.started) { fresh.Remove(b); continue; }
                    if (!b.awoken || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                    fresh.Remove(b);
                    b.started = any = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>().ToArray())
                if (!b.dead && b.started && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.owner.dead || !c.owner.gameObject.activeInHierarchy) c.done = true;
                if (!c.done && c.frame != frame) Step(c);
            }
            routines.RemoveAll(c => c.done);
            foreach (Object o in doomed.ToArray()) Kill(o);
            doomed.Clear();
            comps.RemoveAll(c => c.dead);
            objects.RemoveAll(g => g.dead);
            Time.time = (float)(frame * (double)Time.deltaTime);
            Keyboard.current.End();
            Mouse.current.End();
        }

        /// <summary>Destroys every object and clears all engine state.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects) g.dead = true;
            foreach (Component c in comps) c.dead = true;
            objects.Clear(); comps.Clear(); fresh.Clear(); routines.Clear(); doomed.Clear();
            frame = 0;
            Time.time = 0;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                foreach (Transform k in g.transform.kids.ToArray()) Kill(k.gameObject);
                foreach (Component c in g.comps.ToArray()) Kill(c);
                g.transform.par?.kids.Remove(g.transform);
            }
            else if (o is Component c)
            {
                // Only OnDestroy is sent when a component dies, while Unity first sends OnDisable
                // to an enabled behaviour on an active object.
                if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy");
                c.gameObject.comps.Remove(c);
            }
            o.dead = true;
        }

        internal static void Awake(Component c)
        {
            if (!(c is MonoBehaviour m) || m.awoken) return;
            m.awoken = true;
            fresh.Add(m);
            Call(m, "Awake");
        }

        internal static void Activate(GameObject g)
        {
            foreach (Component c in g.comps.ToArray()) Awake(c);
            foreach (Transform k in g.transform.kids.ToArray())
                if (k.gameObject.active) Activate(k.gameObject);
        }

        internal static MethodInfo Method(Type type, string name, bool withValue = false)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == 0 || withValue && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(InputValue)));
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message method by name; an exception is logged, as the engine does.</summary>
        internal static void Call(object target, string name, object arg = null, bool withValue = false)
        {
            MethodInfo m = Method(target.GetType(), name, withValue);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour b) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.Log(ex.InnerException); }
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitUntil w => w.predicate(),
            Coroutine k => k.done,
            WaitForSeconds _ => Time.time >= c.until,
            _ => true
        };

        internal static void Step(Coroutine c)
        {
            c.frame = frame;
            try
            {
                while (!c.done && Ready(c))
                {
                    c.wait = null;
                    IEnumerator e = c.stack.Peek();
                    if (!e.MoveNext())
                    {
                        c.stack.Pop();
                        c.done = c.stack.Count == 0;
                        continue;
                    }
                    object y = e.Current;
                    if (y is IEnumerator n) { c.stack.Push(n); continue; }
                    c.wait = y;
                    if (y is WaitForSeconds s) c.until = Time.time + s.seconds;
                    if (!(y is WaitUntil || y is Coroutine)) return;
                }
            }
            catch (Exception ex) { c.done = true; Debug.Log(ex); }
        }

        /// <summary>Copies like the engine: new components, serialized fields copied, references into the copy remapped.</summary>
        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position) where T : Object
        {
            if (original is ScriptableObject)
            {
                var so = (Object)Activator.CreateInstance(original.GetType(), true);
                Copy(original, so, null);
                so.name = original.name + "(Clone)";
                Call(so, "Awake");
                return (T)so;
            }
            GameObject src = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject dst = Build(src, map);
            dst.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component) Copy(kv.Key, kv.Value, map);
            dst.transform.SetParent(parent, false);
            if (position.HasValue) dst.transform.position = position.Value;
            else if (parent == null || worldStays) dst.transform.position = src.transform.position;
            dst.SetActive(src.active);
            foreach (var kv in map)
                if (kv.Key is Tilemap tm) ((Tilemap)kv.Value).CopyCells(tm);
            return (T)map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform.GetType());
            g.active = false;
            g.tag = src.tag;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.comps)
                if (!(c is Transform) && !c.dead) map[c] = g.AddComponent(c.GetType());
            foreach (Transform k in src.transform.kids)
            {
                if (k.gameObject.tileInstance || k.dead) continue;
                GameObject kg = Build(k.gameObject, map);
                kg.transform.SetParent(g.transform, false);
                kg.active = k.gameObject.active;
            }
            return g;
        }

        static void Copy(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Ser.Fields(from.GetType(), typeof(Object)))
                f.SetValue(to, Value(f.GetValue(from), f.FieldType, map, 0));
        }

        static object Value(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
                return v is Object o && map != null && map.TryGetValue(o, out Object m) ? m : v;
            if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            if (t == typeof(string)) return v ?? "";
            if (depth > 7) return null;
            if (t.IsArray || Ser.IsList(t))
            {
                Type e = Ser.Elem(t);
                var src = (IList)v ?? new object[0];
                IList dst = t.IsArray ? Array.CreateInstance(e, src.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < src.Count; i++)
                    if (t.IsArray) dst[i] = Value(src[i], e, map, depth + 1);
                    else dst.Add(Value(src[i], e, map, depth + 1));
                return dst;
            }
            object n = Ser.New(t);
            if (v != null)
                foreach (FieldInfo f in Ser.Fields(t, typeof(object)))
                    f.SetValue(n, Value(f.GetValue(v), f.FieldType, map, depth + 1));
            return n;
        }
    }

    /// <summary>A plain text stand-in for the screen.</summary>
    public static class TextScreen
    {
        /// <summary>
        /// The view of the enabled, active camera with the highest depth as rows of characters (top row = highest y),
        /// then "[Name] text" for each active text that changed since the last Render, "[Name] playing" or
        /// "[Name] silent" for each sound that started or stopped, then "buttons: A, B".
        /// </summary>
        public static string Render()
        {
            var sb = new StringBuilder();
            var live = Engine.comps.Where(c => !c.dead && c.gameObject.activeInHierarchy).ToList();
            Camera cam = null;
            foreach (Camera c in live.OfType<Camera>())
                if (c.enabled && (cam == null || c.depth > cam.depth)) cam = c;
            if (cam != null)
            {
                int h = (int)cam.orthographicSize, cx = Mathf.RoundToInt(cam.transform.position.x), cy = Mathf.RoundToInt(cam.transform.position.y);
                var maps = live.OfType<Tilemap>().Select(t => (t, r: t.GetComponent<TilemapRenderer>())).Where(p => p.r != null && p.r.enabled).ToList();
                var sprites = new Dictionary<(int, int), SpriteRenderer>();
                foreach (SpriteRenderer s in live.OfType<SpriteRenderer>())
                {
                    if (!s.enabled || s.sprite == null) continue;
                    var key = (Mathf.RoundToInt(s.transform.position.x), Mathf.RoundToInt(s.transform.position.y));
                    if (!sprites.TryGetValue(key, out SpriteRenderer o) || s.sortingOrder > o.sortingOrder) sprites[key] = s;
                }
                for (int y = cy + h; y >= cy - h; y--)
                {
                    for (int x = cx - h; x <= cx + h; x++)
                    {
                        int best = int.MinValue;
                        Sprite shown = null;
                        if (sprites.TryGetValue((x, y), out SpriteRenderer s)) { best = s.sortingOrder; shown = s.sprite; }
                        foreach (var (t, r) in maps)
                        {
                            if (r.sortingOrder <= best) continue;
                            Vector3 p = t.transform.position;
                            if (t.GetTile(new Vector3Int(Mathf.FloorToInt(x - p.x), Mathf.FloorToInt(y - p.y), 0)) is Tile tile && tile.sprite != null)
                            {
                                best = r.sortingOrder;
                                shown = tile.sprite;
                            }
                        }
                        sb.Append(shown == null || shown.name.Length == 0 ? ' ' : shown.name[0]);
                    }
                    sb.Append('\n');
                }
            }
            foreach (TMPro.TextMeshProUGUI t in live.OfType<TMPro.TextMeshProUGUI>())
            {
                if (!t.enabled || t.text == t.shown) continue;
                t.shown = t.text;
                // Rich-text tags such as <color> are drawn, not shown.
                sb.Append($"[{t.name}] {System.Text.RegularExpressions.Regex.Replace(t.text, "<[^>]*>", "")}\n");
            }
            // The screen stands in for the speakers too: a sound's start and end, once each.
            foreach (AudioSource a in live.OfType<AudioSource>())
            {
                if (a.isPlaying == a.heard) continue;
                a.heard = a.isPlaying;
                sb.Append($"[{a.name}] {(a.heard ? "playing" : "silent")}\n");
            }
            sb.Append("buttons: " + string.Join(", ", live.OfType<Button>().Where(b => b.enabled).Select(b => b.name)));
            return sb.ToString();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>Listeners on destroyed objects are skipped.</summary>
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
                if (!(a.Target is Object o) || o) a();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : EventSystems.UIBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>Clicks the active, enabled Button whose GameObject has that name.</summary>
        public static bool ClickActive(string name)
        {
            Button b = Engine.comps.OfType<Button>().FirstOrDefault(x => !x.dead && x.enabled && x.gameObject.activeInHierarchy && x.name == name);
            try { b?.onClick.Invoke(); }
            catch (Exception ex) { Debug.Log(ex); }
            return b != null;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        internal string shown = "";
    }
}
