// Stand-in for UnityEngine.UI (and Canvas, CanvasGroup): components that hold their state and raise their
// events, written from the calls in src/. Nothing is drawn: colours, materials and layout values are held.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the state and raises the events of the UI components, with selection running through
    /// EventSystem and interactability through CanvasGroups; unlike Unity, nothing is drawn, laid
    /// out or faded, so colours, alpha, materials and layout values are only stored.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => GetComponent<RectTransform>();
        public Canvas canvas => GetComponentInParent<Canvas>();

        protected virtual void OnEnable() { }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;

        // No font metrics here: a line is measured as half the font size per character.
        public float preferredWidth => (text ?? "").Split('\n').Max(line => line.Length) * fontSize * 0.5f;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * lineSpacing;
    }

    public class Image : Graphic
    {
        float fill = 1f;
        Sprite overridden;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overridden ?? sprite; set => overridden = value; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public float alphaHitTestMinimumThreshold { get; set; }
        /// <summary>
        /// Empty here; in Unity this resizes the RectTransform to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = Color.black;
    }

    public struct Navigation
    {
        public enum Mode { None, Automatic, Explicit }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
    }

    /// <summary>Selected through the EventSystem; interactable when itself and the CanvasGroups above it allow it.</summary>
    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, SpriteSwap }
        protected enum SelectionState { Normal, Pressed, Selected, Disabled }

        bool interactableSelf = true, selected;

        public bool interactable
        {
            get => interactableSelf;
            set { if (interactableSelf == value) return; interactableSelf = value; DoStateTransition(currentSelectionState, false); }
        }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// Defaults to None and offers no colour tint, while Unity's default transition is
        /// ColorTint.
        /// </summary>
        public Transition transition { get; set; }
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, fadeDuration = 0.1f };
        public SpriteState spriteState { get; set; }
        public Image image { get; set; }

        /// <summary>
        /// This never yields Pressed, and there is no Highlighted state, so the pressed sprite is
        /// never shown.
        /// </summary>
        protected SelectionState currentSelectionState => !IsInteractable() ? SelectionState.Disabled : selected ? SelectionState.Selected : SelectionState.Normal;

        protected virtual void Start() { }
        void OnDisable() => selected = false;

        public bool IsActive() => isActiveAndEnabled;

        public virtual bool IsInteractable()
        {
            if (!interactableSelf) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system != null) system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { selected = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { selected = false; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) Select();
        }

        /// <summary>Moves the selection to the explicit neighbour, or (automatic) to the nearest selectable that way.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            var dir = eventData.moveDir;
            var nav = navigation;
            if (nav.mode == Navigation.Mode.None || dir == MoveDirection.None) return;
            Selectable next;
            if (nav.mode == Navigation.Mode.Explicit)
                next = dir == MoveDirection.Left ? nav.selectOnLeft : dir == MoveDirection.Right ? nav.selectOnRight : dir == MoveDirection.Up ? nav.selectOnUp : nav.selectOnDown;
            else
            {
                // Automatic navigation picks the nearest interactable Selectable anywhere in the
                // half-space of the direction, rather than using Unity's scoring, which also
                // weighs how closely the target lines up with the direction.
                var way = dir == MoveDirection.Left ? Vector3.left : dir == MoveDirection.Right ? Vector3.right : dir == MoveDirection.Up ? Vector3.up : Vector3.down;
                next = FindObjectsOfType<Selectable>()
                    .Where(s => s != this && s.IsInteractable() && s.navigation.mode != Navigation.Mode.None && Vector3.Dot(s.transform.position - transform.position, way) > 0f)
                    .OrderBy(s => (s.transform.position - transform.position).sqrMagnitude)
                    .FirstOrDefault();
            }
            if (next != null && next.IsActive()) next.Select();
        }

        /// <summary>Only the sprite swap is held: the image shows the state's sprite.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition != Transition.SpriteSwap || image == null) return;
            image.overrideSprite = state == SelectionState.Pressed ? spriteState.pressedSprite
                : state == SelectionState.Selected ? spriteState.selectedSprite : null;
        }
    }

    /// <summary>
    /// onClick fires only through OnSubmit; Unity's Button also fires on a pointer click, which
    /// does not exist here.
    /// </summary>
    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(on); }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float current, min, max = 1f;
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value
        {
            get => current;
            set { var v = Mathf.Clamp(value, min, max); if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }
    }

    public class Scrollbar : Selectable { }

    /// <summary>Submit opens the list ("Dropdown List", a Toggle per option) with a blocker; choosing an item sets value and hides it.</summary>
    public class Dropdown : Selectable, ISubmitHandler
    {
        public class DropdownEvent : UnityEvent<int> { }

        int current;
        List<string> options = new List<string>();
        GameObject list, blocker;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        public Text captionText { get; set; }
        public int value
        {
            get => current;
            set
            {
                var v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == current) return;
                current = v;
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }

        /// <summary>
        /// Unlike in Unity, adding options does not refresh the caption, so call RefreshShownValue
        /// afterwards.
        /// </summary>
        public void AddOptions(List<string> texts) => options.AddRange(texts);
        public void ClearOptions() { options.Clear(); current = 0; RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current < options.Count ? options[current] : "";
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || list != null) return;
            list = new GameObject("Dropdown List", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
            list.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                var item = new GameObject("Item " + i + ": " + options[i], typeof(RectTransform));
                item.transform.SetParent(list.transform, false);
                item.AddComponent<Text>().text = options[i];
                var toggle = item.AddComponent<Toggle>();
                toggle.isOn = i == current;
                toggle.onValueChanged.AddListener(_ => { value = index; Hide(); });
            }
            blocker = CreateBlocker(GetComponentsInParent<Canvas>().LastOrDefault());
        }

        public void Hide()
        {
            if (list == null) return;
            // The list is destroyed at once, while Unity fades it out and destroys it after a
            // short delay.
            Destroy(list);
            list = null;
            if (blocker != null) DestroyBlocker(blocker);
            blocker = null;
            Select();
        }

        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var go = new GameObject("Blocker", typeof(RectTransform));
            if (rootCanvas != null) go.transform.SetParent(rootCanvas.transform, false);
            go.AddComponent<Button>().onClick.AddListener(Hide);
            return go;
        }

        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);
    }

    /// <summary>No keyboard here: the text is what code sets; it is focused from ActivateInputField until deselected.</summary>
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public string text { get => current; set { if (current == (value ?? "")) return; current = value ?? ""; onValueChanged.Invoke(current); } }
        public OnValidateInput onValidateInput { get; set; }
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;
        public override void OnDeselect(BaseEventData eventData) { isFocused = false; base.OnDeselect(eventData); }

        // While selected, takes the text typed this frame, each character through onValidateInput ('\0' drops it).
        void Update()
        {
            if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject != gameObject) return;
            // There is no caret or text selection, so every accepted character goes at the end of
            // the text.
            foreach (char typed in Input.inputString)
            {
                char c = onValidateInput != null ? onValidateInput(text, text.Length, typed) : typed;
                if (c != '\0') text += c;
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        /// <summary>
        /// Empty here, since nothing is laid out; in Unity it forces every canvas to update its
        /// layout.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}
