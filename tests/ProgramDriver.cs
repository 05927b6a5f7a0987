using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DBTextFinder.Tests
{
    /// <summary>
    /// Starts DBTextFinder.exe as a user does, in an AppDomain of its own over a copy of the build
    /// output (its config included), and plays a script of the Jobs class on the main window.
    /// Message boxes are answered Yes or OK and their texts kept; other modal windows are handed
    /// to the action that the script registered for them with When.
    /// </summary>
    public class ProgramDriver : MarshalByRefObject
    {
        public static readonly string Build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin"));

        /// <summary>A fresh copy of the program's folder.</summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dbtf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Build))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(Build))
            {
                Directory.CreateDirectory(Path.Combine(dir, Path.GetFileName(d)));
                foreach (string f in Directory.GetFiles(d))
                    File.Copy(f, Path.Combine(dir, Path.GetFileName(d), Path.GetFileName(f)));
            }
            return dir;
        }

        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, IntPtr[] argv);

        /// <summary>
        /// The program finds its folder from the process's first argument, as when it is started
        /// with "mono DBTextFinder.exe"; the test host's is set to that for the run.
        /// </summary>
        private static void SetCommandLine(string[] args)
        {
            IntPtr[] argv = new IntPtr[args.Length];
            for (int n = 0; n < args.Length; n++)
                argv[n] = Marshal.StringToHGlobalAnsi(args[n]);
            mono_runtime_set_main_args(args.Length, argv);
        }

        /// <summary>Runs the program in folder until the script named job ends; returns its error, or null.</summary>
        public static string Start(string folder, string job, string arg = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            SetCommandLine(new[] { Path.Combine(folder, "DBTextFinder.exe") });
            try
            {
                return Launch(folder, job, arg);
            }
            finally
            {
                SetCommandLine(args);
            }
        }

        private static string Launch(string folder, string job, string arg)
        {
            AppDomainSetup setup = new AppDomainSetup()
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "DBTextFinder.exe.config")
            };
            AppDomain domain = AppDomain.CreateDomain("DBTextFinder", null, setup);
            domain.SetData("arg", arg);
            ProgramDriver driver = (ProgramDriver)domain.CreateInstanceFromAndUnwrap(typeof(ProgramDriver).Assembly.Location, typeof(ProgramDriver).FullName);
            string error = "the program did not end";
            Thread thread = new Thread(() => error = driver.Run(Path.Combine(folder, "DBTextFinder.exe"), job));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(60000))
                return "timed out";
            try { AppDomain.Unload(domain); } catch { }
            return error;
        }

        // What follows runs in the program's domain.

        public Form Main;
        public string Arg = (string)AppDomain.CurrentDomain.GetData("arg");
        public List<string> Messages = new List<string>();
        private readonly Dictionary<string, Action<Form>> handlers = new Dictionary<string, Action<Form>>();
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public string Run(string exe, string job)
        {
            string error = null;
            System.Windows.Forms.Timer start = new System.Windows.Forms.Timer() { Interval = 300 };
            // Two timers, as a timer's tick does not run again while its last one is still running
            // (a window handed to an action may show message boxes).
            System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer() { Interval = 100 };
            System.Windows.Forms.Timer windows = new System.Windows.Forms.Timer() { Interval = 100 };
            boxes.Tick += (s, e) => Watch(true);
            windows.Tick += (s, e) => Watch(false);
            start.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == "Main" && f.Visible)
                        Main = f;
                if (Main == null)
                    return;
                start.Stop();
                try
                {
                    typeof(Jobs).GetMethod(job).Invoke(null, new object[] { this });
                }
                catch (Exception ex)
                {
                    while (ex is TargetInvocationException)
                        ex = ex.InnerException;
                    error = ex.ToString();
                }
                Application.Exit();
            };
            start.Start();
            boxes.Start();
            windows.Start();
            AppDomain.CurrentDomain.ExecuteAssembly(exe);
            return error;
        }

        /// <summary>The next modal window of this type is handed to action once it shows.</summary>
        public void When(string formType, Action<Form> action)
        {
            handlers[formType] = action;
        }

        private void Watch(bool messageBoxes)
        {
            seen.RemoveWhere(f => !f.Visible);
            List<Form> forms = new List<Form>();
            foreach (Form f in Application.OpenForms)
                forms.Add(f);
            foreach (Form f in forms)
            {
                if (!f.Visible || seen.Contains(f))
                    continue;
                string type = f.GetType().Name;
                if (type == "MessageBoxForm")
                {
                    if (!messageBoxes)
                        continue;
                    seen.Add(f);
                    Messages.Add((string)Field(f, "msgbox_text"));
                    MessageBoxButtons buttons = (MessageBoxButtons)Field(f, "msgbox_buttons");
                    f.DialogResult = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.OK;
                }
                else if (!messageBoxes && handlers.ContainsKey(type))
                {
                    seen.Add(f);
                    Action<Form> action = handlers[type];
                    handlers.Remove(type);
                    action(f);
                }
            }
        }

        /// <summary>A field of obj, private ones included, by name.</summary>
        public static object Field(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return f.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        public static T Get<T>(object obj, string name)
        {
            return (T)Field(obj, name);
        }

        /// <summary>Clicks the menu item or button in the named field of obj.</summary>
        public static void Click(object obj, string name)
        {
            object c = Field(obj, name);
            if (c is ToolStripItem)
                ((ToolStripItem)c).PerformClick();
            else
                ((Button)c).PerformClick();
        }

        /// <summary>Lets the program work until done() holds.</summary>
        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Check(bool condition, string what)
        {
            if (!condition)
                throw new Exception("failed: " + what);
        }

        public string LastMessage
        {
            get { return Messages.Count > 0 ? Messages[Messages.Count - 1] : null; }
        }
    }
}
