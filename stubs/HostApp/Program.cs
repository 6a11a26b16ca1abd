// The host example's entry point.
//   mono HostApp.exe [options]                                    the window with the driver's workflows
//   mono HostApp.exe [options] <WorkflowClass> [actions]           that workflow at once; with an actions file
//                                                                 its lines are applied as a user would and
//                                                                 the program exits when the workflow ends.
// Options: --points file.csv (the site's control points), --platform NAME (the controller platform the
// desktop emulates, e.g. FREE), --controller (the desktop stands for a field controller: not emulated),
// --rover COM<n>[:<link>] (first connects the simulated receiver on that port as a rover with a
// correction link, as a finished receiver setup leaves it: RoverSetup.Run).
// Actions, one a line ('#' starts a comment):
//   set <label> = <value>   type into a text field, pick a list item by its text, or tick (true/false) a check box
//   pick <label> = <row>    pick the list item in that row (1-based), where several items show the same text
//   press <button text>     a button of the panel or of a running command; with a message waiting, answers it
//   next | back | accept | cancel | wait <ms> (then prints the driver's latest position, status and satellites)
//   run <WorkflowClass>     starts another workflow in the window (after the one before ended), as a double click in the list does
//   param <Group>.<Name> [= <value>]  prints a host Param; with a value sets it first, as the host's own
//                           workflows do (BenchMyRoverArgs.DeltaNorthing = 0.25: what benching the rover measured)
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;

namespace HostApp
{
    public static class Program
    {
        private const int IdleTimeoutMilliseconds = 120000;

        [STAThread]
        public static int Main(string[] args)
        {
            string points = null, platform = null, rover = null;
            bool controller = false;
            while (args.Length >= 2 && (args[0] == "--points" || args[0] == "--platform" || args[0] == "--rover") || args.FirstOrDefault() == "--controller")
            {
                if (args[0] == "--controller")
                {
                    controller = true;
                    args = args.Skip(1).ToArray();
                    continue;
                }
                if (args[0] == "--points")
                    points = args[1];
                else if (args[0] == "--platform")
                    platform = args[1];
                else
                    rover = args[1];
                args = args.Skip(2).ToArray();
            }
            HostStartup.Initialize(points);
            if (platform != null)
                HostStartup.Application.PlatformInternalName = platform;
            HostStartup.Application.Emulated = !controller;
            if (rover != null)
                RoverSetup.Run(rover);
            Application.EnableVisualStyles();
            var form = new MainForm();
            int exitCode = 0;
            if (args.Length > 0)
            {
                string workflow = args[0];
                string actionsFile = args.Length > 1 ? args[1] : null;
                form.ShowDialogs = actionsFile == null;
                form.Shown += (s, e) =>
                {
                    form.StartWorkflow(workflow);
                    if (actionsFile != null)
                        new Thread(() => exitCode = RunActions(form, File.ReadAllLines(actionsFile))) { IsBackground = true }.Start();
                };
            }
            Application.Run(form);
            return exitCode;
        }

        /// <summary>Applies the actions to the form's session; closes the form when the workflow ends.</summary>
        private static int RunActions(MainForm form, string[] lines)
        {
            WorkflowSession session = form.Session;
            int exitCode = 0;
            try
            {
                foreach (string raw in lines)
                {
                    string line = raw.Split('#')[0].Trim();
                    if (line.Length == 0)
                        continue;
                    bool run = line.StartsWith("run ", StringComparison.OrdinalIgnoreCase);
                    if (session.HasEnded && !run && !line.StartsWith("param ", StringComparison.OrdinalIgnoreCase))
                        break;
                    WaitIdle(session);
                    Console.WriteLine("ACTION " + line);
                    if (run)
                    {
                        form.Invoke((Action)(() => form.StartWorkflow(line.Substring(4).Trim())));
                        session = form.Session;
                    }
                    else
                        Apply(session, line);
                }
                WaitIdle(session);
                while (!session.HasEnded)
                    Thread.Sleep(100);
            }
            catch (Exception e)
            {
                Console.WriteLine("ACTIONS FAILED: " + e.Message);
                foreach (Exception inner in (e as AggregateException)?.InnerExceptions ?? Enumerable.Empty<Exception>())
                    Console.WriteLine("  " + inner.Message);
                exitCode = 1;
            }
            form.BeginInvoke((Action)form.Close);
            return exitCode;
        }

        private static void WaitIdle(WorkflowSession session)
        {
            if (!session.WaitIdle(IdleTimeoutMilliseconds))
                throw new TimeoutException("the workflow did not wait for the user within " + IdleTimeoutMilliseconds + " ms");
        }

        private static void Apply(WorkflowSession session, string line)
        {
            string verb = line.Split(' ')[0].ToLowerInvariant();
            string rest = line.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "next": session.Next(); break;
                case "back": session.Back(); break;
                case "accept": session.Accept(); break;
                case "cancel": session.Cancel(); break;
                case "wait":
                    Thread.Sleep(int.Parse(rest));
                    Console.WriteLine("DRIVER " + HostStartup.DescribeDriverData());
                    break;
                case "param":
                    string[] assignment = rest.Split(new[] { '=' }, 2);
                    string[] name = assignment[0].Trim().Split('.');
                    Type group = typeof(Param).Assembly.GetType("Brimeto.TELMELIX.Framework.WorkflowArgs." + name[0]);
                    var param = (Param)group?.GetField(name[1])?.GetValue(null) ?? throw new FormatException("no host Param " + assignment[0]);
                    if (assignment.Length > 1)
                        WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(group).SetValue(param, NLSmartString.FromFixedText(assignment[1].Trim()));
                    Console.WriteLine("PARAM {0}.{1} = {2}", name[0], name[1], param.IsValid ? param.Value.ToString() : "(not set)");
                    break;
                case "press":
                    if (session.Message != null)
                        session.AnswerMessage(session.Message.Choices.Count == 0 ? null : rest);
                    else
                        session.Press(rest);
                    break;
                case "pick":
                    string[] parts = rest.Split('=');
                    if (parts.Length != 2)
                        throw new FormatException("pick needs '<label> = <row>': " + line);
                    session.Pick(parts[0].Trim(), int.Parse(parts[1].Trim()));
                    break;
                case "set":
                    int equals = rest.IndexOf('=');
                    if (equals < 0)
                        throw new FormatException("set needs '<label> = <value>': " + line);
                    string label = rest.Substring(0, equals).Trim();
                    string value = rest.Substring(equals + 1).Trim();
                    bool isCheckBox = session.CurrentPanel?.AllControls().OfType<GCCheckBoxGroupControl>()
                        .Any(c => c.CheckBoxTexts.Contains(label, StringComparer.OrdinalIgnoreCase)) == true;
                    if (isCheckBox)
                        session.SetChecked(label, bool.Parse(value));
                    else
                        session.SetValue(label, value);
                    break;
                default:
                    throw new FormatException("unknown action: " + line);
            }
        }
    }
}
