// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events): only what the
// plug-in calls, plus the frame loop that the host drives (Engine.RunFrame, Input.PressKey).
// No rendering, layout or physics: the UI components hold plain values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public string name { get; set; } = "";

        public Object() => Live.Add(this);

        /// <summary>Takes the object out of the scene; a GameObject takes its children and components with it.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction here is immediate; Unity defers it to the end of the frame. Unlike
            // Unity, which overloads == so that a destroyed object equals null, this stub does
            // not, so a destroyed object is still not null.
            if (obj == null || obj._destroyed) return;
            obj._destroyed = true;
            Live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.Components.ToArray()) Destroy(c);
            }
            else if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
                (component as MonoBehaviour)?.Call("OnDestroy");
            }
        }

        /// <summary>
        /// In this stub, this does nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>The live scene objects (game objects and components) of type T, in creation order; assets such as fonts are not searched.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Live.OfType<T>().Where(o => o is GameObject || o is Component).ToArray();

        internal bool IsLive => !_destroyed;
    }

    /// <summary>
    /// In this stub, None gives creation order, and callers index on it; Unity leaves the order
    /// unspecified for None.
    /// </summary>
    public enum FindObjectsSortMode { None }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // A new GameObject gets a RectTransform here, whereas Unity gives it a plain
            // Transform.
            transform = AddComponent<RectTransform>();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, sizeDelta, offsetMin, offsetMax, anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        // Calls a message method (Awake, Update, OnDestroy) as the engine does, whatever its access.
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    /// <summary>The engine's frame loop, driven by the host.</summary>
    public static class Engine
    {
        /// <summary>Runs one frame: sets Time.deltaTime, updates every live MonoBehaviour, then forgets the frame's key presses.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                if (behaviour.IsLive) behaviour.Call("Update");
            }
            Input.Pressed.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        /// <summary>The host presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) => Pressed.Add(key);
    }

    public enum KeyCode { Escape = 27 }

    public enum CursorLockMode { None, Locked }

    public enum RenderMode { ScreenSpaceOverlay }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) => this.name = name;
    }

    public static class Resources
    {
        /// <summary>Every loaded object of type T, assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();

        /// <summary>
        /// This makes a new object named after the file for any path; Unity returns a built-in
        /// asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() =>
            new T { name = System.IO.Path.GetFileNameWithoutExtension(path) };
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public class Canvas : MonoBehaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction _listeners;
        public void AddListener(UnityAction call) => _listeners += call;
        public void Invoke() => _listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _listeners;
        public void AddListener(UnityAction<T0> call) => _listeners += call;
        public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }
    public class Image : MonoBehaviour { public Color color; }
    public class Outline : MonoBehaviour { public Color effectColor; public Vector2 effectDistance; }

    public class Text : MonoBehaviour
    {
        public string text;
        public Font font;
        public int fontSize;
        public Color color;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
        public float spacing;
        public RectOffset padding;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>Setting the text never invokes onEndEdit; the host invokes it when Enter is pressed.</summary>
        public string text { get; set; } = "";
        public Text textComponent;
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
    }

    public class Slider : MonoBehaviour
    {
        public enum Direction { LeftToRight }

        private float _min, _max = 1f, _value;

        public RectTransform fillRect, handleRect;
        public Image targetGraphic;
        public Direction direction;
        /// <summary>
        /// This is ignored by the value setter, unlike Unity, whose slider rounds to whole numbers
        /// when it is set.
        /// </summary>
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float minValue { get => _min; set { _min = value; this.value = _value; } }
        public float maxValue { get => _max; set { _max = value; this.value = _value; } }

        /// <summary>Kept between minValue and maxValue; a new value invokes onValueChanged with it.</summary>
        public float value
        {
            get => _value;
            set
            {
                float clamped = Math.Min(Math.Max(value, _min), _max);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
