/*
 * Checks start-up and window behaviour. This covers how missing, older and malformed settings
 * files are handled, which controls the window builds for enabled controllers, and how help, pane
 * copying, resizing and moving act. Most tests run the console in-process through ConsoleHost and
 * read controls through Ui. The malformed-file test instead runs the program under mono as its own
 * process and answers its message box with xdotool. The last test closes one host and starts
 * another on the same files to see what was kept.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FreqEZ_Band_Decoder.Tests
{
    public class StartTests
    {
        // Missing files are written with their defaults after a notice each
        [Fact]
        public void MissingFilesAreWrittenWithDefaults()
        {
            // Created without Start so the settings file can be deleted before the console looks
            // for it.
            using (ConsoleHost host = new ConsoleHost())
            {
                File.Delete(ConsoleHost.SettingsPath);
                host.Start(show: false);

                // Each missing file gets its own notice; afterwards the written files must hold
                // the defaults checked below.
                host.AssertMessage("FreqEZ MISSING FILE - the FreqEZSettings file");
                host.AssertMessage("FreqEZ MISSING FILE - the FreqEZConfig file");
                XElement settings = XElement.Load(ConsoleHost.SettingsPath);
                Assert.Equal("Auto/FREQ", (string)settings.Element("FreqEZSetup").Element("EZSource"));
                Assert.Equal("0.0.0", (string)settings.Element("FreqEZConsole").Element("WinVersion"));
                Assert.Equal("1400000-1450000,5", (string)XElement.Load(ConsoleHost.ConfigPath).Element("FREQSource").Element("FREQ5"));
            }
        }

        // An older settings file gains its missing elements
        [Fact]
        public void OlderSettingsFileGainsMissingElements()
        {
            using (ConsoleHost host = new ConsoleHost(settings => 
            {
                // Removing two elements gives the shape of an older file; after start both return
                // with their defaults, 16 and 0.0.0.
                settings.Element("RPi1").Element("RPi1NrOfOutputs").Remove();
                settings.Element("RPi2").Element("RPi2Version").Remove();
            }, config: "<CONFIG />"))
            {
                host.Start(show: false);

                XElement settings = XElement.Load(ConsoleHost.SettingsPath);
                Assert.Equal("16", (string)settings.Element("RPi1").Element("RPi1NrOfOutputs"));
                Assert.Equal("0.0.0", (string)settings.Element("RPi2").Element("RPi2Version"));
                Assert.Equal("0.0.0", (string)settings.Element("FreqEZConsole").Element("WinVersion"));
            }
        }

        // Malformed XML gives the error message, then the program closes without a crash
        [Fact]
        public void MalformedSettingsGiveErrorMessage()
        {
            // The host is never started here; it only supplies the folder and files while the
            // program runs out of process.
            using (new ConsoleHost(config: "<CONFIG />"))
            {
                File.WriteAllText(ConsoleHost.SettingsPath, "<SETTINGS><FreqEZConsole>");
                // Standard error is redirected so the run can be checked for an unhandled
                // exception after it exits.
                ProcessStartInfo startInfo = new ProcessStartInfo("mono", "EZWindows.exe") { WorkingDirectory = ConsoleHost.Folder, UseShellExecute = false, RedirectStandardError = true };
                using (Process console = Process.Start(startInfo))
                {
                    // Its user answers the message box
                    ProcessStartInfo answer = new ProcessStartInfo("xdotool", "search --sync --name \"syntax error in Settings XML file\" windowfocus --sync key Return") { UseShellExecute = false };
                    using (Process xdotool = Process.Start(answer)) Assert.True(xdotool.WaitForExit(20000), "no message box");

                    Assert.True(console.WaitForExit(20000), "the program did not close");
                    Assert.DoesNotContain("Unhandled Exception", console.StandardError.ReadToEnd());
                }
            }
        }

        // One group box per enabled RPi, with its buttons and labels, at the saved size and place, version in the title
        [Fact]
        public void WindowShowsEnabledRPiGroups()
        {
            using (ConsoleHost host = new ConsoleHost(settings =>
            {
                settings.Element("RPi2").Element("RPi2IsEnabled").Value = "true";
                settings.Element("RPi1").Element("Label7").Value = "Beverage";
            }, config: "<CONFIG />"))
            {
                host.Start();

                // Only RPi2 is enabled by the edit, yet gbRPi1 is expected too, and gbRPi3 must be
                // absent; each group holds 16 relay buttons and 16 text boxes.
                Assert.True(host.Ui(() => host.Find("gbRPi1") != null && host.Find("gbRPi2") != null && host.Find("gbRPi3") == null));
                Assert.Equal(16, host.Ui(() => host.Find("gbRPi2").Controls.OfType<Button>().Count(button => button.Name.StartsWith("btnRelay"))));
                Assert.Equal(16, host.Ui(() => host.Find("gbRPi2").Controls.OfType<TextBox>().Count()));
                Assert.Equal("Beverage", host.Text("tbRelay7"));
                Assert.EndsWith(" v2.1.2", host.Ui(() => host.Console.Text));
                // 660 by 493 at 100,100 are the size and place expected from the settings that
                // ConsoleHost writes.
                Assert.Equal(new Size(660, 493), host.Ui(() => host.Console.Size));
                Assert.Equal(new Point(100, 100), host.Ui(() => host.Console.Location));
            }
        }

        // Help without the PDF gives its message
        [Fact]
        public void HelpWithoutPdfGivesMessage()
        {
            using (ConsoleHost host = new ConsoleHost(config: "<CONFIG />").Start())
            {
                // BeginInvoke keeps the test thread free while the click's message box is open.
                host.Console.BeginInvoke(new MethodInvoker(() => ((Button)host.Find("BtnHelp")).PerformClick()));

                host.AssertMessage("FreqEZ2 Help File Missing from program directory");
            }
        }

        // Ctrl-click on the packet pane copies its text
        [Fact]
        public void CtrlClickCopiesPacketPane()
        {
            using (ConsoleHost host = new ConsoleHost(config: "<CONFIG />").Start())
            {
                host.Click("btnRelay2");
                host.AssertPane("Sent to RPi#1");
                // OnClick is protected, so it is called through reflection on the window's thread
                // while Ctrl is reported held, the same path a Ctrl-click takes.
                ConsoleHost.HoldCtrl(true);
                try { host.Ui(() => typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(host.Find("rtbEZPackets"), new object[] { System.EventArgs.Empty })); }
                finally { ConsoleHost.HoldCtrl(false); }

                // The clipboard is read through Ui, on the window's thread, to compare it with the
                // pane text.
                Assert.Equal(host.Text("rtbEZPackets"), host.Ui(() => Clipboard.GetText()));
            }
        }

        // Two rows in a tall window, the pane beside them; size and place kept for the next start
        [Fact]
        public void ResizeAndMoveAreKept()
        {
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("RPi2").Element("RPi2IsEnabled").Value = "true", config: "<CONFIG />").Start())
            {
                // At 700 by 600 the two groups stack in one column with the pane to their right;
                // at 700 by 500 they sit side by side.
                host.Ui(() => host.Console.Size = new Size(700, 600));
                host.Ui(() => host.Console.Location = new Point(150, 120));

                Assert.Equal(host.Ui(() => host.Find("gbRPi1").Left), host.Ui(() => host.Find("gbRPi2").Left));
                Assert.True(host.Ui(() => host.Find("gbRPi2").Top > host.Find("gbRPi1").Bottom));
                Assert.True(host.Ui(() => host.Find("rtbEZPackets").Left > host.Find("gbRPi1").Right));
                host.Ui(() => host.Console.Size = new Size(700, 500));
                Assert.True(host.Ui(() => host.Find("gbRPi2").Left > host.Find("gbRPi1").Right && host.Find("rtbEZPackets").Left > host.Find("gbRPi2").Right));
                // The 700 by 600 size is set again before Close, so that is the size the next
                // start must restore.
                host.Ui(() => host.Console.Size = new Size(700, 600));
                host.Close();
            }
            // Started on the files the first host left, with no settings written over them.
            using (ConsoleHost host = new ConsoleHost(writeSettings: false, config: ConsoleHost.Unchanged).Start())
            {
                Assert.Equal(new Size(700, 600), host.Ui(() => host.Console.Size));
                Assert.Equal(new Point(150, 120), host.Ui(() => host.Console.Location));
            }
        }
    }
}
