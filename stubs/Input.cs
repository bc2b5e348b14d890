// Stand-in for the Unity engine: the Input System package (keyboard, mouse, PlayerInput).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, Delete, Home, End, PageUp, PageDown,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
    }

    public class ButtonControl
    {
        internal bool down, held, up;
        public bool wasPressedThisFrame => down;
        public bool isPressed => held;
        /// <summary>A press lasts one frame; the release is seen the frame after.</summary>
        internal void Begin(bool press) { up = held; held = down = press; }
        internal void End() { down = up = false; }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        readonly HashSet<Key> queued = new HashSet<Key>();
        public KeyControl this[Key key] => keys.TryGetValue(key, out KeyControl k) ? k : keys[key] = new KeyControl();
        public ButtonControl anyKey { get; } = new ButtonControl();
        public KeyControl enterKey => this[Key.Enter];
        /// <summary>The key is pressed during the next frame only.</summary>
        public void Press(Key key) { queued.Add(key); _ = this[key]; }
        internal void Begin()
        {
            foreach (var kv in keys) kv.Value.Begin(queued.Contains(kv.Key));
            anyKey.Begin(queued.Count > 0);
            queued.Clear();
        }
        internal void End()
        {
            foreach (KeyControl k in keys.Values) k.End();
            anyKey.End();
        }
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        bool queued;
        public void Move(Vector2 screenPoint) { position.value = screenPoint; }
        /// <summary>The left button is pressed next frame and released the frame after.</summary>
        public void Click() { queued = true; }
        internal void Begin() { leftButton.Begin(queued); queued = false; }
        internal void End() { leftButton.End(); }
    }

    public class InputValue
    {
        internal float value;
        public T Get<T>() where T : struct => (T)Convert.ChangeType(value, typeof(T));
    }

    public class PlayerInput : MonoBehaviour
    {
        readonly List<(string action, Key[] keys, bool mouse)> bindings = new List<(string, Key[], bool)>();
        public void Bind(string action, params Key[] keys) { bindings.Add((action, keys, false)); foreach (Key k in keys) _ = Keyboard.current[k]; }
        public void BindMouse(string action) { bindings.Add((action, new Key[0], true)); }

        /// <summary>
        /// Sends "On"+action to the MonoBehaviours of this GameObject: on press (value 1) to every such method,
        /// on release (value 0) only to methods taking an InputValue.
        /// </summary>
        internal void Dispatch()
        {
            foreach (var (action, keys, mouse) in bindings)
            {
                var controls = mouse ? new ButtonControl[] { Mouse.current.leftButton } : keys.Select(k => (ButtonControl)Keyboard.current[k]).ToArray();
                if (controls.Any(c => c.up)) Send(action, 0);
                if (controls.Any(c => c.down)) Send(action, 1);
            }
        }

        void Send(string action, float value)
        {
            foreach (MonoBehaviour b in gameObject.comps.OfType<MonoBehaviour>().ToArray())
            {
                var m = Engine.Method(b.GetType(), "On" + action, true);
                if (m != null && (value == 1 || m.GetParameters().Length == 1))
                    Engine.Call(b, "On" + action, new InputValue { value = value }, true);
            }
        }
    }
}
