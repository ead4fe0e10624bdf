// Stand-in for UnityEngine.UI's Text, Toggle, ToggleGroup and Slider, written from this project's calls. Nothing
// is drawn; the values are what the game reads and writes.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Toggle : MonoBehaviour
    {
        [SerializeField] private bool m_IsOn;
        public ToggleGroup group;

        /// <summary>Turning a toggle of a group on turns the group's others off.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                m_IsOn = value;
                if (value && group)
                    foreach (var t in group.toggles) if (t != this && t) t.m_IsOn = false;
            }
        }

        protected virtual void Awake() { }
        protected virtual void Start() { }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
            toggle.group = this;
        }
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_Value;
        public float maxValue = 1f;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, 0, maxValue); }
    }
}
