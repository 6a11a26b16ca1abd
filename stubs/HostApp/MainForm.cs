// The host example's window: lists the driver's workflows, runs the chosen one (its panel's controls,
// Back / Next / Accept / Cancel, wait messages, message boxes) and shows the latest position and status.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;

namespace HostApp
{
    public sealed class MainForm : Form
    {
        private readonly ListBox m_workflowList = new ListBox { Dock = DockStyle.Left, Width = 260 };
        private readonly Label m_title = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold) };
        private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private readonly Label m_wait = new Label { Dock = DockStyle.Bottom, Height = 24, ForeColor = Color.DarkBlue };
        private readonly Label m_status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private readonly Button m_next = new Button { Text = "Next" };
        private readonly Button m_accept = new Button { Text = "Accept" };
        private readonly Button m_back = new Button { Text = "Back" };
        private readonly Button m_cancel = new Button { Text = "Cancel" };
        private WorkflowSession m_session;

        public MainForm()
        {
            Text = "Host example - GPS receiver driver";
            ClientSize = new Size(900, 600);
            foreach (Type type in HostStartup.WorkflowTypes)
                m_workflowList.Items.Add(type.Name);
            m_workflowList.DoubleClick += (s, e) => { if (m_workflowList.SelectedItem != null) StartWorkflow((string)m_workflowList.SelectedItem); };
            m_buttons.Controls.AddRange(new Control[] { m_cancel, m_accept, m_next, m_back });
            m_next.Click += (s, e) => m_session?.Next();
            m_accept.Click += (s, e) => m_session?.Accept();
            m_back.Click += (s, e) => m_session?.Back();
            m_cancel.Click += (s, e) => m_session?.Cancel();
            var right = new Panel { Dock = DockStyle.Fill };
            right.Controls.AddRange(new Control[] { m_panel, m_title, m_buttons, m_wait, m_status });
            Controls.AddRange(new Control[] { right, m_workflowList });
            HostStartup.DriverDataChanged += (s, e) => Post(() => m_status.Text = HostStartup.DescribeDriverData());
            m_status.Text = HostStartup.DescribeDriverData();
        }

        /// <summary>The running workflow's session (null before one is started).</summary>
        public WorkflowSession Session => m_session;

        /// <summary>Raised when a session was started.</summary>
        public event EventHandler SessionStarted;

        /// <summary>Starts one of the driver's workflows in the window (the previous one is closed).</summary>
        public void StartWorkflow(string className)
        {
            m_session?.Dispose();
            m_session = new WorkflowSession(HostStartup.CreateWorkflow(className));
            HostStartup.PrintSession(m_session);
            m_session.PanelShown += (s, e) => Post(() => ShowPanel(e));
            m_session.WorkflowEnded += (s, e) => Post(() => { if (e.Depth == 0) ShowEnded(e); });
            m_session.WaitMessageChanged += (s, e) => Post(() => m_wait.Text = e.Wait?.ToString() ?? string.Empty);
            m_session.MessageShown += (s, e) => Post(() => ShowMessage(e.Message));
            m_session.ErrorOccurred += (s, e) => Post(() => m_wait.Text = "Error: " + e.GetException().Message);
            m_session.Start();
            SessionStarted?.Invoke(this, EventArgs.Empty);
        }

        private void Post(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        private void ShowEnded(WorkflowEventArgs e)
        {
            m_title.Text = HostStartup.Title(e.Workflow) + ": " + e.Result;
            m_panel.Controls.Clear();
            m_wait.Text = string.Empty;
        }

        private void ShowPanel(PanelEventArgs e)
        {
            m_title.Text = e.Workflow.WorkflowName + " - " + e.Task.TaskName;
            m_wait.Text = string.Empty;
            m_accept.Visible = e.Buttons.OkVisible;
            m_cancel.Visible = e.Buttons.CancelVisible;
            m_next.Text = e.Buttons.ActionText?.ToString() ?? "Next";
            m_cancel.Text = e.Buttons.CancelText?.ToString() ?? "Cancel";
            m_panel.SuspendLayout();
            m_panel.Controls.Clear();
            foreach (GCControl control in e.Panel.Controls.Where(c => c.VisibleInLayout))
                m_panel.Controls.Add(Render(control));
            m_panel.ResumeLayout();
        }

        /// <summary>One row of the panel: the control drawn with WinForms; user input goes back through the session.</summary>
        private Control Render(GCControl control)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            if (control.DisplayLabel.Length > 0)
                row.Controls.Add(new Label { Text = control.DisplayLabel, Width = 220 });
            string label = control.DisplayLabel;
            switch (control)
            {
                case GCEditableTextControl text:
                    var box = new TextBox { Text = text.DisplayValue, Width = 260, Enabled = text.Enabled, UseSystemPasswordChar = text.UsePasswordMask };
                    box.Leave += (s, e) => { if (box.Text != text.DisplayValue) m_session.SetValue(label, box.Text); };
                    row.Controls.Add(box);
                    control.Changed += (s, e) => Post(() => { if (!box.Focused) box.Text = text.DisplayValue; });
                    break;
                case GCComboBoxControl combo:
                    var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, Enabled = combo.Enabled };
                    void Fill()
                    {
                        list.Items.Clear();
                        foreach (INLFormattableSmartString item in combo.Items)
                            list.Items.Add(item.ToSmartString()?.ToString() ?? string.Empty);
                        list.SelectedIndex = combo.SelectedIndex;
                    }
                    Fill();
                    list.SelectionChangeCommitted += (s, e) => m_session.Pick(label, list.SelectedIndex + 1);
                    row.Controls.Add(list);
                    control.Changed += (s, e) => Post(Fill);
                    break;
                case GCButtonGroupControl group:
                    foreach (string buttonText in group.ButtonTexts)
                    {
                        var button = new Button { Text = buttonText, AutoSize = true, Enabled = group.Enabled };
                        button.Click += (s, e) => m_session.Press(buttonText);
                        row.Controls.Add(button);
                    }
                    break;
                case GCCheckBoxGroupControl checks:
                    int index = 0;
                    foreach (string text in checks.CheckBoxTexts)
                    {
                        var box2 = new CheckBox { Text = text, Checked = checks.IsChecked(index++), AutoSize = true, Enabled = checks.Enabled };
                        box2.Click += (s, e) => m_session.SetChecked(text, box2.Checked);
                        row.Controls.Add(box2);
                    }
                    break;
                case GCCompoundControl compound:
                    foreach (GCControl part in compound.Left.Concat(compound.Right))
                        row.Controls.Add(Render(part));
                    break;
                case GCTiltBubbleControl bubble:
                    var drawing = new Panel { Size = new Size(120, 120) };
                    drawing.Paint += (s, e) => DrawBubble(e.Graphics, bubble);
                    row.Controls.Add(drawing);
                    control.Changed += (s, e) => Post(drawing.Invalidate);
                    break;
                case GCSoftPanelControl softPanel:
                    var screen = new Label { Font = new Font(FontFamily.GenericMonospace, 10), AutoSize = true, BorderStyle = BorderStyle.FixedSingle, Text = SoftPanelText(softPanel) };
                    row.Controls.Add(screen);
                    control.Changed += (s, e) => Post(() => screen.Text = SoftPanelText(softPanel));
                    break;
                case GCBitmapButtonControl bitmapButton:
                    var kindButton = new Button { Text = bitmapButton.Kind.ToString(), AutoSize = true };
                    kindButton.Click += (s, e) => m_session.Press(bitmapButton.Kind.ToString());
                    row.Controls.Add(kindButton);
                    break;
                default:
                    var value = new Label { Text = control.DisplayValue, AutoSize = true, MaximumSize = new Size(560, 0), BorderStyle = control is GCBitmapControl ? BorderStyle.FixedSingle : BorderStyle.None };
                    row.Controls.Add(value);
                    control.Changed += (s, e) => Post(() => value.Text = control.DisplayValue);
                    break;
            }
            return row;
        }

        /// <summary>The receiver's 4 x 40 panel text, a line each.</summary>
        private static string SoftPanelText(GCSoftPanelControl softPanel) =>
            string.Join(Environment.NewLine, Enumerable.Range(0, (softPanel.Image.Length + 39) / 40)
                .Select(i => softPanel.Image.Substring(i * 40, Math.Min(40, softPanel.Image.Length - i * 40))));

        /// <summary>The bubble: a circle for 2 degrees of tilt and a dot where the tilt puts the bubble.</summary>
        private static void DrawBubble(Graphics g, GCTiltBubbleControl bubble)
        {
            g.DrawEllipse(Pens.Black, 10, 10, 100, 100);
            g.DrawEllipse(Pens.Gray, 45, 45, 30, 30);
            if (bubble.TiltX == null || bubble.TiltY == null)
                return;
            double scale = 50 / (2 * Math.PI / 180);
            float x = 60 + (float)Math.Max(-50, Math.Min(50, bubble.TiltY.Value * scale));
            float y = 60 - (float)Math.Max(-50, Math.Min(50, bubble.TiltX.Value * scale));
            g.FillEllipse(Brushes.Green, x - 8, y - 8, 16, 16);
        }

        /// <summary>False when an actions file answers the messages: they are then shown in the window only.</summary>
        public bool ShowDialogs { get; set; } = true;

        private void ShowMessage(PendingMessage message)
        {
            if (!ShowDialogs)
            {
                m_wait.Text = message.Type + ": " + message;
                return;
            }
            if (message.Choices.Count == 0)
            {
                MessageBox.Show(this, message.Text.ToString(), message.Type.ToString());
                m_session.AnswerMessage();
                return;
            }
            using (var dialog = new Form { Text = message.Text.ToString(), ClientSize = new Size(320, 40 + 32 * message.Choices.Count), StartPosition = FormStartPosition.CenterParent })
            {
                string chosen = null;
                int y = 8;
                foreach (NLSmartString choice in message.Choices)
                {
                    var button = new Button { Text = choice.ToString(), Bounds = new Rectangle(8, y, 300, 28) };
                    button.Click += (s, e) => { chosen = button.Text; dialog.Close(); };
                    dialog.Controls.Add(button);
                    y += 32;
                }
                dialog.ShowDialog(this);
                m_session.AnswerMessage(chosen);
            }
        }
    }
}
