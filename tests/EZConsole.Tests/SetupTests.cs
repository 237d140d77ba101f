/*
 * Exercises changes to the settings and config files while the console runs. The first test opens
 * the Setup dialog from the console, edits its controls on the dialog's own thread and saves. It
 * then checks the settings file, ends the console's message loop and starts a second host on the
 * saved files. The second test rewrites the config file under a running console and polls until a
 * logger packet shows the change.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FreqEZ_Band_Decoder.Tests
{
    public class SetupTests
    {
        const string FreqConfig = "<CONFIG><FREQSource><FREQ5>1400000-1450000,5</FREQ5></FREQSource></CONFIG>";

        // SETUP saves, the dialog edits settings and config, and the console restarts with them
        [Fact]
        public void SetupEditsSettingsAndConfig()
        {
            int newLogPort, newRPiPort;
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("FreqEZSetup").Element("OnConsoleClose").Value = "Prompt", FreqConfig).Start())
            {
                // Both ports move by 1000, so the second start can only match them if it read the
                // saved values.
                newLogPort = host.LogPort + 1000;
                newRPiPort = host.RPiPort + 1000;
                // BeginInvoke returns at once, so the test thread is not held while the click
                // handler keeps the dialog open.
                host.Console.BeginInvoke(new MethodInvoker(() => ((Button)host.Find("BtnToSetup")).PerformClick()));
                Form setup = null;
                // Waits up to 5000 ms for a visible EZSetup form whose handle exists, since Invoke
                // on a form without a handle throws.
                Assert.True(SpinWait.SpinUntil(() => (setup = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Name == "EZSetup" && form.Visible && form.IsHandleCreated)) != null, 5000), "no Setup dialog");

                setup.Invoke(new MethodInvoker(() =>
                {
                    ((CheckBox)setup.Controls.Find("RPi2IsEnabled", true)[0]).Checked = true;
                    setup.Controls.Find("RPi2IPAddress", true)[0].Text = "127.0.0.3";
                    setup.Controls.Find("OnConsoleClose", true)[0].Text = "Keep";
                    setup.Controls.Find("EZIPPort", true)[0].Text = newLogPort.ToString();
                    setup.Controls.Find("RPi1IPPort", true)[0].Text = newRPiPort.ToString();
                    ((Button)setup.Controls.Find("btnConfig", true)[0]).PerformClick();
                    TextBox config = (TextBox)setup.Controls.Find("tbConfig", true)[0];
                    Assert.True(config.Bottom <= setup.Controls.Find("btnSave", true)[0].Top, "the config text covers the Save button");
                    // Turns FREQ5's 1400000-1450000,5 into 1400000-1450000,6, so the second start
                    // should request output 6 instead of 5.
                    config.Text = config.Text.Replace(",5<", ",6<");
                    ((Button)setup.Controls.Find("btnSave", true)[0]).PerformClick();
                }));

                // The test host has no entry assembly, so Application.Restart does not start it again
                Assert.True(SpinWait.SpinUntil(() => !setup.Visible, 5000), "the Setup dialog stayed open");
                XElement settings = XElement.Load(ConsoleHost.SettingsPath);
                Assert.Equal("true", (string)settings.Element("RPi2").Element("RPi2IsEnabled"));
                Assert.Equal("127.0.0.3", (string)settings.Element("RPi2").Element("RPi2IPAddress"));
                Assert.Equal("Keep", (string)settings.Element("FreqEZSetup").Element("OnConsoleClose"));
                // Since no restart follows, the console's message loop is ended on its own thread
                // before the host is disposed.
                host.Console.Invoke(new MethodInvoker(Application.ExitThread));
            }
            // writeSettings false and Unchanged keep what the dialog saved instead of overwriting
            // it with fresh files.
            using (ConsoleHost host = new ConsoleHost(writeSettings: false, config: ConsoleHost.Unchanged, rpi: "").Start())
            {
                Assert.Equal(newLogPort, host.LogPort);
                Assert.True(host.Ui(() => host.Find("gbRPi2") != null));
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay6", "r1");

                host.Close();
                // OnConsoleClose was saved as Keep, so no close prompt may appear.
                Assert.False(host.MessagesContain("On program close"));
            }
        }

        // A config file saved while the console runs is used from the next packet on
        [Fact]
        public void SavedConfigIsTakenIn()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig, rpi: "").Start())
            {
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");

                File.WriteAllText(ConsoleHost.ConfigPath, FreqConfig.Replace(",5<", ",6<"));

                // Tries up to ten times, sending a packet and then waiting 500 ms, because the
                // file change is picked up at no fixed moment. Any stops at the first success.
                Assert.True(Enumerable.Range(0, 10).Any(_ =>
                {
                    host.Log("TXFreq=1420000");
                    return host.WaitFor(() => host.Find("btnRelay6").Text == "r1", 500);
                }), "output 6 was not requested");
                host.AssertText("btnRelay5", "*");
            }
        }
    }
}
