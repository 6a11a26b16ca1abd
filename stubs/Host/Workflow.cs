// Stand-in for the host application's workflow framework: parameters, workflows, panel tasks and
// commands. Written from the driver's calls; not the host's own code. The engine that runs them
// (WorkflowSession) is in WorkflowEngine.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Map;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Framework.Workflow
{
    public delegate bool ConditionChecker();

    /// <summary>A host task the driver hands a location or a point to (a pick filter).</summary>
    public delegate bool ExternalTask(object target);

    public enum ParamKind { Int, Double, Bool, String }

    /// <summary>
    /// A named workflow parameter. Its value lasts for the host's run (static groups such as
    /// ConnectGPSArgs); until set it is not valid. Every accessor works on every kind: values are
    /// converted, text is parsed (a trailing unit is ignored). An unset parameter reads as 0, false,
    /// empty text, or -9.99e27 for a double (the host's missing value, which the driver tests for).
    /// </summary>
    public class Param
    {
        public const double MissingValue = -9.99e27;
        private static readonly List<Param> s_all = new List<Param>();
        private object m_value;

        public Param(ParamKind kind, string unit = null, [CallerMemberName] string name = null)
        {
            Kind = kind;
            Unit = unit;
            Name = name;
            lock (s_all) s_all.Add(this);
        }

        public string Name { get; }
        public ParamKind Kind { get; }
        /// <summary>Unit shown by ValueWithUnit for a double ("m"), or null.</summary>
        public string Unit { get; }

        public bool IsValid => Current != null;

        public int IntValue
        {
            get
            {
                switch (Current)
                {
                    case null: return 0;
                    case int i: return i;
                    case double d: return (int)Math.Round(d);
                    case bool b: return b ? 1 : 0;
                    default: return TryParseDouble(Current.ToString(), out double v) ? (int)Math.Round(v) : 0;
                }
            }
        }

        public double DoubleValue
        {
            get
            {
                switch (Current)
                {
                    case null: return MissingValue;
                    case int i: return i;
                    case double d: return d;
                    case bool b: return b ? 1 : 0;
                    default: return TryParseDouble(Current.ToString(), out double v) ? v : MissingValue;
                }
            }
        }

        public bool BoolValue
        {
            get
            {
                object value = Current;
                return value is bool b ? b : value != null && TryParseBool(value.ToString(), out bool p) && p;
            }
        }

        public string StringValue => Value.ToString();

        /// <summary>The value as text; the very string instance that was set for a text parameter.</summary>
        public NLSmartString Value
        {
            get
            {
                switch (Current)
                {
                    case null: return NLSmartString.Empty;
                    case int i: return NLSmartString.From(i);
                    case double d: return NLSmartString.FromFixedText(d.ToString("R", CultureInfo.InvariantCulture));
                    case bool b: return NLSmartString.FromFixedText(b ? "True" : "False");
                    default: return (NLSmartString)Current;
                }
            }
        }

        public NLSmartString ValueWithUnit
        {
            get
            {
                object value = Current;
                if (!(value is double d))
                    return Value;
                string text = d.ToString("0.000", CultureInfo.InvariantCulture);
                return NLSmartString.FromFixedText(Unit == null ? text : text + " " + Unit);
            }
        }

        private object Current
        {
            get { lock (this) return m_value; }
        }

        /// <summary>Sets the value (int, double, bool, string or NLSmartString), converted to the kind;
        /// null, or text that does not convert, leaves the parameter not valid. The host sets its own
        /// Params too (the host example, when it stands in for a finished receiver setup).</summary>
        public void Set(object value)
        {
            object converted = value == null ? null : Convert(value);
            lock (this) m_value = converted;
        }

        internal void Reset() => Set(null);

        /// <summary>Returns every parameter of every group to its initial (not valid) state.</summary>
        public static void ResetAll()
        {
            lock (s_all)
                foreach (Param param in s_all)
                    param.Reset();
        }

        public override string ToString() => Name + " = " + (IsValid ? ValueWithUnit.ToString() : "(not set)");

        private object Convert(object value)
        {
            string text = value is string || value is NLSmartString ? value.ToString() : null;
            switch (Kind)
            {
                case ParamKind.Int:
                    if (text != null)
                        return TryParseDouble(text, out double n) ? (object)(int)Math.Round(n) : null;
                    return value is double d ? (int)Math.Round(d) : value is bool b ? (b ? 1 : 0) : (int)value;
                case ParamKind.Double:
                    if (text != null)
                        return TryParseDouble(text, out double n) ? (object)n : null;
                    return value is bool bd ? (bd ? 1.0 : 0.0) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case ParamKind.Bool:
                    if (text != null)
                        return TryParseBool(text, out bool p) ? (object)p : null;
                    return value is bool bb ? bb : System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
                default:
                    if (value is NLSmartString s)
                        return s;
                    if (value is double ds)
                        return NLSmartString.FromFixedText(ds.ToString("R", CultureInfo.InvariantCulture));
                    return NLSmartString.FromFixedText(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private bool TryParseDouble(string text, out double value)
        {
            text = text.Trim();
            if (Unit != null && text.EndsWith(Unit, StringComparison.Ordinal))
                text = text.Substring(0, text.Length - Unit.Length).Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool TryParseBool(string text, out bool value)
        {
            if (bool.TryParse(text.Trim(), out value))
                return true;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return false;
            value = number != 0;
            return true;
        }
    }

    public class BoolParam : Param
    {
        public BoolParam([CallerMemberName] string name = null) : base(ParamKind.Bool, null, name) { }
    }

    public class StringParam : Param
    {
        public StringParam([CallerMemberName] string name = null) : base(ParamKind.String, null, name) { }
    }

    public enum MessageBoxType
    {
        OK,
        Ok = OK,
        Error
    }

    public enum MessageBoxResultType
    {
        OK
    }

    /// <summary>Checks that a value entered is at least Min.</summary>
    public class MinValidator<T> where T : IComparable<T>
    {
        public MinValidator(T min)
        {
            Min = min;
        }

        public T Min { get; }

        public virtual bool IsValid(T value) => value.CompareTo(Min) >= 0;
    }

    /// <summary>Checks that a value entered is between Min and Max.</summary>
    public class MinMaxValidator<T> : MinValidator<T> where T : IComparable<T>
    {
        public MinMaxValidator(T min, T max) : base(min)
        {
            Max = max;
        }

        public T Max { get; }

        public override bool IsValid(T value) => base.IsValid(value) && value.CompareTo(Max) <= 0;
    }

    /// <summary>Host workflows the driver launches through WorkflowManager.CreateWorkflow.</summary>
    public enum WORKFLOW_TYPE
    {
        ApnDataBaseSelection,
        CALIBRATE_TILT_SENSORS,
        ControlPonitTask,
        EXTRACT_GPS_ANTENNA,
        GpsRadioChannels,
        OnlineDiagram,
        SelectOtherRadio,
        SelectPoint,
        WF_SUBTASK_ANTENNA_HEIGHT_SETUP,
        WORKFLOW_AVAIL_IDLE
    }

    public enum WORKFLOW_EXTERNAL_TASK_TYPE
    {
        WF_EXTERNAL_TASK_LevelingPickFilter,
        WF_EXTERNAL_TASK_PointPickFilter
    }

    /// <summary>Keys of the data that workflows hand each other through their args.</summary>
    public static class WorkflowActionParameters
    {
        public const string AntennaSetupLoadPrevValues = nameof(AntennaSetupLoadPrevValues);
        public const string AntennaSetupUsePoleMount = nameof(AntennaSetupUsePoleMount);
        public const string AntennaSetupUseQuickRelease = nameof(AntennaSetupUseQuickRelease);
        public const string AntennaType = nameof(AntennaType);
        public const string ControllerDcm = nameof(ControllerDcm);
        public const string GpsLastDataLoggingEnabled = nameof(GpsLastDataLoggingEnabled);
        public const string PlugInItemFileName = nameof(PlugInItemFileName);
        public const string PostExtensionHeightSettings = nameof(PostExtensionHeightSettings);
        public const string ReceiverModel = nameof(ReceiverModel);
        public const string StaticObservationHasStarted = nameof(StaticObservationHasStarted);
    }

    public static class ParamNameConstants
    {
        public const string POWER_ON_BEGIN = nameof(POWER_ON_BEGIN);
    }

    public static class RuntimeDataSymbols
    {
        /// <summary>Key of the IGCTaskLogger of the running job.</summary>
        public const string TaskLogger = nameof(TaskLogger);
    }

    public static class StaticStrings
    {
        public const string C_TaskLogger = RuntimeDataSymbols.TaskLogger;
    }

    public interface IWorkflowArgs
    {
        object GetData(string key);
        void SetData(string key, object value);
        ExternalTask GetExternalTask(WORKFLOW_EXTERNAL_TASK_TYPE type);
    }

    /// <summary>The data a workflow and its tasks share; the host registers no external tasks.</summary>
    public class BasicWorkflowArgs : IWorkflowArgs
    {
        private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();

        public object GetData(string key)
        {
            lock (m_data) return m_data.TryGetValue(key, out object value) ? value : null;
        }

        public void SetData(string key, object value)
        {
            lock (m_data) m_data[key] = value;
        }

        public ExternalTask GetExternalTask(WORKFLOW_EXTERNAL_TASK_TYPE type) => null;
    }

    /// <summary>Args of the host's online diagram workflow, which the driver fills in.</summary>
    public class ShowDiagramWorkflowArgs : BasicWorkflowArgs
    {
        public NLSmartString WorkflowTitle { get; set; }
        public NLSmartBitmap WorkflowBitmap { get; set; }
    }

    public interface IWorkflow
    {
        IWorkflowArgs Args { get; }
    }

    public interface IGCTaskSection
    {
        void AddText(NLSmartString label, NLSmartString value);
        void AddReportGroupItem(ReportGroupItem item);
        void Save();
    }

    public interface IGCTaskLogger
    {
        IGCTaskSection StartSection(NLSmartString title, LoggerFlags flags);
    }

    /// <summary>
    /// A job log the host may hand a workflow (SetData(RuntimeDataSymbols.TaskLogger, logger)): saved
    /// sections are kept in Sections and written to stdout.
    /// </summary>
    public sealed class GCTaskLogger : IGCTaskLogger
    {
        private readonly List<string> m_sections = new List<string>();

        public IReadOnlyList<string> Sections
        {
            get { lock (m_sections) return m_sections.ToArray(); }
        }

        public IGCTaskSection StartSection(NLSmartString title, LoggerFlags flags) => new Section(this, title + " (" + flags + ")");

        private sealed class Section : IGCTaskSection
        {
            private readonly GCTaskLogger m_logger;
            private readonly List<string> m_lines = new List<string>();

            public Section(GCTaskLogger logger, string title)
            {
                m_logger = logger;
                m_lines.Add(title);
            }

            public void AddText(NLSmartString label, NLSmartString value) => m_lines.Add(label + ": " + value);
            public void AddReportGroupItem(ReportGroupItem item) => m_lines.Add(item.ToString());

            public void Save()
            {
                string text = string.Join(Environment.NewLine, m_lines);
                lock (m_logger.m_sections) m_logger.m_sections.Add(text);
                Console.WriteLine("[task log] " + text);
            }
        }
    }

    /// <summary>Lets code outside a workflow set parameters (the host also saves them).</summary>
    public class WorkflowArgsQuickModifier
    {
        internal WorkflowArgsQuickModifier() { }

        public void SetValue(Param param, NLSmartString value) => param.Set(value);
        public void SetDoubleValue(Param param, double value) => param.Set(value);
        public void SetBoolValue(Param param, bool value) => param.Set(value);
    }

    /// <summary>
    /// Creates the host workflows the driver launches by id. The host example and the tests register
    /// a factory per id; an id without one gets a stand-in workflow that ends at once, not accepted.
    /// </summary>
    public class WorkflowManager
    {
        private readonly Dictionary<WORKFLOW_TYPE, Func<IWorkflowArgs, IWorkflow>> m_factories =
            new Dictionary<WORKFLOW_TYPE, Func<IWorkflowArgs, IWorkflow>>();

        public static WorkflowManager Instance { get; } = new WorkflowManager();

        /// <summary>Registers (or, with null, removes) the factory of a workflow id.</summary>
        public void Register(WORKFLOW_TYPE type, Func<IWorkflowArgs, IWorkflow> factory)
        {
            lock (m_factories)
            {
                if (factory == null)
                    m_factories.Remove(type);
                else
                    m_factories[type] = factory;
            }
        }

        /// <summary>A new workflow of the id, with new args (ShowDiagramWorkflowArgs for OnlineDiagram).</summary>
        public IWorkflow CreateWorkflow(WORKFLOW_TYPE type)
        {
            IWorkflowArgs args = type == WORKFLOW_TYPE.OnlineDiagram ? new ShowDiagramWorkflowArgs() : new BasicWorkflowArgs();
            Func<IWorkflowArgs, IWorkflow> factory;
            lock (m_factories) m_factories.TryGetValue(type, out factory);
            return factory != null ? factory(args) : new UnavailableWorkflow(type, args);
        }

        public WorkflowArgsQuickModifier CreateWorkflowArgsQuickModifier(Type argsGroup) => new WorkflowArgsQuickModifier();

        /// <summary>Parameters live in memory for the run, so there is nothing newer to load.</summary>
        public void ReloadParams(Settings.AllSiteSettings settings, params Param[] parameters) { }
    }

    /// <summary>A host workflow that is not part of the stand-in: it returns at once without a result.</summary>
    internal sealed class UnavailableWorkflow : IWorkflow
    {
        public UnavailableWorkflow(WORKFLOW_TYPE type, IWorkflowArgs args)
        {
            Type = type;
            Args = args;
        }

        public WORKFLOW_TYPE Type { get; }
        public IWorkflowArgs Args { get; }

        public override string ToString() => "host workflow " + Type + " (not available)";
    }

    /// <summary>What workflows, tasks and commands share: the args, their data and parameter setters, messages.</summary>
    public abstract class WorkflowElement
    {
        protected WorkflowElement(IWorkflowArgs args)
        {
            Args = args;
        }

        public IWorkflowArgs Args { get; }

        public object GetData(string key) => Args.GetData(key);
        public void SetData(string key, object value) => Args.SetData(key, value);

        public void SetParamValue(Param param, NLSmartString value) => param.Set(value);
        public void SetParamFixedTextValue(Param param, string value) => param.Set(value);
        public void SetStringParamValue(Param param, string value) => param.Set(value);
        public void SetIntParamValue(Param param, int value) => param.Set(value);
        public void SetDoubleParamValue(Param param, double value) => param.Set(value);
        public void SetBoolParamValue(Param param, bool value) => param.Set(value);
        public void SetParamBoolValue(Param param, bool value) => param.Set(value);
        public void ResetParamValue(Param param) => param.Reset();

        /// <summary>Shows a message and waits until the user answers it (any thread).</summary>
        public MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type) =>
            WorkflowSession.RequireActive().ShowMessage(text, type);

        public MessageBoxResultType ShowErrorMessage(NLSmartString text) => ShowMessageBox(text, MessageBoxType.Error);
        public MessageBoxResultType ShowInfoMessage(NLSmartString text) => ShowMessageBox(text, MessageBoxType.OK);
    }

    /// <summary>
    /// A workflow of panel tasks joined by conditional links (see WorkflowSession for how it runs).
    /// </summary>
    public abstract class PanelBasedWorkflow : WorkflowElement, IWorkflow
    {
        internal readonly List<TaskLink> Links = new List<TaskLink>();
        internal readonly List<TaskLink> Finals = new List<TaskLink>();
        internal readonly HashSet<WorkflowPanelTask> HiddenTasks = new HashSet<WorkflowPanelTask>();
        internal readonly List<KeyValuePair<NLSmartString, WorkflowPanelTask[]>> Wizards =
            new List<KeyValuePair<NLSmartString, WorkflowPanelTask[]>>();

        protected PanelBasedWorkflow(IWorkflowArgs args) : base(args) { }

        public abstract NLSmartString WorkflowName { get; }
        public virtual bool IsTransparentWindow => false;

        internal WorkflowPanelTask InitialTask { get; private set; }
        internal Buttons Buttons { get; } = new Buttons();

        protected void AddInitialTask(WorkflowPanelTask task) => InitialTask = task;
        protected void AddTaskLink(WorkflowPanelTask from, WorkflowPanelTask to) => AddTaskLink(from, null, to);
        protected void AddTaskLink(WorkflowPanelTask from, ConditionChecker condition, WorkflowPanelTask to) =>
            Links.Add(new TaskLink(from, condition, to));
        protected void SetFinalTask(WorkflowPanelTask task, ConditionChecker condition = null) =>
            Finals.Add(new TaskLink(task, condition, null));

        /// <summary>A condition that holds when every parameter is valid and the check, if any, returns true.</summary>
        protected ConditionChecker CreateConditionChecker(ConditionChecker check, params Param[] parameters) =>
            () => Array.TrueForAll(parameters, p => p.IsValid) && (check == null || check());
        protected ConditionChecker CreateConditionChecker(params Param[] parameters) => CreateConditionChecker(null, parameters);

        /// <summary>Names a group of tasks (shown as the panel's heading while one of them runs).</summary>
        protected void AddWizard(NLSmartString title, WorkflowPanelTask[] tasks) =>
            Wizards.Add(new KeyValuePair<NLSmartString, WorkflowPanelTask[]>(title, tasks));

        /// <summary>A hidden task shows no panel: the engine passes it by, following its links.</summary>
        protected void SetTaskHidden(WorkflowPanelTask task, bool hidden)
        {
            if (hidden)
                HiddenTasks.Add(task);
            else
                HiddenTasks.Remove(task);
        }

        protected void ShowOkButton(bool show) => Buttons.OkVisible = show;
        protected void ShowCancelButton(bool show) => Buttons.CancelVisible = show;
        protected void SetActionButtonText(NLSmartString text) => Buttons.ActionText = text;
        protected void SetCancelButtonText(NLSmartString text) => Buttons.CancelText = text;

        protected internal virtual bool OnInit() => true;
        protected internal virtual bool OnWorkflowAccept() => true;
        protected internal virtual bool OnWorkflowCancel() => true;
        protected internal virtual WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask finalTask) => null;
        /// <summary>The device's right function key; the stand-in has none to press.</summary>
        protected virtual void OnRightfunctionKey(object sender, EventArgs args) { }

        public override string ToString() => WorkflowName?.ToString() ?? GetType().Name;
    }

    internal sealed class TaskLink
    {
        public TaskLink(WorkflowPanelTask from, ConditionChecker condition, WorkflowPanelTask to)
        {
            From = from;
            Condition = condition;
            To = to;
        }

        public WorkflowPanelTask From { get; }
        public ConditionChecker Condition { get; }
        public WorkflowPanelTask To { get; }
        public bool Holds => Condition == null || Condition();
    }

    /// <summary>Texts and visibility of a panel's buttons (null text: the host's default).</summary>
    public sealed class Buttons
    {
        public bool OkVisible { get; internal set; } = true;
        public bool CancelVisible { get; internal set; } = true;
        public NLSmartString ActionText { get; internal set; }
        public NLSmartString CancelText { get; internal set; }
    }

    /// <summary>One page of a workflow: it builds its panel and checks and applies what the user entered.</summary>
    public abstract class WorkflowPanelTask : WorkflowElement
    {
        private readonly List<WorkflowCommand> m_postCommands = new List<WorkflowCommand>();

        protected WorkflowPanelTask(IWorkflowArgs args) : base(args) { }

        public abstract NLSmartString TaskName { get; }

        internal WorkflowCommand PreCommand { get; private set; }
        internal Action PreCommandDone { get; private set; }
        internal IReadOnlyList<WorkflowCommand> PostCommands => m_postCommands;
        internal Buttons Buttons { get; } = new Buttons();

        /// <summary>The task has no panel: it runs its post-commands as soon as it is reached.</summary>
        public bool PostCommandOnly { get; set; }
        public virtual bool ShouldAllowQuickAccept => false;
        public bool ShouldUpdateQuickAcceptState { get; set; } = true;
        protected virtual bool ShouldShowKeyboard => false;

        public IGCUIFactory GetUIFactory() => WorkflowSession.RequireActive().UIFactory;

        /// <summary>The command runs before the panel is built; onDone runs once the panel exists.</summary>
        protected void SetPreCommand(WorkflowCommand command, Action onDone)
        {
            PreCommand = command;
            PreCommandDone = onDone;
        }

        protected void SetPostCommand(WorkflowCommand command) => SetPostCommands(command);

        protected void SetPostCommands(params WorkflowCommand[] commands)
        {
            m_postCommands.Clear();
            m_postCommands.AddRange(commands);
        }

        protected void SetActionButtonText(NLSmartString text)
        {
            Buttons.ActionText = text;
            RefreshPanelDisplay();
        }

        protected void SetCancelButtonText(NLSmartString text)
        {
            Buttons.CancelText = text;
            RefreshPanelDisplay();
        }

        /// <summary>Shows the panel again (its title and buttons may have changed).</summary>
        protected void RefreshPanelDisplay() => WorkflowSession.Active?.RefreshPanel(this);

        /// <summary>Runs a command modally and returns when it has finished.</summary>
        protected void RunCommandUntilFinish(AsynchronousCommand command) => WorkflowSession.RequireActive().RunCommand(command);

        /// <summary>Runs a sub-workflow modally; true when the user accepted it.</summary>
        protected bool ExecuteWorkflow(IWorkflow workflow) => WorkflowSession.RequireActive().ExecuteWorkflow(workflow);

        /// <summary>"label: value" once the parameter is set, else "select label".</summary>
        protected NLSmartString GetDefaultSelectionTaskName(NLSmartString label, Param param) =>
            param.IsValid ? SCS900Strings.ValueLabelWithValueFormat(label, param.ValueWithUnit) : SCS900Strings.Task_SelectXFormat(label);

        /// <summary>"label: value" once the parameter is set, else the label.</summary>
        protected NLSmartString GetDefaultSettingTaskName(NLSmartString label, Param param) =>
            param.IsValid ? SCS900Strings.ValueLabelWithValueFormat(label, param.ValueWithUnit) : label;

        protected internal virtual bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) => true;

        protected internal virtual bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        protected internal virtual bool OnAction() => true;
        protected internal virtual void OnDestroyPanel() { }

        public override string ToString() => TaskName?.ToString() ?? GetType().Name;
    }

    /// <summary>A task on the map: the user picks points by tapping (WorkflowSession.TapMap).</summary>
    public abstract class MapBasedWorkflowTask : WorkflowPanelTask
    {
        protected IGCExpandablePanel m_panel;

        protected MapBasedWorkflowTask(IWorkflowArgs args) : base(args) { }

        protected internal virtual void OnNewMapPosition(NLLocation location, ref bool handled) { }
        protected internal virtual void OnTapAndHold(NLLocation location) { }
        protected virtual void OnUpdatePlanObjects(IMapTemporaryDB mapTempDB) { }

        /// <summary>Redraws the task's objects: they become the session's MapObjects.</summary>
        protected void UpdatePlanObjects()
        {
            var objects = new MapTemporaryDB();
            OnUpdatePlanObjects(objects);
            WorkflowSession.RequireActive().MapObjects = objects;
        }

        /// <summary>Cancels the task as the user's Cancel would.</summary>
        protected void SendCancelEvent() => WorkflowSession.RequireActive().Cancel();
    }

    public abstract class WorkflowCommand : WorkflowElement
    {
        protected WorkflowCommand(WorkflowPanelTask task) : base(task.Args)
        {
            Task = task;
        }

        public WorkflowPanelTask Task { get; }
        public bool IsCancelled { get; internal set; }
        public bool IsSuccess { get; internal set; }
        public virtual bool ShouldAllowQuickAccept => Task.ShouldAllowQuickAccept;
    }

    /// <summary>
    /// A command with a wait message: OnStart on the engine thread, OnExecute on a worker thread, then
    /// OnFinish on the engine thread. IsSuccess: all three returned true and it was not cancelled
    /// (during OnFinish it tells whether OnStart and OnExecute succeeded).
    /// </summary>
    public abstract class AsynchronousCommand : WorkflowCommand
    {
        protected AsynchronousCommand(WorkflowPanelTask task) : base(task) { }

        public abstract bool IsCancelEnabled { get; }
        public virtual bool HideCancelButton => false;
        /// <summary>The wait message shown when the command starts.</summary>
        protected internal virtual NLSmartString InitMsg => NLSmartString.Empty;
        /// <summary>The stand-in starts every command at once.</summary>
        protected virtual bool ShouldDelayStart => false;

        protected internal abstract bool OnStart();
        protected internal abstract bool OnExecute();
        protected internal abstract bool OnFinish();
        protected internal abstract bool OnCancel();

        /// <summary>Changes the wait message and, if given, the text of its cancel button (any thread).</summary>
        protected void UpdateWaitMessageBox(NLSmartString message, NLSmartString cancelButtonText = null) =>
            WorkflowSession.RequireActive().UpdateWaitMessage(this, message, cancelButtonText);
    }
}
