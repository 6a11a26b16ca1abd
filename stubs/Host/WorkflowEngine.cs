// Stand-in for the host application's workflow engine, written from the driver's calls; not the
// host's own code. A WorkflowSession runs one top-level workflow on an engine thread with no window:
// tests drive it directly, the host example renders it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Map;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Framework.Workflow
{
    public enum WorkflowResult { Running, Accepted, Cancelled }

    /// <summary>A message box (or a choice among Choices) waiting for the user's answer.</summary>
    public sealed class PendingMessage
    {
        internal PendingMessage(NLSmartString text, MessageBoxType type, NLSmartString[] choices)
        {
            Text = text;
            Type = type;
            Choices = choices;
        }

        public NLSmartString Text { get; }
        public MessageBoxType Type { get; }
        /// <summary>The labels to choose from; empty for a plain message.</summary>
        public IReadOnlyList<NLSmartString> Choices { get; }
        internal int? Answer { get; set; }

        public override string ToString() =>
            Type + ": " + Text + (Choices.Count == 0 ? string.Empty : " [" + string.Join(" | ", Choices) + "]");
    }

    /// <summary>The wait message of a running command.</summary>
    public sealed class CommandWait
    {
        internal CommandWait(AsynchronousCommand command)
        {
            Command = command;
            Message = command.InitMsg;
        }

        public AsynchronousCommand Command { get; }
        public NLSmartString Message { get; internal set; }
        /// <summary>The text of the button that cancels the command (null: Cancel).</summary>
        public NLSmartString CancelText { get; internal set; }
        public bool CanCancel => Command.IsCancelEnabled && !Command.HideCancelButton;

        public override string ToString() => Message?.ToString() ?? string.Empty;
    }

    public sealed class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(IWorkflow workflow, int depth, WorkflowResult result)
        {
            Workflow = workflow;
            Depth = depth;
            Result = result;
        }

        public IWorkflow Workflow { get; }
        /// <summary>0 for the session's workflow, 1 for a sub-workflow it runs, ...</summary>
        public int Depth { get; }
        public WorkflowResult Result { get; }
        /// <summary>The workflow's name (a stand-in host workflow names its id).</summary>
        public string Name => Workflow.ToString();
    }

    public sealed class PanelEventArgs : EventArgs
    {
        internal PanelEventArgs(PanelBasedWorkflow workflow, WorkflowPanelTask task, GCExpandablePanel panel, Buttons buttons)
        {
            Workflow = workflow;
            Task = task;
            Panel = panel;
            Buttons = buttons;
        }

        public PanelBasedWorkflow Workflow { get; }
        public WorkflowPanelTask Task { get; }
        public GCExpandablePanel Panel { get; }
        public Buttons Buttons { get; }
    }

    public sealed class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(PendingMessage message)
        {
            Message = message;
        }

        public PendingMessage Message { get; }
    }

    public sealed class WaitEventArgs : EventArgs
    {
        internal WaitEventArgs(CommandWait wait)
        {
            Wait = wait;
        }

        /// <summary>The command now waited for, or null when none runs any more.</summary>
        public CommandWait Wait { get; }
    }

    /// <summary>
    /// Runs a workflow (and the sub-workflows, commands and message boxes it opens) without a window.
    /// <para>Threads: one engine thread runs every task callback, OnStart/OnFinish, panel creation, message
    /// boxes and the modal loops of commands and sub-workflows; OnExecute runs on worker threads. Actions
    /// may be posted from any thread; they are queued and applied in order on the engine thread, to the
    /// innermost (sub-)workflow, and an action that does not apply is reported as an error. Events are
    /// raised on the engine thread. The engine thread also pumps WinForms messages, so WinForms timers the
    /// driver starts there tick when a display is present.</para>
    /// <para>How a workflow runs: it starts at its initial task. A task runs its pre-command, builds its panel
    /// (OnCreatePanel) and then runs the pre-command's callback. Next: OnValidateData (a message stops it
    /// and is shown), the post-commands in order (a failed one stays), OnAction (false = stay; it reads
    /// what the commands did); a PostCommandOnly task has no panel and runs its commands as soon as it is reached. Then the first
    /// link from the task whose condition holds leads on; failing that, a final task whose condition
    /// holds ends the workflow: the final command runs, then OnWorkflowAccept. A hidden task is passed by.
    /// Back returns to the previous task with a panel; Cancel calls OnWorkflowCancel. OnDestroyPanel
    /// runs when a panel is left.</para>
    /// <para>One session runs at a time; dispose it before starting the next.</para>
    /// </summary>
    public sealed class WorkflowSession : IDisposable
    {
        private static readonly object s_lock = new object();
        private static WorkflowSession s_active;

        private readonly EngineDispatcher m_dispatcher;
        private readonly object m_lock = new object();
        private readonly List<WorkflowRun> m_runs = new List<WorkflowRun>();
        private readonly List<CommandWait> m_waits = new List<CommandWait>();
        private readonly List<PendingMessage> m_messages = new List<PendingMessage>();
        private readonly List<Exception> m_errors = new List<Exception>();
        private WorkflowResult m_result = WorkflowResult.Running;

        /// <summary>Prepares a session for the workflow; <see cref="Start"/> runs it, after the caller has subscribed to the events.</summary>
        public WorkflowSession(IWorkflow workflow)
        {
            lock (s_lock)
            {
                if (s_active != null)
                    throw new InvalidOperationException("A workflow session is running; dispose it first.");
                s_active = this;
            }
            Workflow = workflow;
            m_dispatcher = new EngineDispatcher(ReportError);
        }

        /// <summary>Starts running the workflow on a new engine thread.</summary>
        public void Start()
        {
            m_dispatcher.Post(() => StartRun(Workflow));
            m_dispatcher.Start();
        }

        /// <summary>Raised when the workflow or a sub-workflow starts.</summary>
        public event EventHandler<WorkflowEventArgs> WorkflowStarted;
        /// <summary>Raised when the workflow or a sub-workflow ends (Result: accepted or cancelled).</summary>
        public event EventHandler<WorkflowEventArgs> WorkflowEnded;
        /// <summary>Raised when a panel is shown, shown again (back from a sub-workflow) or refreshed.</summary>
        public event EventHandler<PanelEventArgs> PanelShown;
        public event EventHandler<MessageEventArgs> MessageShown;
        public event EventHandler<MessageEventArgs> MessageClosed;
        public event EventHandler<WaitEventArgs> WaitMessageChanged;
        /// <summary>An action that did not apply, or an exception from the driver's code.</summary>
        public event EventHandler<System.IO.ErrorEventArgs> ErrorOccurred;

        public IWorkflow Workflow { get; }
        public IGCUIFactory UIFactory { get; } = new GCUIFactory();
        /// <summary>What the current map task last drew (UpdatePlanObjects).</summary>
        public MapTemporaryDB MapObjects { get; internal set; } = new MapTemporaryDB();

        public WorkflowResult Result
        {
            get { lock (m_lock) return m_result; }
        }

        public bool HasEnded => Result != WorkflowResult.Running;
        /// <summary>The innermost running workflow, or null.</summary>
        public PanelBasedWorkflow CurrentWorkflow => TopRun?.Flow;
        public WorkflowPanelTask CurrentTask => TopRun?.Task;
        /// <summary>The panel shown now, or null (no panel: a command is running, the workflow ended...).</summary>
        public GCExpandablePanel CurrentPanel => TopRun?.Panel;
        public Buttons CurrentButtons => TopRun?.Panel == null ? null : TopRun.Buttons;
        /// <summary>The title of the group of tasks (wizard) the current task belongs to, or null.</summary>
        public NLSmartString CurrentWizard => TopRun?.Wizard;

        /// <summary>The message waiting for an answer, or null.</summary>
        public PendingMessage Message
        {
            get { lock (m_lock) return m_messages.LastOrDefault(); }
        }

        /// <summary>The wait message of the running command, or null.</summary>
        public CommandWait Wait
        {
            get { lock (m_lock) return m_waits.LastOrDefault(); }
        }

        internal static WorkflowSession Active
        {
            get { lock (s_lock) return s_active; }
        }

        private WorkflowRun TopRun
        {
            get { lock (m_lock) return m_runs.LastOrDefault(); }
        }

        /// <summary>Next (OK) on the current task.</summary>
        public void Next() => ActOnPanel("go next", run => run.Next());

        /// <summary>Accept: Next on a final task, which ends the workflow.</summary>
        public void Accept() => ActOnPanel("accept", run => run.Next());

        public void Back() => ActOnPanel("go back", run => run.Back());

        /// <summary>Cancels the running command if there is one, else the current (sub-)workflow.</summary>
        public void Cancel() => Post(() =>
        {
            CheckNoMessage("cancel");
            CommandWait wait = Wait;
            if (wait != null)
                CancelCommand(wait);
            else
                (TopRun ?? throw new InvalidOperationException("cannot cancel: no workflow is running")).Cancel();
        });

        /// <summary>Types the text into the text field with this label, or picks the item showing this text in the list with this label.</summary>
        public void SetValue(string label, string value) => ActOnPanel("set " + label, run =>
        {
            switch (run.FindControl(label))
            {
                case GCEditableTextControl text:
                    text.UserEdit(value);
                    break;
                case GCComboBoxControl combo:
                    if (!combo.UserSelect(value))
                        throw new InvalidOperationException("'" + label + "' has no item '" + value + "'");
                    break;
                default:
                    throw new InvalidOperationException("no text field or list labelled '" + label + "'");
            }
        });

        /// <summary>Picks the item in this row (1-based) of the list with this label (items may show the same text).</summary>
        public void Pick(string label, int row) => ActOnPanel("pick " + label, run =>
        {
            if (!(run.FindControl(label) is GCComboBoxControl combo) || !combo.UserSelectIndex(row - 1))
                throw new InvalidOperationException("'" + label + "' is no list with a row " + row);
        });

        /// <summary>Clicks the check box showing this text until it shows the state.</summary>
        public void SetChecked(string text, bool isChecked) => ActOnPanel("check " + text, run =>
        {
            if (!run.Panel.AllControls().OfType<GCCheckBoxGroupControl>().Any(c => c.UserSetChecked(text, isChecked)))
                throw new InvalidOperationException("no check box '" + text + "'");
        });

        /// <summary>
        /// Presses a button by its text: the cancel button of the running command (Cancel or the text the
        /// command gave it), else a button of the panel: a button group's button, a bitmap button by its
        /// kind (Search, Info, ...) or a key of the soft panel (SoftPanelKey_Enter or Enter).
        /// </summary>
        public void Press(string buttonText) => Post(() =>
        {
            CheckNoMessage("press " + buttonText);
            CommandWait wait = Wait;
            if (wait != null)
            {
                if (!Same(buttonText, wait.CancelText?.ToString() ?? "Cancel"))
                    throw new InvalidOperationException("cannot press " + buttonText + ": a command is running");
                CancelCommand(wait);
                return;
            }
            if (!PanelRun("press " + buttonText).Press(buttonText))
                throw new InvalidOperationException("no button '" + buttonText + "'");
        });

        /// <summary>Answers the pending message; for a choice, names the chosen label (null chooses nothing).</summary>
        public void AnswerMessage(string choice = null) => Post(() =>
        {
            PendingMessage message = Message ?? throw new InvalidOperationException("no message is waiting for an answer");
            int index = message.Choices.Count == 0 ? 0 : choice == null ? -1 :
                message.Choices.ToList().FindIndex(c => Same(c.ToString(), choice));
            if (choice != null && index < 0)
                throw new InvalidOperationException("the message offers no choice '" + choice + "'");
            message.Answer = index;
        });

        /// <summary>Taps (or taps and holds) the map of the current map task at a plane location.</summary>
        public void TapMap(NLLocation location, bool hold = false) => ActOnPanel("tap the map", run =>
        {
            var task = run.Task as MapBasedWorkflowTask ?? throw new InvalidOperationException("the current task shows no map");
            bool handled = false;
            if (hold)
                task.OnTapAndHold(location);
            else
                task.OnNewMapPosition(location, ref handled);
        });

        /// <summary>Runs an action on the engine thread (for a renderer: the controls' User* methods).</summary>
        public void Post(Action action) => m_dispatcher.Post(action);

        /// <summary>
        /// Waits until the engine waits for the user (no queued action, no command executing) and returns
        /// true, or false after the timeout. Throws the errors reported since the last call (call it from
        /// another thread than the engine's).
        /// </summary>
        public bool WaitIdle(int timeoutMilliseconds)
        {
            bool idle = m_dispatcher.WaitIdle(timeoutMilliseconds);
            Exception[] errors;
            lock (m_lock)
            {
                errors = m_errors.ToArray();
                m_errors.Clear();
            }
            if (errors.Length > 0)
                throw new AggregateException("The workflow session reported errors.", errors);
            return idle;
        }

        /// <summary>Stops the engine thread; the session's workflow is left where it is.</summary>
        public void Dispose()
        {
            m_dispatcher.Stop();
            lock (s_lock)
                if (s_active == this)
                    s_active = null;
        }

        internal static WorkflowSession RequireActive() =>
            Active ?? throw new InvalidOperationException("No workflow session is running.");

        internal MessageBoxResultType ShowMessage(NLSmartString text, MessageBoxType type)
        {
            Ask(new PendingMessage(text, type, new NLSmartString[0]));
            return MessageBoxResultType.OK;
        }

        /// <summary>The index of the label the user chose, or -1.</summary>
        internal int ShowChoice(NLSmartString[] labels) => Ask(new PendingMessage(SCS900Strings.Btn_Select, MessageBoxType.OK, labels));

        /// <summary>Runs a command modally; returns its IsSuccess.</summary>
        internal bool RunCommand(WorkflowCommand command)
        {
            if (!m_dispatcher.IsEngineThread)
                return m_dispatcher.Invoke(() => RunCommand(command));
            var asynchronous = (AsynchronousCommand)command;
            var wait = new CommandWait(asynchronous);
            asynchronous.IsCancelled = false;
            asynchronous.IsSuccess = false;
            lock (m_lock) m_waits.Add(wait);
            Raise(WaitMessageChanged, new WaitEventArgs(wait));
            try
            {
                if (!asynchronous.OnStart())
                    return false;
                bool executed = false, done = false;
                m_dispatcher.RunWorker(() => executed = asynchronous.OnExecute(), () => done = true);
                m_dispatcher.RunUntil(() => done);
                asynchronous.IsSuccess = executed && !asynchronous.IsCancelled;
                asynchronous.IsSuccess = asynchronous.OnFinish() && asynchronous.IsSuccess;
                return asynchronous.IsSuccess;
            }
            finally
            {
                lock (m_lock) m_waits.Remove(wait);
                Raise(WaitMessageChanged, new WaitEventArgs(Wait));
            }
        }

        /// <summary>Runs a sub-workflow modally; true when it was accepted.</summary>
        internal bool ExecuteWorkflow(IWorkflow workflow)
        {
            if (!m_dispatcher.IsEngineThread)
                return m_dispatcher.Invoke(() => ExecuteWorkflow(workflow));
            WorkflowRun run = StartRun(workflow);
            m_dispatcher.RunUntil(() => run.HasEnded);
            return run.Accepted;
        }

        internal void UpdateWaitMessage(AsynchronousCommand command, NLSmartString message, NLSmartString cancelText)
        {
            CommandWait wait;
            lock (m_lock)
            {
                wait = m_waits.FirstOrDefault(w => w.Command == command);
                if (wait == null)
                    return;
                wait.Message = message;
                wait.CancelText = cancelText ?? wait.CancelText;
            }
            Raise(WaitMessageChanged, new WaitEventArgs(wait));
        }

        internal void RefreshPanel(WorkflowPanelTask task) => OnEngine(() =>
        {
            WorkflowRun run = TopRun;
            if (run != null && run.Task == task && run.Panel != null)
                OnPanelShown(run);
        });

        internal void OnPanelShown(WorkflowRun run) =>
            Raise(PanelShown, new PanelEventArgs(run.Flow, run.Task, run.Panel, run.Buttons));

        internal void OnRunEnded(WorkflowRun run)
        {
            WorkflowRun parent;
            var result = run.Accepted ? WorkflowResult.Accepted : WorkflowResult.Cancelled;
            lock (m_lock)
            {
                m_runs.Remove(run);
                parent = m_runs.LastOrDefault();
                if (run.Depth == 0)
                    m_result = result;
            }
            Raise(WorkflowEnded, new WorkflowEventArgs(run.Workflow, run.Depth, result));
            if (parent?.Panel != null)
                OnPanelShown(parent);
        }

        private WorkflowRun StartRun(IWorkflow workflow)
        {
            WorkflowRun run;
            lock (m_lock)
            {
                run = new WorkflowRun(this, workflow, m_runs.Count);
                m_runs.Add(run);
            }
            Raise(WorkflowStarted, new WorkflowEventArgs(workflow, run.Depth, WorkflowResult.Running));
            run.Start();
            return run;
        }

        private int Ask(PendingMessage message)
        {
            if (!m_dispatcher.IsEngineThread)
                return m_dispatcher.Invoke(() => Ask(message));
            lock (m_lock) m_messages.Add(message);
            Raise(MessageShown, new MessageEventArgs(message));
            try
            {
                m_dispatcher.RunUntil(() => message.Answer.HasValue);
                return message.Answer.Value;
            }
            finally
            {
                lock (m_lock) m_messages.Remove(message);
                Raise(MessageClosed, new MessageEventArgs(message));
            }
        }

        private void CancelCommand(CommandWait wait)
        {
            if (!wait.Command.IsCancelEnabled)
                throw new InvalidOperationException("the running command cannot be cancelled");
            wait.Command.IsCancelled = true;
            wait.Command.OnCancel();
        }

        private void ActOnPanel(string action, Action<WorkflowRun> apply) => Post(() => apply(PanelRun(action)));

        private WorkflowRun PanelRun(string action)
        {
            CheckNoMessage(action);
            if (Wait != null)
                throw new InvalidOperationException("cannot " + action + ": a command is running");
            WorkflowRun run = TopRun;
            if (run?.Panel == null)
                throw new InvalidOperationException("cannot " + action + ": no panel is shown");
            return run;
        }

        private void CheckNoMessage(string action)
        {
            if (Message != null)
                throw new InvalidOperationException("cannot " + action + ": a message is waiting for an answer");
        }

        private void OnEngine(Action action)
        {
            if (m_dispatcher.IsEngineThread)
                action();
            else
                Post(action);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs => OnEngine(() =>
        {
            try
            {
                handler?.Invoke(this, args);
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        });

        private void ReportError(Exception error)
        {
            lock (m_lock) m_errors.Add(error);
            ErrorOccurred?.Invoke(this, new System.IO.ErrorEventArgs(error));
        }

        internal static bool Same(string a, string b) =>
            string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>One run of a workflow: its current task, panel and the way back.</summary>
    internal sealed class WorkflowRun
    {
        private readonly WorkflowSession m_session;
        private readonly Stack<WorkflowPanelTask> m_history = new Stack<WorkflowPanelTask>();

        public WorkflowRun(WorkflowSession session, IWorkflow workflow, int depth)
        {
            m_session = session;
            Workflow = workflow;
            Depth = depth;
        }

        public IWorkflow Workflow { get; }
        public PanelBasedWorkflow Flow => Workflow as PanelBasedWorkflow;
        public int Depth { get; }
        public WorkflowPanelTask Task { get; private set; }
        public GCExpandablePanel Panel { get; private set; }
        public bool HasEnded { get; private set; }
        public bool Accepted { get; private set; }

        public NLSmartString Wizard => Flow?.Wizards.FirstOrDefault(w => Array.IndexOf(w.Value, Task) >= 0).Key;

        public Buttons Buttons => new Buttons
        {
            OkVisible = Flow.Buttons.OkVisible,
            CancelVisible = Flow.Buttons.CancelVisible,
            ActionText = Task.Buttons.ActionText ?? Flow.Buttons.ActionText ??
                NLSmartString.FromFixedText(Flow.Finals.Any(f => f.From == Task) ? "Accept" : "Next"),
            CancelText = Task.Buttons.CancelText ?? Flow.Buttons.CancelText ?? NLSmartString.FromFixedText("Cancel")
        };

        /// <summary>Starts at the initial task; a stand-in host workflow (not a PanelBasedWorkflow) ends at once.</summary>
        public void Start()
        {
            if (Flow == null || !Flow.OnInit())
                End(false);
            else
                Enter(Flow.InitialTask ?? throw new InvalidOperationException(Flow + " has no initial task"));
        }

        public void Next()
        {
            WorkflowPanelTask task = Task;
            if (!task.PostCommandOnly && !task.OnValidateData(out NLSmartString error))
            {
                if (!NLSmartString.IsNullOrEmpty(error))
                    task.ShowErrorMessage(error);
                return;
            }
            Complete(task);
        }

        public void Back()
        {
            WorkflowPanelTask previous = m_history.FirstOrDefault(t => !t.PostCommandOnly && !Flow.HiddenTasks.Contains(t))
                ?? throw new InvalidOperationException("there is no task to go back to");
            while (m_history.Pop() != previous) { }
            Leave();
            Enter(previous);
        }

        public void Cancel()
        {
            if (!Flow.OnWorkflowCancel())
                return;
            Leave();
            End(false);
        }

        public GCControl FindControl(string label) =>
            Panel.AllControls().FirstOrDefault(c => (c is GCEditableTextControl || c is GCComboBoxControl) && WorkflowSession.Same(c.DisplayLabel, label));

        public bool Press(string text)
        {
            foreach (GCControl control in Panel.AllControls().Concat(Panel.AllControls().OfType<GCEditableTextControl>().Select(c => c.BitmapButton))
                         .Concat(Panel.AllControls().OfType<GCComboBoxControl>().Select(c => c.BitmapButton)))
            {
                switch (control)
                {
                    case GCButtonGroupControl group when group.UserPress(text):
                        return true;
                    case GCBitmapButtonControl button when WorkflowSession.Same(button.Kind.ToString(), text):
                        button.UserClick();
                        return true;
                    case GCSoftPanelControl softPanel:
                        foreach (SoftPanelButtonPressedArgs.SoftPanelKeys key in Enum.GetValues(typeof(SoftPanelButtonPressedArgs.SoftPanelKeys)))
                        {
                            if (WorkflowSession.Same(key.ToString(), text) || WorkflowSession.Same(key.ToString(), "SoftPanelKey_" + text))
                            {
                                softPanel.UserPress(key);
                                return true;
                            }
                        }
                        break;
                }
            }
            return false;
        }

        private void Enter(WorkflowPanelTask task)
        {
            Task = task;
            if (Flow.HiddenTasks.Contains(task) && TryAdvance(task))
                return;
            if (task.PreCommand != null)
                m_session.RunCommand(task.PreCommand);
            if (task.PostCommandOnly)
                Complete(task);
            else
                ShowPanel(task);
        }

        private void ShowPanel(WorkflowPanelTask task)
        {
            Panel = new GCExpandablePanel();
            task.OnCreatePanel(Panel, m_session.UIFactory);
            task.PreCommandDone?.Invoke();
            m_session.OnPanelShown(this);
        }

        private void Complete(WorkflowPanelTask task)
        {
            foreach (WorkflowCommand command in task.PostCommands)
            {
                if (!m_session.RunCommand(command))
                {
                    StayOn(task);
                    return;
                }
            }
            // OnAction comes after the commands: the driver's tasks read their commands' results there
            // (a connect command sets the flag OnAction returns).
            if (!task.PostCommandOnly && !task.OnAction())
            {
                StayOn(task);
                return;
            }
            if (!TryAdvance(task))
                StayOn(task);
        }

        private void StayOn(WorkflowPanelTask task)
        {
            if (!HasEnded && Task == task && Panel == null)
                ShowPanel(task);
        }

        private bool TryAdvance(WorkflowPanelTask task)
        {
            TaskLink link = Flow.Links.FirstOrDefault(l => l.From == task && l.Holds);
            if (link != null)
            {
                Leave();
                m_history.Push(task);
                Enter(link.To);
                return true;
            }
            return Flow.Finals.Any(f => f.From == task && f.Holds) && Finish(task);
        }

        private bool Finish(WorkflowPanelTask task)
        {
            WorkflowCommand command = Flow.OnCreateFinalCommand(task);
            if (command != null && !m_session.RunCommand(command))
                return false;
            if (!Flow.OnWorkflowAccept())
                return false;
            Leave();
            End(true);
            return true;
        }

        private void Leave()
        {
            if (Panel == null)
                return;
            Panel = null;
            Task.OnDestroyPanel();
        }

        private void End(bool accepted)
        {
            HasEnded = true;
            Accepted = accepted;
            m_session.OnRunEnded(this);
        }
    }

    /// <summary>
    /// The engine thread: a queue of actions run in order, nested loops for modal operations, worker
    /// threads for OnExecute, and the idle state (the engine waits and no worker executes).
    /// </summary>
    internal sealed class EngineDispatcher
    {
        private const int PumpIntervalMilliseconds = 20;
        [ThreadStatic] private static bool t_isWorker;

        private readonly Queue<Action> m_queue = new Queue<Action>();
        private readonly object m_lock = new object();
        private readonly Action<Exception> m_onError;
        private readonly Thread m_thread;
        private int m_busyWorkers;
        private int m_depth;
        private bool m_waiting;
        private bool m_stopping;
        private bool m_pumpWindows = true;

        public EngineDispatcher(Action<Exception> onError)
        {
            m_onError = onError;
            // A first pump gives the thread its window message queue, which a timer started on it needs.
            m_thread = new Thread(() => { PumpWindows(); RunUntil(() => false); }) { IsBackground = true, Name = "workflow engine" };
            m_thread.SetApartmentState(ApartmentState.STA);
        }

        public bool IsEngineThread => Thread.CurrentThread == m_thread;

        public void Start() => m_thread.Start();

        public void Post(Action action)
        {
            lock (m_lock)
            {
                m_queue.Enqueue(action);
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>Runs queued actions on the engine thread until done() holds (a modal loop when nested).</summary>
        public void RunUntil(Func<bool> done)
        {
            m_depth++;
            try
            {
                while (!done())
                {
                    Action action = null;
                    lock (m_lock)
                    {
                        if (m_stopping)
                        {
                            if (m_depth > 1)
                                throw new OperationCanceledException("The workflow session was closed.");
                            return;
                        }
                        if (m_queue.Count == 0)
                        {
                            m_waiting = true;
                            Monitor.PulseAll(m_lock);
                            Monitor.Wait(m_lock, PumpIntervalMilliseconds);
                            m_waiting = false;
                        }
                        if (m_queue.Count > 0)
                            action = m_queue.Dequeue();
                    }
                    if (action != null)
                        Execute(action);
                    else
                        PumpWindows();
                }
            }
            finally
            {
                m_depth--;
            }
        }

        /// <summary>Runs the work on a worker thread; onDone is queued for the engine thread when it ends.</summary>
        public void RunWorker(Action work, Action onDone)
        {
            lock (m_lock) m_busyWorkers++;
            new Thread(() =>
            {
                t_isWorker = true;
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    m_onError(e);
                }
                finally
                {
                    lock (m_lock)
                    {
                        m_queue.Enqueue(onDone);
                        m_busyWorkers--;
                        Monitor.PulseAll(m_lock);
                    }
                }
            }) { IsBackground = true, Name = "workflow command" }.Start();
        }

        /// <summary>Runs the function on the engine thread and waits for it (a waiting worker is not busy).</summary>
        public T Invoke<T>(Func<T> function)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            bool done = false;
            bool worker = t_isWorker;
            lock (m_lock)
            {
                if (worker)
                    m_busyWorkers--;
                m_queue.Enqueue(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        lock (m_lock)
                        {
                            if (worker)
                                m_busyWorkers++;
                            done = true;
                            Monitor.PulseAll(m_lock);
                        }
                    }
                });
                Monitor.PulseAll(m_lock);
                while (!done)
                {
                    if (m_stopping)
                        throw new OperationCanceledException("The workflow session was closed.");
                    Monitor.Wait(m_lock);
                }
            }
            error?.Throw();
            return result;
        }

        public bool WaitIdle(int timeoutMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            lock (m_lock)
            {
                while (!(m_waiting && m_queue.Count == 0 && m_busyWorkers == 0))
                {
                    int left = timeoutMilliseconds - (int)watch.ElapsedMilliseconds;
                    if (left <= 0 || m_stopping)
                        return false;
                    Monitor.Wait(m_lock, left);
                }
                return true;
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                m_stopping = true;
                Monitor.PulseAll(m_lock);
            }
            if (!IsEngineThread)
                m_thread.Join(2000);
        }

        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (!m_stopping)
                    m_onError(e);
            }
        }

        /// <summary>Lets WinForms timers started on the engine thread tick; without a display there are none.</summary>
        private void PumpWindows()
        {
            if (!m_pumpWindows)
                return;
            try
            {
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception)
            {
                m_pumpWindows = false;
            }
        }
    }
}
