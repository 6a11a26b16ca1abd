// Stand-in for the host application's UI controls (Brimeto.TELMELIX.UI), written from the driver's
// calls; not the host's own code. The controls are plain in-memory objects: the driver fills them,
// a renderer (the host example) draws them and listens to Changed, and user actions (the User*
// methods, or WorkflowSession's label-based actions) raise the driver's events. Call the User*
// methods on the engine thread (WorkflowSession.Post).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.UI
{
    public enum UIControlWidthType
    {
        AutoSize, Expand, ExpandedWidth, ExtraWide, FULL, FillRemain, Full, FullSize, FullWidth,
        HalfOfContainerWidth, HalfWidth, LEVEL_1, Long, MinimumWidth, Narrow, Normal, OneAndQuarter,
        OneColumn, Percent_100, SimpleDropDown, Single, SpanExpandablePanel, Stretch, StretchToViewWidth,
        TwoLargeControlsAndPrompt, UIControlWidthSingle, USE_MINIMUM_WIDTH, VeryLong, WIDER_THAN_DEFAULT,
        Wide, property
    }

    public enum UIBitmapButton { Glyph, Info, NullGPS26x26, Refresh, Search }

    public delegate void ItemClickHandler(int index);

    public interface IGCUIControl
    {
        /// <summary>Runs the action on the engine thread, after what it is doing now (dropped when no session runs).</summary>
        void BeginInvoke(Action action);
    }

    public interface IGCExpandablePanel
    {
        void AddControl(IGCUIControl control);
    }

    public interface IGCStaticTextControl : IGCUIControl
    {
        NLSmartString StaticText { get; set; }
        NLSmartString StaticTextLabel { get; set; }
        int AutoWidth { get; set; }
        bool HasBorder { get; set; }
        bool IsMultiLine { get; set; }
        bool Enabled { get; set; }
    }

    public interface IGCEditableTextControl : IGCUIControl
    {
        NLSmartString ValueText { get; set; }
        NLSmartString LabelText { get; set; }
        UIControlWidthType ValueWidthType { get; set; }
        bool Enabled { get; set; }
        bool VisibleInLayout { get; set; }
        bool UsePasswordMask { get; set; }
        void AddFooterText(IGCStaticTextControl footer);
        void AddBitmapButton(IGCBitmapButtonControl button);
        event EventHandler TextChanged;
        event EventHandler ValueEdited;
    }

    public interface IGCComboBoxControl : IGCUIControl
    {
        NLSmartString LabelText { get; set; }
        UIControlWidthType WidthType { get; set; }
        bool AutoPopupInTask { get; set; }
        bool FavoriteEnabled { get; set; }
        bool Enabled { get; set; }
        INLFormattableSmartString SelectedItem { get; set; }
        int SelectedIndex { get; set; }
        IEnumerable<INLFormattableSmartString> Items { get; }
        int AddItem(INLFormattableSmartString item);
        int AddItem(int number);
        int AddItem(INLFormattableSmartString item, bool isCommand, bool isFavorite);
        void RemoveAll();
        void OpenComboBox();
        void AddBitmapButton(IGCBitmapButtonControl button);
        event EventHandler OnSelectedItemChanged;
    }

    public interface IGCButtonGroupControl : IGCUIControl
    {
        int AutoWidth { get; set; }
        bool Enabled { get; set; }
        void AddButton(INLFormattableSmartString text, EventHandler handler);
        void ChangeButtonText(int index, NLSmartString text);
    }

    public interface IGCCheckBoxGroupControl : IGCUIControl
    {
        bool Enabled { get; set; }
        bool VisibleInLayout { get; set; }
        void AddCheckBox(NLSmartString text);
        void SetChecked(int index, bool isChecked);
        bool IsChecked(int index);
        event ItemClickHandler ItemClick;
    }

    public interface IGCBitmapControl : IGCUIControl
    {
        StringAlignment Alignment { get; set; }
        /// <summary>option: a help id (string), a background colour, or null.</summary>
        void SetBitmap(NLSmartBitmap bitmap, bool scale, object option);
    }

    public interface IGCBitmapButtonControl : IGCUIControl
    {
        event EventHandler Click;
    }

    public interface IGCReportControl : IGCUIControl
    {
        void AddReportItem(ReportGroupItem item);
    }

    public interface IGCCompoundControl : IGCUIControl
    {
        void AddLeftControl(IGCUIControl control);
        void AddRightControl(IGCUIControl control);
    }

    public class BubbleClickedEventArgs : EventArgs
    {
        public BubbleClickedEventArgs(double clickedTiltX, double clickedTiltY)
        {
            ClickedTiltX = clickedTiltX;
            ClickedTiltY = clickedTiltY;
        }

        public double ClickedTiltX { get; }
        public double ClickedTiltY { get; }
        /// <summary>Set by a handler that took the click (the host then opens no keyboard).</summary>
        public bool Handled { get; set; }
    }

    public interface IGCTiltBubbleDrawer
    {
        event EventHandler<BubbleClickedEventArgs> Clicked;
        bool IsTextAreaClicked();
        void SetTilt(double? tiltX, double? tiltY);
        void SetAntennaHeight(double? height);
    }

    public interface IGCTiltBubbleControl : IGCUIControl
    {
        IGCTiltBubbleDrawer TiltBubbleDrawer { get; }
    }

    public class SoftPanelButtonPressedArgs : EventArgs
    {
        public enum SoftPanelKeys
        {
            SoftPanelKey_0, SoftPanelKey_1, SoftPanelKey_2, SoftPanelKey_3, SoftPanelKey_4, SoftPanelKey_5,
            SoftPanelKey_6, SoftPanelKey_7, SoftPanelKey_8, SoftPanelKey_9, SoftPanelKey_A, SoftPanelKey_B,
            SoftPanelKey_C, SoftPanelKey_D, SoftPanelKey_J, SoftPanelKey_K, SoftPanelKey_L, SoftPanelKey_M,
            SoftPanelKey_O, SoftPanelKey_P, SoftPanelKey_EREASE, SoftPanelKey_Enter, SoftPanelKey_EqualSign,
            SoftPanelKey_LeftParen, SoftPanelKey_RightParen, SoftPanelKey_Up
        }

        public SoftPanelButtonPressedArgs(SoftPanelKeys key)
        {
            Key = key;
        }

        public SoftPanelKeys Key { get; }
    }

    public delegate void SoftPanelKeyPressedEvent(object sender, SoftPanelButtonPressedArgs args);

    public interface IGCGpsBrimetoSoftPanelControl : IGCUIControl
    {
        event SoftPanelKeyPressedEvent SoftPanelKeyPressed;
        void SetSoftPanelImage(char[] image, uint cursorPosition);
    }

    public interface IGCSimpleChoiceDialog
    {
        object Choice { get; }
        void AddChoiceWithLabel(object choice, NLSmartString label);
        /// <summary>Asks the user (a pending message with choices) and waits for the answer.</summary>
        DialogResult ShowDialog(Form owner);
    }

    public interface IGCForm
    {
        /// <summary>The window; the stand-in has none of its own (null).</summary>
        Form WinForm { get; }
        void BeginInvoke(Action action);
    }

    public interface IGCUIFactory
    {
        IApplication Application { get; }
        bool IsPortrait { get; }
        IGCStaticTextControl CreateStaticTextControl();
        IGCEditableTextControl CreateEditableTextControl(bool numeric = false);
        IGCComboBoxControl CreateComboBoxControl();
        IGCButtonGroupControl CreateButtonGroupControl();
        IGCCheckBoxGroupControl CreateCheckBoxGroupControl();
        IGCBitmapControl CreateBitmapControl();
        IGCBitmapControl CreateAntennaBitmapControl();
        IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton kind, bool toggle);
        IGCReportControl CreateReportControl();
        IGCCompoundControl CreateCompoundControl();
        IGCTiltBubbleControl CreateTiltEbubbleControl();
        IGCGpsBrimetoSoftPanelControl CreateGpsBrimetoSoftPanelControl();
        IGCSimpleChoiceDialog CreateSimpleChoiceDialog();
        NLSmartBitmap GetAntennaImage(SUPPORTEDANTENNAS antenna);
        NLSmartBitmap ScaleBitmap(NLSmartBitmap bitmap);
        IGCForm GetActiveForm();
        MessageBoxResultType ShowErrorMessage(NLSmartString text);
        MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type);
    }

    /// <summary>Makes the stand-in controls. Messages go to the running WorkflowSession.</summary>
    public class GCUIFactory : IGCUIFactory
    {
        public IApplication Application => Driver.Instrument.InstrumentsInterface.TheInstruments.Application;
        public bool IsPortrait => false;

        public IGCStaticTextControl CreateStaticTextControl() => new GCStaticTextControl();
        public IGCEditableTextControl CreateEditableTextControl(bool numeric = false) => new GCEditableTextControl();
        public IGCComboBoxControl CreateComboBoxControl() => new GCComboBoxControl();
        public IGCButtonGroupControl CreateButtonGroupControl() => new GCButtonGroupControl();
        public IGCCheckBoxGroupControl CreateCheckBoxGroupControl() => new GCCheckBoxGroupControl();
        public IGCBitmapControl CreateBitmapControl() => new GCBitmapControl();
        public IGCBitmapControl CreateAntennaBitmapControl() => new GCBitmapControl();
        public IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton kind, bool toggle) => new GCBitmapButtonControl(kind);
        public IGCReportControl CreateReportControl() => new GCReportControl();
        public IGCCompoundControl CreateCompoundControl() => new GCCompoundControl();
        public IGCTiltBubbleControl CreateTiltEbubbleControl() => new GCTiltBubbleControl();
        public IGCGpsBrimetoSoftPanelControl CreateGpsBrimetoSoftPanelControl() => new GCSoftPanelControl();
        public IGCSimpleChoiceDialog CreateSimpleChoiceDialog() => new GCSimpleChoiceDialog();

        /// <summary>A blank picture named after the antenna.</summary>
        public NLSmartBitmap GetAntennaImage(SUPPORTEDANTENNAS antenna) => new NLSmartBitmap(antenna.ToString());
        public NLSmartBitmap ScaleBitmap(NLSmartBitmap bitmap) => bitmap;
        public IGCForm GetActiveForm() => new GCForm();

        public MessageBoxResultType ShowErrorMessage(NLSmartString text) => ShowMessageBox(text, MessageBoxType.Error);
        public MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type) =>
            WorkflowSession.RequireActive().ShowMessage(text, type);
    }

    /// <summary>The host's window, as far as the driver uses it: a way onto the engine thread.</summary>
    public sealed class GCForm : IGCForm, IGCUIControl
    {
        public Form WinForm => null;
        public void BeginInvoke(Action action) => WorkflowSession.Active?.Post(action);
    }

    /// <summary>Base of the stand-in controls: what a renderer shows, and a change notification.</summary>
    public abstract class GCControl : IGCUIControl
    {
        private bool m_enabled = true;
        private bool m_visible = true;

        /// <summary>Raised (on the thread that made the change) whenever what the control shows changes.</summary>
        public event EventHandler Changed;

        public bool Enabled
        {
            get => m_enabled;
            set => Set(ref m_enabled, value);
        }

        public bool VisibleInLayout
        {
            get => m_visible;
            set => Set(ref m_visible, value);
        }

        /// <summary>The label the user sees (and actions name the control by), or empty.</summary>
        public abstract string DisplayLabel { get; }
        /// <summary>The value the control shows, as text.</summary>
        public abstract string DisplayValue { get; }

        public void BeginInvoke(Action action) => WorkflowSession.Active?.Post(action);

        public override string ToString() => DisplayLabel.Length == 0 ? DisplayValue : DisplayLabel + ": " + DisplayValue;

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            OnChanged();
        }

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        protected static string Text(INLFormattableSmartString text) => text?.ToSmartString()?.ToString() ?? string.Empty;
    }

    public sealed class GCExpandablePanel : IGCExpandablePanel
    {
        private readonly List<GCControl> m_controls = new List<GCControl>();

        public IReadOnlyList<GCControl> Controls => m_controls;

        public void AddControl(IGCUIControl control) => m_controls.Add((GCControl)control);

        /// <summary>The panel's controls, those inside compound controls included.</summary>
        public IEnumerable<GCControl> AllControls() =>
            m_controls.SelectMany(c => c is GCCompoundControl compound ? new[] { c }.Concat(compound.Left).Concat(compound.Right) : new[] { c });
    }

    public sealed class GCStaticTextControl : GCControl, IGCStaticTextControl
    {
        private NLSmartString m_text = NLSmartString.Empty;
        private NLSmartString m_label = NLSmartString.Empty;
        private bool m_border;
        private bool m_multiLine;

        public NLSmartString StaticText { get => m_text; set => Set(ref m_text, value); }
        public NLSmartString StaticTextLabel { get => m_label; set => Set(ref m_label, value); }
        public int AutoWidth { get; set; }
        public bool HasBorder { get => m_border; set => Set(ref m_border, value); }
        public bool IsMultiLine { get => m_multiLine; set => Set(ref m_multiLine, value); }

        public override string DisplayLabel => Text(StaticTextLabel);
        public override string DisplayValue => Text(StaticText);
    }

    public sealed class GCEditableTextControl : GCControl, IGCEditableTextControl
    {
        private NLSmartString m_value = NLSmartString.Empty;
        private NLSmartString m_label = NLSmartString.Empty;
        private bool m_password;

        public event EventHandler TextChanged;
        public event EventHandler ValueEdited;

        public NLSmartString ValueText { get => m_value; set => Set(ref m_value, value); }
        public NLSmartString LabelText { get => m_label; set => Set(ref m_label, value); }
        public UIControlWidthType ValueWidthType { get; set; }
        public bool UsePasswordMask { get => m_password; set => Set(ref m_password, value); }
        public GCStaticTextControl Footer { get; private set; }
        public GCBitmapButtonControl BitmapButton { get; private set; }

        public override string DisplayLabel => Text(LabelText);
        public override string DisplayValue => UsePasswordMask ? new string('*', Text(ValueText).Length) : Text(ValueText);

        public void AddFooterText(IGCStaticTextControl footer) => Footer = (GCStaticTextControl)footer;
        public void AddBitmapButton(IGCBitmapButtonControl button) => BitmapButton = (GCBitmapButtonControl)button;

        /// <summary>The user typed a new value: TextChanged, then ValueEdited.</summary>
        public void UserEdit(string text)
        {
            ValueText = NLSmartString.FromFixedText(text);
            TextChanged?.Invoke(this, EventArgs.Empty);
            ValueEdited?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A drop-down list. It hands back the very item objects that were added; setting SelectedItem
    /// to another object selects the item that is the same object or shows the same text. The first
    /// item added is selected; setting an item the list does not hold changes nothing. A change of
    /// selection raises OnSelectedItemChanged, and so does the user picking a command item again.
    /// </summary>
    public sealed class GCComboBoxControl : GCControl, IGCComboBoxControl
    {
        private readonly List<INLFormattableSmartString> m_items = new List<INLFormattableSmartString>();
        private readonly HashSet<INLFormattableSmartString> m_commands = new HashSet<INLFormattableSmartString>();
        private NLSmartString m_label = NLSmartString.Empty;
        private int m_selected = -1;

        public event EventHandler OnSelectedItemChanged;

        public NLSmartString LabelText { get => m_label; set => Set(ref m_label, value); }
        public UIControlWidthType WidthType { get; set; }
        public bool AutoPopupInTask { get; set; }
        public bool FavoriteEnabled { get; set; }
        public GCBitmapButtonControl BitmapButton { get; private set; }

        public IEnumerable<INLFormattableSmartString> Items => m_items.ToArray();

        public int SelectedIndex
        {
            get => m_selected;
            set => Select(value >= 0 && value < m_items.Count ? value : -1);
        }

        public INLFormattableSmartString SelectedItem
        {
            get => m_selected < 0 ? null : m_items[m_selected];
            set
            {
                int index = IndexOf(value);
                if (value == null || index >= 0)
                    Select(index);
            }
        }

        public override string DisplayLabel => Text(LabelText);
        public override string DisplayValue => Text(SelectedItem);

        /// <summary>The label, the selected item and the list's items, as printed by the host example.</summary>
        public override string ToString() => base.ToString() + "  [" + string.Join(" | ", m_items.Select(Text)) + "]";

        public int AddItem(INLFormattableSmartString item)
        {
            m_items.Add(item);
            if (m_selected < 0)
                m_selected = 0;
            OnChanged();
            return m_items.Count - 1;
        }

        public int AddItem(int number) => AddItem(NLSmartString.From(number));

        /// <summary>A command item (such as "scan") acts each time it is picked; a favourite is a display hint.</summary>
        public int AddItem(INLFormattableSmartString item, bool isCommand, bool isFavorite)
        {
            if (isCommand)
                m_commands.Add(item);
            return AddItem(item);
        }

        public void RemoveAll()
        {
            m_items.Clear();
            m_commands.Clear();
            m_selected = -1;
            OnChanged();
        }

        /// <summary>Drops the list down; the stand-in always shows its items.</summary>
        public void OpenComboBox() { }

        public void AddBitmapButton(IGCBitmapButtonControl button) => BitmapButton = (GCBitmapButtonControl)button;

        /// <summary>The user picked the item showing this text; false when there is none.</summary>
        public bool UserSelect(string itemText)
        {
            int index = m_items.FindIndex(item => string.Equals(Text(item), itemText, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && UserSelectIndex(index);
        }

        /// <summary>
        /// The user picked the item in this row (0-based), as one does among items showing the same text.
        /// Picking a command item that is selected already (the driver's preselected "scan") acts again.
        /// </summary>
        public bool UserSelectIndex(int row)
        {
            if (row < 0 || row >= m_items.Count)
                return false;
            if (row == m_selected && m_commands.Contains(m_items[row]))
                OnSelectedItemChanged?.Invoke(this, EventArgs.Empty);
            else
                Select(row);
            return true;
        }

        private int IndexOf(INLFormattableSmartString item)
        {
            if (item == null)
                return -1;
            int index = m_items.FindIndex(i => ReferenceEquals(i, item));
            return index >= 0 ? index : m_items.FindIndex(i => Text(i) == Text(item));
        }

        private void Select(int index)
        {
            if (index == m_selected)
                return;
            m_selected = index;
            OnChanged();
            OnSelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class GCButtonGroupControl : GCControl, IGCButtonGroupControl
    {
        private readonly List<KeyValuePair<INLFormattableSmartString, EventHandler>> m_buttons =
            new List<KeyValuePair<INLFormattableSmartString, EventHandler>>();

        public int AutoWidth { get; set; }
        public IEnumerable<string> ButtonTexts => m_buttons.Select(b => Text(b.Key)).ToArray();

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => string.Join(" ", ButtonTexts.Select(t => "[" + t + "]"));

        public void AddButton(INLFormattableSmartString text, EventHandler handler)
        {
            m_buttons.Add(new KeyValuePair<INLFormattableSmartString, EventHandler>(text, handler));
            OnChanged();
        }

        public void ChangeButtonText(int index, NLSmartString text)
        {
            m_buttons[index] = new KeyValuePair<INLFormattableSmartString, EventHandler>(text, m_buttons[index].Value);
            OnChanged();
        }

        /// <summary>The user pressed the button showing this text; false when there is none.</summary>
        public bool UserPress(string buttonText)
        {
            int index = m_buttons.FindIndex(b => string.Equals(Text(b.Key), buttonText, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                m_buttons[index].Value?.Invoke(this, EventArgs.Empty);
            return index >= 0;
        }
    }

    public sealed class GCCheckBoxGroupControl : GCControl, IGCCheckBoxGroupControl
    {
        private readonly List<NLSmartString> m_texts = new List<NLSmartString>();
        private readonly List<bool> m_checked = new List<bool>();

        public event ItemClickHandler ItemClick;

        public IEnumerable<string> CheckBoxTexts => m_texts.Select(t => Text(t)).ToArray();

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue =>
            string.Join(" ", m_texts.Select((t, i) => (m_checked[i] ? "[x] " : "[ ] ") + Text(t)));

        public void AddCheckBox(NLSmartString text)
        {
            m_texts.Add(text);
            m_checked.Add(false);
            OnChanged();
        }

        public void SetChecked(int index, bool isChecked)
        {
            m_checked[index] = isChecked;
            OnChanged();
        }

        public bool IsChecked(int index) => m_checked[index];

        /// <summary>The user clicked the check box showing this text until it shows the state; false when there is none.</summary>
        public bool UserSetChecked(string text, bool isChecked)
        {
            int index = m_texts.FindIndex(t => string.Equals(Text(t), text, StringComparison.OrdinalIgnoreCase));
            if (index >= 0 && m_checked[index] != isChecked)
            {
                SetChecked(index, isChecked);
                ItemClick?.Invoke(index);
            }
            return index >= 0;
        }
    }

    public sealed class GCBitmapControl : GCControl, IGCBitmapControl
    {
        private NLSmartBitmap m_bitmap;

        public StringAlignment Alignment { get; set; }
        public NLSmartBitmap Bitmap => m_bitmap;

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => m_bitmap == null ? string.Empty : "<" + m_bitmap + ">";

        public void SetBitmap(NLSmartBitmap bitmap, bool scale, object option) => Set(ref m_bitmap, bitmap);
    }

    public sealed class GCBitmapButtonControl : GCControl, IGCBitmapButtonControl
    {
        public GCBitmapButtonControl(UIBitmapButton kind)
        {
            Kind = kind;
        }

        public event EventHandler Click;

        public UIBitmapButton Kind { get; }

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => "[" + Kind + "]";

        public void UserClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public sealed class GCReportControl : GCControl, IGCReportControl
    {
        private readonly List<ReportGroupItem> m_items = new List<ReportGroupItem>();

        public IReadOnlyList<ReportGroupItem> ReportItems => m_items;

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => string.Join("; ", m_items);

        public void AddReportItem(ReportGroupItem item)
        {
            m_items.Add(item);
            OnChanged();
        }
    }

    public sealed class GCCompoundControl : GCControl, IGCCompoundControl
    {
        private readonly List<GCControl> m_left = new List<GCControl>();
        private readonly List<GCControl> m_right = new List<GCControl>();

        public IReadOnlyList<GCControl> Left => m_left;
        public IReadOnlyList<GCControl> Right => m_right;

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => string.Join(" | ", m_left.Concat(m_right));

        public void AddLeftControl(IGCUIControl control) => m_left.Add((GCControl)control);
        public void AddRightControl(IGCUIControl control) => m_right.Add((GCControl)control);
    }

    public sealed class GCTiltBubbleControl : GCControl, IGCTiltBubbleControl, IGCTiltBubbleDrawer
    {
        private double? m_tiltX;
        private double? m_tiltY;
        private double? m_antennaHeight;
        private bool m_textAreaClicked;

        public event EventHandler<BubbleClickedEventArgs> Clicked;

        public IGCTiltBubbleDrawer TiltBubbleDrawer => this;
        public double? TiltX => m_tiltX;
        public double? TiltY => m_tiltY;
        public double? AntennaHeight => m_antennaHeight;

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => "tilt " + (m_tiltX.HasValue ? m_tiltX + ", " + m_tiltY : "-") +
            (m_antennaHeight.HasValue ? ", antenna height " + m_antennaHeight : string.Empty);

        public bool IsTextAreaClicked() => m_textAreaClicked;

        public void SetTilt(double? tiltX, double? tiltY)
        {
            m_tiltX = tiltX;
            m_tiltY = tiltY;
            OnChanged();
        }

        public void SetAntennaHeight(double? height) => Set(ref m_antennaHeight, height);

        /// <summary>The user clicked the bubble at a tilt, or its text area; true when a handler took it.</summary>
        public bool UserClick(double tiltX, double tiltY, bool textArea)
        {
            m_textAreaClicked = textArea;
            var args = new BubbleClickedEventArgs(tiltX, tiltY);
            Clicked?.Invoke(this, args);
            return args.Handled;
        }
    }

    public sealed class GCSoftPanelControl : GCControl, IGCGpsBrimetoSoftPanelControl
    {
        private string m_image = string.Empty;

        public event SoftPanelKeyPressedEvent SoftPanelKeyPressed;

        /// <summary>The receiver's panel text, as the driver sent it.</summary>
        public string Image => m_image;
        public uint CursorPosition { get; private set; }

        public override string DisplayLabel => string.Empty;
        public override string DisplayValue => m_image;

        public void SetSoftPanelImage(char[] image, uint cursorPosition)
        {
            CursorPosition = cursorPosition;
            Set(ref m_image, new string(image ?? new char[0]));
        }

        /// <summary>The user pressed a key of the soft panel.</summary>
        public void UserPress(SoftPanelButtonPressedArgs.SoftPanelKeys key) =>
            SoftPanelKeyPressed?.Invoke(this, new SoftPanelButtonPressedArgs(key));
    }

    /// <summary>Asks the user to choose one of several objects; shown as a pending message with choices.</summary>
    public sealed class GCSimpleChoiceDialog : IGCSimpleChoiceDialog
    {
        private readonly List<KeyValuePair<object, NLSmartString>> m_choices = new List<KeyValuePair<object, NLSmartString>>();

        public object Choice { get; private set; }

        public void AddChoiceWithLabel(object choice, NLSmartString label) =>
            m_choices.Add(new KeyValuePair<object, NLSmartString>(choice, label));

        public DialogResult ShowDialog(Form owner)
        {
            int index = WorkflowSession.RequireActive().ShowChoice(m_choices.Select(c => c.Value).ToArray());
            Choice = index < 0 ? null : m_choices[index].Key;
            return index < 0 ? DialogResult.Cancel : DialogResult.OK;
        }
    }
}
