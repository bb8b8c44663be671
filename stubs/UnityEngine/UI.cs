// Stand-in for Unity UI: UnityEngine.UI (Graphic, Image, Text, Slider clamping its value), Canvas, and UnityEngine.Events'
// UnityEvent for Slider.onValueChanged. Nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine {
    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);
    [Serializable]
    public abstract class UnityEvent<T0> {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        /// <summary>
        /// Only listeners added by AddListener run here. Unity also calls the persistent listeners
        /// set up in the Inspector, which this stub does not keep.
        /// </summary>
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour {
        public Color color = Color.white;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite;
        public Type type;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic {
        public string text = "";
    }

    public class Selectable : MonoBehaviour { }

    // value is kept within minValue..maxValue (rounded with wholeNumbers); a change calls onValueChanged.
    public class Slider : Selectable {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        void Set(float v, bool send) {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (send) onValueChanged.Invoke(v);
        }
    }
}
