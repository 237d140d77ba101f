/*
 * Sets up and drives one running console for an xunit test over real UDP sockets and the WinForms
 * message loop. The constructor writes FreqEZSettings.xml and FreqEZConfig.xml beside the
 * console's assembly and may start RPiStandIn.Program. Start then builds the console on its own
 * STA thread. Tests send packets with Log and SendRPiInfo, reach controls through Ui, and check
 * results with the polling Assert methods; Dispose closes the console. Every host shares the
 * settings files and the current field read by the message-box thread, so parallel tests are
 * turned off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FreqEZ_Band_Decoder.Tests
{
    // Runs the console as Main does, on a UI thread of its own, with the settings from stubs/ given this test's ports;
    // answers the message boxes it shows, reaches its controls by name, and talks UDP to it.
    sealed class ConsoleHost : IDisposable
    {
        /// <summary>
        /// Each host takes two fresh ports, 21000 and 21001 for the first and 21002 and 21003 for
        /// the next. Consoles left by earlier tests therefore do not receive a later test's
        /// packets.
        /// </summary>
        static int nextPort = 21000;
        public static readonly string Folder = Path.GetDirectoryName(typeof(EZConsole).Assembly.Location);
        public static readonly string SettingsPath = Path.Combine(Folder, "FreqEZSettings.xml");
        public static readonly string ConfigPath = Path.Combine(Folder, "FreqEZConfig.xml");
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Folder, "../../../../../stubs"));
        /// <summary>
        /// This is a new string instance, so ReferenceEquals tells it apart from any caller's "="
        /// text, which would be written as the config.
        /// </summary>
        public static readonly string Unchanged = new string('=', 1);

        public readonly int LogPort = nextPort++;
        public readonly int RPiPort = nextPort++;
        public EZConsole Console;
        public Exception StartError;
        public readonly List<string> Messages = new List<string>();
        public string Answer = "Yes";
        static readonly List<Form> answered = new List<Form>();
        static volatile ConsoleHost current;
        Thread uiThread;

        // settings: changes to the stubs/ settings; config: the config file's text, null for none (the console writes its default),
        // Unchanged to keep the file; rpi: the RPi stand-in's options, null for none
        public ConsoleHost(Action<XElement> settings = null, string config = null, string rpi = null, bool writeSettings = true)
        {
            // When writeSettings is false, the settings file already on disk is reused, and the
            // ports are read from it so the host talks where that console listens. The field
            // initialisers above still advance nextPort.
            if (!writeSettings)
            {
                XElement savedSettings = XElement.Load(SettingsPath);
                LogPort = (int)savedSettings.Element("FreqEZSetup").Element("EZIPPort");
                RPiPort = (int)savedSettings.Element("RPi1").Element("RPi1IPPort");
            }
            else
            {
                XDocument settingsXDocument = XDocument.Load(Path.Combine(Stubs, "FreqEZSettings.xml"));
                settingsXDocument.Root.Element("FreqEZSetup").Element("EZIPPort").Value = LogPort.ToString();
                // OnConsoleClose is forced to Keep whatever the stubs file holds; the settings
                // action runs afterwards and can still change it.
                settingsXDocument.Root.Element("FreqEZSetup").Element("OnConsoleClose").Value = "Keep";
                // Every element named RPi…IPPort, RPi1IPPort to RPi4IPPort, gets the same RPiPort,
                // so the controllers differ only by address.
                foreach (XElement port in settingsXDocument.Root.Descendants().Where(element => element.Name.LocalName.StartsWith("RPi") && element.Name.LocalName.EndsWith("IPPort")))
                    port.Value = RPiPort.ToString();
                settings?.Invoke(settingsXDocument.Root);
                settingsXDocument.Save(SettingsPath);
            }
            // File.Delete does not throw when the file is already absent.
            if (config == null) File.Delete(ConfigPath);
            else if (!ReferenceEquals(config, Unchanged)) File.WriteAllText(ConfigPath, config);

            // The RPi stand-in, with its command line options
            if (rpi != null) StartRPi("127.0.0.2", rpi);
            // From here the answering thread files message boxes under this host.
            current = this;
        }

        // One thread answers every message box, also those of consoles that earlier tests left
        static ConsoleHost()
        {
            // The RPi stand-ins print every packet: not wanted in the test run's output
            System.Console.SetOut(TextWriter.Null);
            // Every console's listeners, timers and message boxes take pool threads; Mono starts with one per core
            ThreadPool.SetMinThreads(64, 64);
            // The thread runs in the background, so it never keeps the test process alive, and the
            // static constructor starts it once per run.
            new Thread(AnswerMessageBoxes) { IsBackground = true }.Start();
        }

        // Start the console as Main does; show: false only constructs it
        public ConsoleHost Start(bool show = true)
        {
            // Set when the window is shown, or at once when construction failed or show is false,
            // so the wait below covers both paths.
            ManualResetEventSlim started = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                // The exception is captured here because it cannot cross from the UI thread to the
                // test thread.
                try { Console = new EZConsole(); }
                catch (Exception e) { StartError = e; }
                // With show false the thread ends without a message loop, leaving only the
                // constructed object.
                if (StartError != null || !show) { started.Set(); return; }
                Console.Shown += (sender, e) => started.Set();
                Application.Run(Console);
            });
            // WinForms needs a single-threaded apartment, as Main's STAThread gives.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(started.Wait(20000), "the console did not start");
            // With show false, StartError is left for the test to inspect instead of being thrown.
            if (show && StartError != null) throw new InvalidOperationException("the console did not start", StartError);
            // The constructor alone leaves timers and file watchers running, so Quiet stops them.
            if (!show && Console != null) Quiet();
            // The console's listeners bind their ports on pool threads, a little after the window shows
            if (show) SpinWait.SpinUntil(() => IsBound(RPiPort) && IsBound(LogPort), 3000);
            return this;
        }

        /// <summary>
        /// /proc/net/udp lists local addresses as hex address:port, with 00000000 for any address.
        /// Port 21000 is therefore found as "00000000:5208 ". Only the IPv4 table is read.
        /// </summary>
        static bool IsBound(int port) => File.ReadAllText("/proc/net/udp").Contains("00000000:" + port.ToString("X4") + " ");

        public void StartRPi(string address, string options = "")
        {
            string[] args = new[] { address, RPiPort.ToString() }.Concat(options.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            // RPiStandIn.Program.Main loops forever, so this thread never ends; being a background
            // thread, it does not block exit.
            new Thread(() => RPiStandIn.Program.Main(args)) { IsBackground = true }.Start();
            // The pause gives it time to bind and send its beacon, but nothing checks that it has.
            Thread.Sleep(300);
        }

        // The logging program stand-in sends one RadioInfo packet
        public void Log(params string[] fields)
        {
            // The fields are joined unquoted, so a field containing a space reaches the script as
            // several arguments; the call returns only when the script has exited.
            ProcessStartInfo startInfo = new ProcessStartInfo("bash", "\"" + Path.Combine(Stubs, "logger.sh") + "\" EZIPPort=" + LogPort + " " + string.Join(" ", fields)) { UseShellExecute = false };
            using (Process process = Process.Start(startInfo)) process.WaitForExit();
        }

        // An EZRPiInfo packet from RPi 1, as a controller sends it
        public void SendRPiInfo(string bytes, string bits, string networkBytes = "****************", bool isTx = false, string checkSum = null, string version = "1.2.3", bool compact = false)
        {
            // The default checksum follows RPiStandIn's recipe with the fixed BCDValue of 15. For
            // example, bytes AB, bits 10 and isTx false hash "AB10150". Passing checkSum lets a
            // test send any other value.
            checkSum = checkSum ?? RPiStandIn.Program.CheckSumMD5(bytes + bits + "15" + (isTx ? "1" : "0"));
            XElement packet = new XElement("EZRPiInfo", new XElement("RPiNetName", "test"), new XElement("RPiNr", 1), new XElement("RadioNr", 1),
                new XElement("RPiVersion", version), new XElement("PacketType", "request"), new XElement("AssignedBits", bits), new XElement("AssignedBytes", bytes),
                new XElement("NetworkBytes", networkBytes), new XElement("BCDValue", 15), new XElement("IsTx", isTx), new XElement("CheckSumMD5", checkSum));
            // With compact, every element follows the previous end tag with no whitespace between
            // them, the case EZRPiInfo.FromXml must handle without skipping an element.
            byte[] data = Encoding.ASCII.GetBytes(packet.ToString(compact ? SaveOptions.DisableFormatting : SaveOptions.None));
            using (UdpClient client = new UdpClient()) client.Send(data, data.Length, "127.0.0.1", RPiPort);
        }

        // Listens where RPi 1 is, in place of a controller
        public UdpClient ListenAsRPi()
        {
            UdpClient client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), RPiPort));
            // Received stops after 300 ms without a packet.
            client.Client.ReceiveTimeout = 300;
            return client;
        }

        /// <summary>
        /// Receives until a receive times out, which raises SocketException, so the list may be
        /// empty. Other exceptions, such as one from a closed client, pass through.
        /// </summary>
        public static List<string> Received(UdpClient client)
        {
            List<string> packets = new List<string>();
            IPEndPoint sender = null;
            try { while (true) packets.Add(Encoding.ASCII.GetString(client.Receive(ref sender))); }
            catch (SocketException) { return packets; }
        }

        /// <summary>
        /// Invoke runs the call on the console's UI thread and blocks until it returns, so it needs
        /// the window handle.
        /// </summary>
        public T Ui<T>(Func<T> func) => (T)Console.Invoke(func);
        public void Ui(Action action) => Console.Invoke(action);
        /// <summary>
        /// Finds nested controls too, giving null when none has the name; Text then throws inside
        /// Invoke.
        /// </summary>
        public Control Find(string name) => Console.Controls.Find(name, true).FirstOrDefault();
        public string Text(string name) => Ui(() => Find(name).Text);

        public void Click(string name, bool ctrl = false)
        {
            // Ctrl is released in finally, so a failing click does not turn later clicks into Ctrl
            // clicks.
            HoldCtrl(ctrl);
            try { Ui(() => ((Button)Find(name)).PerformClick()); }
            finally { HoldCtrl(false); }
        }

        // Control.ModifierKeys reads the X11 driver's key state table
        public static void HoldCtrl(bool down)
        {
            // Reaches Mono's X11 driver through its non-public Keyboard field and key_state_table.
            // Under any other driver, GetType gives null and this throws.
            object keyboard = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            byte[] keyStates = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // The table is indexed by Keys values, so Keys.ControlKey selects the Ctrl entry; 0
            // releases it.
            keyStates[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        /// <summary>
        /// The condition runs on the UI thread every 50 ms, and at least once even with a 0 ms
        /// limit. On timeout this returns false rather than failing.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                if (stopwatch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        // Waits long enough for the keep-alive to resend: under Mono a cross-thread Invoke now and then waits for the next one
        const int Patience = 12000;

        public void AssertText(string name, string text, int milliseconds = Patience)
        {
            Assert.True(WaitFor(() => Find(name).Text == text, milliseconds), name + " shows '" + Text(name) + "', not '" + text + "'" + PaneStart());
        }

        public void AssertPane(string part, int milliseconds = Patience)
        {
            Assert.True(WaitFor(() => Find("rtbEZPackets").Text.Contains(part), milliseconds), "the packet pane lacks '" + part + "'" + PaneStart());
        }

        string PaneStart()
        {
            string pane = Text("rtbEZPackets");
            // Only the first 2000 characters of the pane go into the failure text.
            return "; messages: " + string.Join(" | ", Messages) + "; the packet pane begins:\n" + pane.Substring(0, Math.Min(pane.Length, 2000));
        }

        /// <summary>
        /// Polls on the test thread without Ui, since the answering thread fills Messages, and
        /// fails after Patience.
        /// </summary>
        public void AssertMessage(string part)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!MessagesContain(part))
            {
                Assert.True(stopwatch.ElapsedMilliseconds < Patience, "no message box with '" + part + "' among: " + string.Join(" | ", Messages));
                Thread.Sleep(50);
            }
        }

        public bool MessagesContain(string part)
        {
            // This takes the same lock as the answering thread when it adds a message.
            lock (Messages) return Messages.Any(message => message.Contains(part));
        }

        /// <summary>
        /// Every 50 ms, takes a snapshot of the open forms; a snapshot that fails because the
        /// collection changed meanwhile just waits for the next round.
        /// </summary>
        static void AnswerMessageBoxes()
        {
            while (true)
            {
                Thread.Sleep(50);
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                // A box is handled only once its handle exists, so BeginInvoke has a thread to
                // post to; an earlier one is picked up a round later. The answered list keeps each
                // box from being recorded twice.
                foreach (Form box in forms.Where(form => form.GetType().Name == "MessageBoxForm" && form.IsHandleCreated && !answered.Contains(form)))
                {
                    // The host is captured when the box is found, so its record and answer go to
                    // that host even if current changes later.
                    ConsoleHost host = current;
                    answered.Add(box);
                    // The title and the box's non-public msgbox_text are recorded before the
                    // click.
                    lock (host.Messages) host.Messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.BeginInvoke(new MethodInvoker(() =>
                    {
                        Button[] buttons = box.Controls.OfType<Button>().ToArray();
                        (buttons.FirstOrDefault(button => button.Text == host.Answer) ?? buttons.First()).PerformClick();
                    }));
                }
            }
        }

        // Closes the console as its user does
        public void Close()
        {
            Ui(() => Console.Close());
            // Waits at most 5 seconds, so the UI thread may still be running afterwards.
            uiThread.Join(5000);
        }

        // Stop what the console leaves running: its timers and file watchers
        void Quiet()
        {
            // The private field names must match EZConsole's; a renamed field makes GetField give
            // null and this throws.
            foreach (string name in new[] { "TimerRPiKeepAlive", "TimerRPiNoResponse" })
                ((System.Timers.Timer)typeof(EZConsole).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Console)).Dispose();
            foreach (string name in new[] { "FileSettingsWatcher", "FileConfigWatcher" })
                ((FileSystemWatcher)typeof(EZConsole).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Console)).EnableRaisingEvents = false;
        }

        public void Dispose()
        {
            try
            {
                // Close runs only while the window exists; Quiet runs anyway. Any exception is
                // swallowed, so cleanup never fails a test, and the pause comes before the next
                // test builds its host.
                if (Console != null && Console.IsHandleCreated && !Console.IsDisposed) Close();
                if (Console != null) Quiet();
            }
            catch (Exception) { }
            Thread.Sleep(100);
        }
    }
}
