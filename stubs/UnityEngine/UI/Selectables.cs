// Stand-in of the engine's UI controls: they hold their values and raise their events for real.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        // On a placeholder, a part that a prefab would have wired is the child at 'path' (made on demand).
        internal static T Part<T>(Component owner, ref T field, string path) where T : Component
        {
            if (field == null && owner.gameObject.IsPlaceholder)
            {
                field = owner.transform.Find(path).GetComponent<T>();
            }
            return field;
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool m_IsOn;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        private string m_Text = "";

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();
        public float caretBlinkRate { get; set; } = 0.85f;
        public int characterLimit { get; set; }
        public TouchScreenKeyboard touchScreenKeyboard => null;

        public string text
        {
            get => m_Text;
            set
            {
                string next = value ?? "";
                if (characterLimit > 0 && next.Length > characterLimit)
                {
                    next = next.Substring(0, characterLimit);
                }
                if (next != m_Text)
                {
                    m_Text = next;
                    onValueChanged.Invoke(next);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        private float m_Value;
        private RectTransform m_FillRect;

        public RectTransform fillRect
        {
            get => Part(this, ref m_FillRect, "Fill Area/Fill");
            set => m_FillRect = value;
        }

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_Value;
        private float m_Size = 0.2f;

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }
    }

    // Holds its position; dragging does not move anything here. Setting the vertical position
    // moves the vertical scrollbar with it.
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
            Unrestricted, Elastic, Clamped
        }

        private Vector2 m_NormalizedPosition;
        private RectTransform m_Content;
        private RectTransform m_Viewport;
        private Scrollbar m_VerticalScrollbar;

        public RectTransform content
        {
            get => Selectable.Part(this, ref m_Content, "Viewport/Content");
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => Selectable.Part(this, ref m_Viewport, "Viewport");
            set => m_Viewport = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => Selectable.Part(this, ref m_VerticalScrollbar, "Scrollbar Vertical");
            set => m_VerticalScrollbar = value;
        }
        public MovementType movementType { get; set; } = MovementType.Elastic;

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (verticalScrollbar != null)
                {
                    verticalScrollbar.value = m_NormalizedPosition.y;
                }
            }
        }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
