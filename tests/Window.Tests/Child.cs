using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AnyplaceUSB.Tests
{
    /// A second run of the window program, for the jobs that end its process: Program.Main runs as it does for a user,
    /// and a timer answers as a person would. It prints each message box's text, then the client list once it is
    /// filled, then waits for a line on its input, minimizes the window to the tray and, once it has gone there, picks
    /// Exit from the tray menu; "ended" follows when Program.Main returns. (Mono binds port 3018 with SO_REUSEADDR: the
    /// socket bound last, here the child's, hears the LAN.)
    public static class Child
    {
        public static int Main(string[] args)
        {
            // A Windows Forms timer ticks on the UI thread, so its handler may click controls
            // directly.
            Timer timer = new Timer() { Interval = 200 };
            bool minimized = false;
            timer.Tick += (s, e) =>
            {
                // A copy of the list, because clicking a box closes it and changes OpenForms while
                // the loop runs.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null && open.Visible)
                    {
                        Console.WriteLine(text.GetValue(open));
                        open.Controls.OfType<Button>().First().PerformClick();
                    }
                    ListView clients = open is Form1 ? (ListView)typeof(Form1).GetField("metroListView_Client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open) : null;
                    // Exit is picked only after the window was minimized and has left the screen,
                    // that is, once it sits in the tray.
                    if (clients != null && minimized && !open.Visible)
                    {
                        // Stopped first, so no later tick touches a form that Exit is closing.
                        timer.Stop();
                        ((ContextMenuStrip)typeof(Form1).GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open)).Items[1].PerformClick();
                    }
                    else if (clients != null && !minimized && clients.Items.Count > 0)
                    {
                        minimized = true;
                        Console.WriteLine("clients: " + string.Join(", ", clients.Items.Cast<ListViewItem>().Select(i => i.Text)));
                        // Blocks the UI thread until the parent writes a line; the parent's
                        // started action runs in that gap.
                        Console.ReadLine();
                        ((Button)typeof(Form1).GetField("Button_minimize", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open)).PerformClick();
                    }
                }
            };
            timer.Start();
            // Runs the program's Main as a user would; it returns only once Application.Run ends.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            Console.WriteLine("ended");
            return 0;
        }

        /// Runs the child with the u2ec stand-in's state at the given path, and started (once its client list is
        /// filled) before it picks Exit, which must end it within 10 s; returns what it printed.
        public static string Run(string state, Action started = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(Window.Home, "Window.Tests.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["U2EC_STATE"] = state;
            using (Process child = Process.Start(start))
            {
                string output = "", line = "";
                // Collects every line up to and including the clients line; a null line means the
                // child ended before filling its list.
                for (; line != null && !line.StartsWith("clients: "); output += line + "\n")
                {
                    line = child.StandardOutput.ReadLine();
                }
                if (line != null)
                {
                    started?.Invoke();
                    child.StandardInput.WriteLine();
                    // A child that hangs after Exit is killed, so it does not outlive the test.
                    bool ended = child.WaitForExit(10000);
                    if (!ended)
                    {
                        child.Kill();
                    }
                    Xunit.Assert.True(ended, "the program did not end after Exit");
                    output += child.StandardOutput.ReadToEnd();
                }
                // Also covers a child that ended before listing clients, so its exit code is
                // checked too.
                child.WaitForExit();
                Xunit.Assert.Equal(0, child.ExitCode);
                return output;
            }
        }
    }
}
