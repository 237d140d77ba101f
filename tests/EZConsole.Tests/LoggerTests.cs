/*
 * Checks how logger packets drive the console's automatic output requests and what it displays in
 * response. Each test builds a ConsoleHost from optional settings edits, a config XML and an rpi
 * argument, and starts it. It then feeds logger fields through Log or a raw UDP send and asserts
 * button and label texts, pane lines or messages. Setup turns one FreqEZSetup child into a
 * reusable settings edit. SO2RConfig gives the two radios separate frequency lists for the SO2A
 * and SO2B tests.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FreqEZ_Band_Decoder.Tests
{
    public class LoggerTests
    {
        // Radio 1 on 20 m drives output 5; radio 2 on 40 m drives output 8
        const string SO2RConfig = "<CONFIG><FREQSource><FREQ5>1400000-1450000,5</FREQ5></FREQSource>" +
            "<FREQ2Source><FREQ3>700000-750000,8</FREQ3></FREQ2Source></CONFIG>";

        /// <summary>
        /// Returns an edit instead of applying it, so it can go straight to ConsoleHost or be
        /// combined with others in one lambda. If FreqEZSetup has no element of that name, Element
        /// returns null and the assignment throws.
        /// </summary>
        static System.Action<XElement> Setup(string name, string value) => settings => settings.Element("FreqEZSetup").Element(name).Value = value;

        // The frequency picks the FREQSource outputs of the default config, which the RPi then reports
        [Fact]
        public void AutoFreqRequestsMatchingOutputs()
        {
            using (ConsoleHost host = new ConsoleHost(rpi: "").Start())
            {
                // 1420000 lies inside the 1400000-1450000 range, so output 5 is expected as an r1
                // request for radio 1.
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");
                host.AssertPane("<TXFreq>1420000</TXFreq>");

                host.Log("TXFreq=710000");
                host.AssertText("btnRelay3", "r1");
                host.AssertText("btnRelay5", "*");

                // FRStack sends RadioNr before ActiveRadioNr
                host.Log("app=FRStack", "TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");

                // A packet without whitespace between its elements
                byte[] compact = Encoding.ASCII.GetBytes("<RadioInfo><app>N1MM</app><RadioNr>1</RadioNr><TXFreq>710000</TXFreq></RadioInfo>");
                // Sent straight to the console's logger port, bypassing Log, so these exact bytes
                // reach the parser.
                using (UdpClient client = new UdpClient()) client.Send(compact, compact.Length, "127.0.0.1", host.LogPort);
                host.AssertText("btnRelay3", "r1");
            }
        }

        // An RPi behind a disabled one gets its requests
        [Fact]
        public void AutoFreqRequestsFromRPiBehindDisabledOne()
        {
            // The edit enables RPi3. FREQ5 here lists outputs 5 and 35, and 35 is the output
            // checked once that controller answers.
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("RPi3").Element("RPi3IsEnabled").Value = "true",
                "<CONFIG><FREQSource><FREQ5>1400000-1450000,5,35</FREQ5></FREQSource></CONFIG>", rpi: "").Start())
            {
                host.StartRPi("127.0.0.4");
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay35", "r1");
            }
        }

        [Fact]
        public void AutoFreqWithoutMatchGivesMessage()
        {
            using (ConsoleHost host = new ConsoleHost(rpi: "").Start())
            {
                // 1300000 is outside both the 1400000-1450000 and 700000-750000 ranges used above,
                // so the message for radio 1 is expected.
                host.Log("TXFreq=1300000");
                host.AssertMessage("No antennas are Assigned for Radio #1");
            }
        }

        // The antenna number picks the N1MMSource list; the aux antenna output is marked N
        [Fact]
        public void AutoN1MMRequestsAntennaList()
        {
            using (ConsoleHost host = new ConsoleHost(Setup("EZSource", "Auto/N1MM"), rpi: "").Start())
            {
                // Under Auto/N1MM the antenna number, not the frequency, selects the list; antenna
                // 2 is expected to request output 3.
                host.Log("Antenna=2");
                host.AssertText("btnRelay3", "r1");

                host.Log("Antenna=2", "AuxAntSelected=9", "AuxAntSelectedName=Loop");
                host.AssertText("btnRelay9", "N");

                // A negative antenna number selects no list and produces its own message.
                host.Log("Antenna=-1");
                host.AssertMessage("N1MM Antenna number listed as -1");
            }
        }

        // Radio 2 reads N1MM2Source, whose entries need no FREQ entry of the same number
        [Fact]
        public void AutoN1MMRadio2ReadsN1MM2Source()
        {
            using (ConsoleHost host = new ConsoleHost(settings =>
            {
                Setup("EZSource", "Auto/N1MM")(settings);
                Setup("SingleOpProfile", "SO2B")(settings);
            }, config: "<CONFIG><N1MMSource><N1MM0>1</N1MM0></N1MMSource><N1MM2Source><N1MM0>4</N1MM0></N1MM2Source></CONFIG>", rpi: "").Start())
            {
                // Antenna 0 on radio 2 must read N1MM2Source's N1MM0 (output 4), not N1MMSource's
                // (output 1), and the request is marked r2.
                host.Log("Antenna=0", "RadioNr=2", "ActiveRadioNr=2");
                host.AssertText("btnRelay4", "r2");
            }
        }

        // SO2B keeps radio 1's outputs beside radio 2's
        [Fact]
        public void SO2BRequestsBothRadios()
        {
            // The radio labels are painted on the window's own thread
            Control.CheckForIllegalCrossThreadCalls = true;
            // CheckForIllegalCrossThreadCalls is a static WinForms switch, so it is reset in
            // finally to leave later tests unaffected. While it is true, touching a control from
            // any thread other than its creator throws InvalidOperationException.
            try
            {
                using (ConsoleHost host = new ConsoleHost(Setup("SingleOpProfile", "SO2B"), SO2RConfig, rpi: "").Start())
                {
                    host.Log("TXFreq=1420000");
                    host.AssertText("btnRelay5", "r1");

                    // 710000 falls in FREQ2Source's 700000-750000 range, which drives output 8 for
                    // radio 2; under SO2B, output 5 stays requested for radio 1.
                    host.Log("TXFreq=710000", "RadioNr=2", "ActiveRadioNr=2");
                    host.AssertText("btnRelay8", "r2");
                    host.AssertText("btnRelay5", "r1");
                    host.AssertText("lblR1TxRx", "R1");
                    host.AssertText("lblR2TxRx", "R2");
                }
            }
            finally { Control.CheckForIllegalCrossThreadCalls = false; }
        }

        // SO2A follows the active radio
        [Fact]
        public void SO2AFollowsActiveRadio()
        {
            using (ConsoleHost host = new ConsoleHost(Setup("SingleOpProfile", "SO2A"), SO2RConfig, rpi: "").Start())
            {
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");

                host.Log("TXFreq=710000", "RadioNr=2", "ActiveRadioNr=2");
                host.AssertText("btnRelay8", "r2");
                // Unlike SO2B, radio 1's output 5 is released to * once radio 2 becomes active.
                host.AssertText("btnRelay5", "*");
                host.AssertText("lblR1TxRx", "r1");
            }
        }

        // A typed {IsTx} label follows the controller's IsTx, and the label is kept in the settings
        [Fact]
        public void TxMacroLabelFollowsTransmit()
        {
            using (ConsoleHost host = new ConsoleHost(config: SO2RConfig, rpi: "15 true").Start())
            {
                host.Ui(() => host.Find("tbRelay7").Text = "{IsTx}");
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay7", "{T}");
                host.AssertText("lblTx1", "TX");

                // Closing writes the settings, so the reloaded file must hold the typed macro
                // text, not the displayed {T}.
                host.Close();
                Assert.Equal("{IsTx}", (string)XElement.Load(ConsoleHost.SettingsPath).Element("RPi1").Element("Label7"));
            }
        }

        // An {IsR2} label follows the active radio
        [Fact]
        public void RadioMacroLabelFollowsActiveRadio()
        {
            using (ConsoleHost host = new ConsoleHost(settings =>
            {
                Setup("SingleOpProfile", "SO2A")(settings);
                settings.Element("RPi1").Element("Label10").Value = "{IsR2}";
            }, SO2RConfig, rpi: "").Start())
            {
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay10", "*");

                host.Log("TXFreq=710000", "RadioNr=2", "ActiveRadioNr=2");
                // The {IsR2} label shows {2} only while radio 2 is active; with radio 1 it shows
                // *.
                host.AssertText("btnRelay10", "{2}");
            }
        }

        // Keep-alive lines before and after the first logger packet
        [Fact]
        public void KeepAliveWaitsThenPings()
        {
            using (ConsoleHost host = new ConsoleHost(config: SO2RConfig, rpi: "").Start())
            {
                // The 8000 and 9000 ms timeouts leave room for the keep-alive lines, which are
                // written on their own schedule rather than in reply to a packet.
                host.AssertPane("Waiting for a Manual mouse-click or Logger UDP packets", 8000);

                host.Log("TXFreq=1420000");
                host.AssertPane("Ping enabled RPi(s), Auto/FREQ Keep-Alive packets", 9000);
            }
        }
    }
}
