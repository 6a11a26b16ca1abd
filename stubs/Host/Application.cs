// Stand-in for the host application object, its options, logging, timers and component registry.
// Written from the driver's calls; not the host's own code. The platform is a desktop PC: the receivers
// are simulated, and no licence, option or module is installed, ever.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Framework.Application
{
    public interface IApplication
    {
        string PlatformInternalName { get; }
        bool Emulated { get; }
        bool HasCableSupport { get; }
        bool Is71GTablet { get; }
        bool IsWVGAUIMode { get; }
        string ProgramPath { get; }
        IGCUIFactory UIFactory { get; }
        ComponentController ComponentController { get; }

        bool IsOptionInstalled(string option);
        string GetOptionValue(string option);
        bool VerifyLicensedForModule(SCS900AppModules module);
        List<int> GetAvailableComPorts();
        bool CheckForInternetConnection(object owner, bool showError);
        string GetUbloxVirtualPortName();
        IApplicationLogger GetApplicationLogger(string name);
    }

    /// <summary>
    /// The application on a desktop PC. The receivers are simulated (on COM1-COM3; COM4 has none), the
    /// internet is simulated in-process, and every licence, option and module check answers "not installed".
    /// It may stand for a field controller (Emulated false), as the host example's --controller asks.
    /// </summary>
    public sealed class DesktopApplication : IApplication
    {
        /// <summary>
        /// The controller platform the desktop emulates: by default none of those the driver checks for; the
        /// host example's --platform names another (e.g. FREE, where the driver offers the internal GPS).
        /// </summary>
        public string PlatformInternalName { get; set; } = "DesktopPC";
        public bool Emulated { get; set; } = true;
        public bool HasCableSupport => true;
        public bool Is71GTablet => false;
        public bool IsWVGAUIMode => false;
        public string ProgramPath => NLHelpers.GetExecutableFolder();
        public IGCUIFactory UIFactory { get; set; }
        public ComponentController ComponentController { get; } = new ComponentController();

        public bool IsOptionInstalled(string option) => OptionRegistry.IsOptionInstalled(option);

        public string GetOptionValue(string option) => string.Empty;

        public bool VerifyLicensedForModule(SCS900AppModules module) => false;

        public List<int> GetAvailableComPorts() => new List<int> { 1, 2, 3, 4 };

        /// <summary>The simulated casters and servers are in-process, so the "internet" is always there.</summary>
        public bool CheckForInternetConnection(object owner, bool showError) => true;

        public string GetUbloxVirtualPortName() => OptionRegistry.GetUbloxVirtualPortName();

        public IApplicationLogger GetApplicationLogger(string name) => new ConsoleLogger(name);
    }

    /// <summary>A logger that writes to stdout.</summary>
    internal sealed class ConsoleLogger : IApplicationLogger
    {
        private readonly string m_name;

        public ConsoleLogger(string name)
        {
            m_name = string.IsNullOrEmpty(name) ? "App" : name;
        }

        public void Log(LoggingLevels level, NLSmartString message) =>
            Console.WriteLine("[{0} {1}] {2}", m_name, level, message);

        public void LogFormatted(LoggingLevels level, string format, params object[] args) =>
            Log(level, string.Format(format, args));
    }

    /// <summary>Keeps the registered components and reports their versions (on stdout; there is no dialog).</summary>
    public sealed class ComponentController
    {
        private readonly List<IComponentObject> m_components = new List<IComponentObject>();

        public IReadOnlyList<IComponentObject> Components
        {
            get { lock (m_components) return m_components.ToList(); }
        }

        public void RegisterComponent(IComponentObject component)
        {
            lock (m_components)
                m_components.Add(component);
        }

        public void DisplayVersionWarning(IComponentObject component, DisplayVersionWarningFlags flags)
        {
            var items = new List<ComponentItem>();
            component.GetComponentItems(items);
            foreach (ComponentItem item in items)
                Console.WriteLine(item);
        }
    }

    /// <summary>Option names (IsOptionInstalled).</summary>
    public static class Option
    {
        public const string Bluetooth = "Bluetooth";
        public const string Gps = "Gps";
        public const string GscsCards = "GscsCards";
        public const string InternetReceiver = "InternetReceiver";
    }

    /// <summary>Licence names (IsOptionInstalled).</summary>
    public static class LicenceOptions
    {
        public const string OmniSTAR = "OmniSTAR";
        public const string S5_Sbas = "S5_Sbas";
    }

    public enum SCS900AppModules
    {
        Connectivity
    }

    /// <summary>Names of the host's receiver kinds.</summary>
    public static class IReceivers
    {
        public const string TypeNameFakeChinstrap = "Chinstrap Emulator";
    }
}

namespace Brimeto.TELMELIX.Framework.Data
{
    public enum LoggingLevels
    {
        ERROR,
        DEBUG,
        TRACE
    }

    public interface IApplicationLogger
    {
        void Log(LoggingLevels level, NLSmartString message);

        void LogFormatted(LoggingLevels level, string format, params object[] args);
    }
}

namespace Brimeto.TELMELIX.Framework.Utilities
{
    /// <summary>Option checks without an application object; nothing is installed, ever.</summary>
    public static class OptionRegistry
    {
        public static bool IsOptionInstalled(string option) => false;

        /// <summary>A desktop PC has no u-blox virtual port.</summary>
        public static string GetUbloxVirtualPortName() => string.Empty;
    }

    /// <summary>Install option names (IsOptionInstalled).</summary>
    public static class InstallOption
    {
        public const string DYNAMIC_TILT_COMPENSATION = "DYNAMIC_TILT_COMPENSATION";
    }

    /// <summary>The receiver library's log, on stdout.</summary>
    public static class Log
    {
        /// <param name="level">The library's level (GpsAPIWrapper.rtkLoggerType).</param>
        public static void RTKDriver(Enum level, string message) =>
            Console.WriteLine("[RTK {0}] {1}", level, message);
    }

    /// <summary>Called when the receiver's battery runs low; <paramref name="warned"/> is set once warned.</summary>
    public delegate void DeviceEventHandler(ref bool warned);

    /// <summary>A component that reports its parts and their versions.</summary>
    public interface IComponentObject
    {
        void GetComponentItems(List<ComponentItem> components);
    }

    [Flags]
    public enum DisplayVersionWarningFlags
    {
        None = 0
    }

    /// <summary>A component with its description and sub-items (label, value, warning flag); ToString lists them.</summary>
    public class ComponentItem
    {
        private readonly NLSmartString m_name;
        private readonly NLSmartString m_description;
        private readonly List<string> m_subcomponents = new List<string>();

        public ComponentItem(NLSmartString name, NLSmartString description)
        {
            m_name = name;
            m_description = description;
        }

        public void AddSubcomponent(NLSmartString label, NLSmartString value, bool isWarning = false) =>
            m_subcomponents.Add("  " + (isWarning ? "! " : string.Empty) + label + " " + value);

        public override string ToString() =>
            string.Join(Environment.NewLine, new[] { m_name + ": " + m_description + VersionText() }.Concat(m_subcomponents));

        protected virtual string VersionText() => string.Empty;
    }

    /// <summary>A component with its current and required versions.</summary>
    public sealed class VersionedComponentItem : ComponentItem
    {
        private readonly string m_version;
        private readonly string m_requiredVersion;
        private readonly bool m_checkVersion;

        private VersionedComponentItem(NLSmartString name, NLSmartString description, string version, string requiredVersion, bool checkVersion)
            : base(name, description)
        {
            m_version = version;
            m_requiredVersion = requiredVersion;
            m_checkVersion = checkVersion;
        }

        public static ComponentItem Create(NLSmartString name, NLSmartString description, Version version, Version requiredVersion, bool checkVersion = false) =>
            Create(name, description, version?.ToString() ?? string.Empty, requiredVersion?.ToString() ?? string.Empty, checkVersion);

        public static ComponentItem Create(NLSmartString name, NLSmartString description, string version, string requiredVersion, bool checkVersion = false) =>
            new VersionedComponentItem(name, description, version, requiredVersion, checkVersion);

        /// <summary>The version, and a warning when it is checked and older than the required one.</summary>
        protected override string VersionText()
        {
            bool outdated = m_checkVersion && Version.TryParse(m_version, out Version current) &&
                            Version.TryParse(m_requiredVersion, out Version required) && current < required;
            return " " + m_version + (outdated ? " (older than the required " + m_requiredVersion + ")" : string.Empty);
        }
    }

    public enum TimerType
    {
        EnsureNotified250,
        GPSThread
    }

    public static class TimerManager
    {
        /// <summary>A Windows Forms timer that ticks on a pool thread, without a message loop.</summary>
        public static System.Windows.Forms.Timer CreateTimer(TimerType type) => new PoolTimer();

        /// <summary>
        /// Ticks every Interval from a System.Threading.Timer while enabled; a tick that falls while the
        /// previous one still runs is skipped.
        /// </summary>
        private sealed class PoolTimer : System.Windows.Forms.Timer
        {
            private readonly object m_lock = new object();
            private System.Threading.Timer m_timer;
            private bool m_enabled;
            private int m_ticking;

            public override bool Enabled
            {
                get { lock (m_lock) return m_enabled; }
                set
                {
                    lock (m_lock)
                    {
                        if (m_enabled == value)
                            return;
                        m_enabled = value;
                        if (value)
                        {
                            m_timer = m_timer ?? new System.Threading.Timer(OnElapsed);
                            m_timer.Change(Interval, Interval);
                        }
                        else
                        {
                            m_timer?.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                    }
                }
            }

            private void OnElapsed(object state)
            {
                if (Interlocked.Exchange(ref m_ticking, 1) == 1)
                    return;
                try
                {
                    if (Enabled)
                        OnTick(EventArgs.Empty);
                }
                finally
                {
                    Volatile.Write(ref m_ticking, 0);
                }
            }

            protected override void Dispose(bool disposing)
            {
                lock (m_lock)
                {
                    m_enabled = false;
                    m_timer?.Dispose();
                    m_timer = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}

namespace Brimeto.TELMELIX.Framework.Settings
{
    /// <summary>The current site's settings.</summary>
    public sealed class SiteSettings
    {
        public static SiteSettings Instance { get; } = new SiteSettings();

        /// <summary>The site folder (where GPS log files are looked for); the program's folder unless set.</summary>
        public string FilePath { get; set; } = NLHelpers.GetExecutableFolder();
    }

    /// <summary>The settings store that workflow parameters are reloaded from.</summary>
    public sealed class AllSiteSettings
    {
        public static AllSiteSettings Instance { get; } = new AllSiteSettings();
    }
}

namespace Brimeto.TELMELIX.Driver.Instrument
{
    /// <summary>The host's instrument registry; the host sets the application it runs in.</summary>
    public sealed class InstrumentsInterface
    {
        public static InstrumentsInterface TheInstruments { get; } = new InstrumentsInterface();

        public Framework.Application.IApplication Application { get; set; }
    }
}
