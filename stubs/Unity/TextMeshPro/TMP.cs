// Stand-in for Unity's TextMeshPro package (namespace TMPro): texts hold their string and style, the input field
// and the dropdown hold their state and fire their events as TextMeshPro does (a change fires onValueChanged, the
// ...WithoutNotify setters do not). Nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The input field copies its string into textComponent, and the dropdown copies the chosen
    /// option into its caption, so code that reads those components sees the same state; typing,
    /// focusing, opening and choosing do nothing while the Selectable is not interactable.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Justified = 520, Midline = 4610
    }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : UnityEngine.Object { }

    /// <summary>The text component base (TextMeshProUGUI on a canvas, TextMeshPro in the world).</summary>
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public void SetText(string sourceText) => text = sourceText;
        /// <summary>
        /// This does nothing here, while TextMeshPro would rebuild the text mesh and its text info
        /// at once.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public TMP_Text textComponent;
        public Graphic placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool notify)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public bool isFocused { get; private set; }
        public void ActivateInputField()
        {
            if (isFocused || !IsInteractable()) return;
            isFocused = true;
            onSelect.Invoke(m_Text);
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        /// <summary>Host: the player clicks into the field, types the text (replacing what was there) and leaves
        /// the field (submit = presses Enter: onSubmit, then onEndEdit; else clicks elsewhere: onEndEdit).</summary>
        public void Type(string value, bool submit = true)
        {
            if (!IsInteractable()) return;
            ActivateInputField();
            text = value;
            if (submit) onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public RectTransform template;
        public TMP_Text captionText, itemText;
        public Image captionImage, itemImage;
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;

        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);
        void SetValue(int input, bool notify)
        {
            if (m_Options.Count == 0) return;
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>Shows the chosen option in the caption (text and image).</summary>
        public void RefreshShownValue()
        {
            OptionData shown = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = shown?.text ?? "";
            if (captionImage != null) { captionImage.sprite = shown?.image; captionImage.enabled = captionImage.sprite != null; }
        }

        public bool IsExpanded { get; private set; }
        /// <summary>
        /// This only sets IsExpanded, while TextMeshPro would build the option list from template,
        /// and Hide would destroy that list again.
        /// </summary>
        public void Show() { if (IsInteractable()) IsExpanded = true; }
        public void Hide() => IsExpanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        /// <summary>Host: the player opens the list and picks the option at this index (fires onValueChanged if it changed).</summary>
        public void Choose(int index)
        {
            if (!IsInteractable()) return;
            value = index;
            Hide();
        }
    }
}
