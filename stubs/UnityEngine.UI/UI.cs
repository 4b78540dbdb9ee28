// Stand-in for the engine's UnityEngine.UI: graphics keep colour and sprite, buttons hold their
// click listeners, sliders and toggles hold a value and tell their listeners when it changes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T v) { foreach (var l in listeners.ToArray()) l(v); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform
        {
            get { if (transform is not RectTransform) gameObject.AddComponent<RectTransform>(); return (RectTransform)transform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public class RawImage : Graphic { public Texture texture; }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public static Selectable selected;
        /// <summary>
        /// Here the image is whatever Image sits on the same object, unlike Unity, where it is the
        /// button's target graphic cast to an Image.
        /// </summary>
        public Image image => GetComponent<Image>();
        /// <summary>
        /// Selecting only records this selectable in the static field, unlike Unity, where Select
        /// goes through the current EventSystem.
        /// </summary>
        public void Select() => selected = this;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>What a click does: the listeners run when the button can be pressed.</summary>
        public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        float valueField;
        public float value
        {
            get => valueField;
            set
            {
                var v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == valueField) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOnField = true;
        public bool isOn
        {
            get => isOnField;
            set { if (value == isOnField) return; isOnField = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace UnityEngine
{
    public class Texture : Object { }
}
