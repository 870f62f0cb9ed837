/*
 * Plays a queue of steps against the form, one per timer tick, and records in seen what each step
 * observes, then checks that record, the log and the saved registry values. The registry points at
 * a port with nothing listening, so the form's connection test fails and writes an error to the
 * log. Steps pause while a message box is expected; the timer closes any second form and records
 * "box". A tick limit closes all forms, so Main returns even if the form stalls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Test.CommandLineParsing;
using Microsoft.Win32;
using Xunit;

namespace RalreTra.Setup.Tests
{
    /// <summary>
    /// Runs Setup's Main in this process with /LICENSE_MANAGER and works the form from a timer on
    /// the same thread. The registry and log go to a temporary folder; without a DISPLAY the test
    /// starts its own Xvfb. The
    /// collection keeps the environment it sets from other tests' runs.
    /// </summary>
    [Collection("Setup runs")]
    public class LicenseManagerFormTests : IDisposable
    {
        readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Process m_xvfb;

        public LicenseManagerFormTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_dir, "reg"));
            Environment.SetEnvironmentVariable("HOME", m_dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dir);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // Picks the first display number from 90 to 189 that has no X lock file.
                int n = Enumerable.Range(90, 100).First(i => !File.Exists("/tmp/.X" + i + "-lock"));
                m_xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + n + " -screen 0 800x600x24 -nolisten tcp") { UseShellExecute = false });
                // Waits up to about ten seconds, 100 polls of 100 ms, for the server's socket to
                // appear.
                for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++)
                {
                    Thread.Sleep(100);
                }
                Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
            }
        }

        public void Dispose()
        {
            if (m_xvfb != null)
            {
                // Stops Xvfb with kill and waits for it to exit before DISPLAY is cleared.
                Process.Start("kill", m_xvfb.Id.ToString()).WaitForExit();
                m_xvfb.WaitForExit();
                Environment.SetEnvironmentVariable("DISPLAY", null);
            }
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void LicenseManager_LoadsValidatesFailsToConnectAndApplies()
        {
            // Binding port 0 yields a free port. Stopping the listener leaves nothing accepting
            // there, so the form's connection attempt fails.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RalreTra\LicenseManager"))
            {
                key.SetValue("Host", "127.0.0.1");
                key.SetValue("Port", port, RegistryValueKind.DWord);
            }
            File.WriteAllText(Path.Combine(m_dir, "RalreTra.LicenseManager.exe"), "");

            List<string> seen = new List<string>();
            Func<Form, string, Control> c = (f, name) => f.Controls[name];
            // Enabled flags of the local port, remote host and remote port boxes, for example
            // "False,True,True" in remote mode.
            Func<Form, string> state = f => string.Join(",", new[] { "txtLocalPort", "txtRemoteHost", "txtRemotePort" }.Select(n => c(f, n).Enabled));
            // The last two steps click through BeginInvoke, so the click runs after the tick
            // returns and later ticks can see and close the message box it opens.
            Queue<Action<Form>> steps = new Queue<Action<Form>>(new Action<Form>[]
            {
                f => seen.Add(c(f, "txtRemoteHost").Text + ":" + c(f, "txtRemotePort").Text + ":" + c(f, "txtLocalPort").Text + " " + state(f)),
                f => { ((RadioButton)c(f, "rblLocal")).Checked = true; seen.Add(state(f)); },
                f => { c(f, "txtLocalPort").Text = "80a"; ((Button)c(f, "btnClose")).PerformClick(); seen.Add(c(f, "lblValidator").Text); },
                f => { ((RadioButton)c(f, "rblRemote")).Checked = true; c(f, "txtRemoteHost").Text = " "; ((Button)c(f, "btnTest")).PerformClick(); seen.Add(c(f, "lblValidator").Text); },
                f => { c(f, "txtRemoteHost").Text = "localhost"; f.BeginInvoke((Action)((Button)c(f, "btnTest")).PerformClick); },
                f => { c(f, "txtRemoteHost").Text = "licence.example"; c(f, "txtRemotePort").Text = "4321"; f.BeginInvoke((Action)((Button)c(f, "btnClose")).PerformClick); },
            });
            bool awaitBox = false;
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form[] forms = Application.OpenForms.Cast<Form>().ToArray();
                Form form = forms.FirstOrDefault(f => f.GetType().Name == "frmLicenseManagerSetup");
                // After 600 ticks, about a minute, every open form is closed so that Main cannot
                // hang the test.
                if (++ticks > 600)
                {
                    Array.ForEach(forms, f => f.Close());
                }
                else if (forms.Length > 1)
                {
                    // Any second open form is taken to be a message box; it is recorded and
                    // closed, which lets the next step run.
                    seen.Add("box");
                    forms.First(f => f != form).Close();
                    awaitBox = false;
                }
                else if (form != null && !awaitBox && steps.Count > 0)
                {
                    // Set for the final two steps, which open a message box, so no further step
                    // runs until that box is closed.
                    awaitBox = steps.Count <= 2;
                    steps.Dequeue()(form);
                }
            };
            timer.Start();

            // Main is a non-public static method found through the assembly of
            // CommandLineDictionary; it runs the form's message loop on this thread and returns
            // once the form closes.
            typeof(CommandLineDictionary).Assembly.GetType("RalreTra.Setup.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { "/LICENSE_MANAGER", "/BASE_PATH=" + m_dir + "/" } });
            timer.Stop();

            // In order: the loaded host and ports with remote mode on; local mode flips the flags;
            // "80a" fails port validation; a blank host fails host validation; then two boxes,
            // from the failed test and from closing.
            Assert.Equal(new[] { "127.0.0.1:" + port + ":" + port + " False,True,True", "True,False,False", "* Enter a valid Port", "* Enter a valid host", "box", "box" }, seen);
            string log = File.ReadAllText(Path.Combine(m_dir, "RalreTra", "Setup.log"));
            Assert.Contains("Error while trying to connect to license manager. H=localhost P=" + port + " Message=", log);
            Assert.Contains("Setup Complete!", log);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RalreTra\LicenseManager"))
            {
                // Closing saved the host and port typed in the last step.
                Assert.Equal("licence.example", key.GetValue("Host"));
                Assert.Equal(4321, key.GetValue("Port"));
            }
        }
    }
}
