using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace FreqEZ_Band_Decoder.Tests
{
    public class RPiTests
    {
        const string FreqConfig = "<CONFIG><FREQSource><FREQ5>1400000-1450000,5</FREQ5></FREQSource></CONFIG>";

        // Each assigned state is painted; outputs in use elsewhere show x; the TX label follows IsTx
        [Fact]
        public void StatusPacketPaintsAssignedStates()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                host.SendRPiInfo("*12MOFc*********", "0111110000000000", "********x*******", isTx: true);

                string[] expected = { "*", "r1", "r2", "M", "ON", "OFF", "c", "*", "x" };
                for (int outputNr = 1; outputNr <= expected.Length; outputNr++)
                    host.AssertText("btnRelay" + outputNr, expected[outputNr - 1]);
                host.AssertText("lblTx1", "TX");

                // A packet without whitespace between its elements
                host.SendRPiInfo("**1*************", "0010000000000000", compact: true);
                host.AssertText("btnRelay3", "r1");
            }
        }

        // A bad checksum gives its message and the listener stops
        [Fact]
        public void BadChecksumStopsListener()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                host.SendRPiInfo("*1**************", "0100000000000000", checkSum: "0123");
                host.AssertMessage("RPi CheckSum fail");

                host.SendRPiInfo("*1**************", "0100000000000000");
                Thread.Sleep(1000);
                Assert.Equal("*", host.Text("btnRelay2"));
            }
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                host.SendRPiInfo("*1**************", "0100");
                host.AssertMessage("Out of Range value for AssignedBits.Length()");
            }
        }

        // A packet that cannot be processed gives a message
        [Fact]
        public void UnprocessablePacketGivesMessage()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                host.SendRPiInfo("*1**************", "0100000000000000", networkBytes: "****");
                host.AssertMessage("UNEXPECTED FreqEZ ERROR!");
            }
        }

        // A beacon from an RPi that is not enabled asks for action; one from an enabled RPi does not
        [Fact]
        public void BeaconFromUnknownRPiAsksForAction()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                host.StartRPi("127.0.0.2");
                Thread.Sleep(500);
                Assert.DoesNotContain("ACTION REQUIRED", host.Text("rtbEZPackets"));

                host.StartRPi("127.0.0.3");
                host.AssertPane("ACTION REQUIRED: FreqEZ >Setup, Enable RPi Controller and add IP Address");
                host.AssertPane("on IP Address 127.0.0.3");
            }
        }

        // The RPi's BCD value picks the BCDSource list
        [Fact]
        public void AutoBcdRequestsBcdList()
        {
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("FreqEZSetup").Element("EZSource").Value = "Auto/BCD",
                "<CONFIG><BCDSource><BCD3>4</BCD3><BCD15>16</BCD15></BCDSource></CONFIG>", rpi: "3").Start())
            {
                host.AssertText("btnRelay4", "r1");
                host.AssertText("btnRelay16", "*");
            }
        }

        // An active output holds its Constraint list off, and the held output is not switched on at the next band
        [Fact]
        public void ConstraintHoldsOutputsOff()
        {
            using (ConsoleHost host = new ConsoleHost(config: "<CONFIG><FREQSource><FREQ3>700000-750000,3</FREQ3><FREQ5>1400000-1450000,5,6</FREQ5></FREQSource>" +
                "<Constraints><Constraint5>6</Constraint5></Constraints></CONFIG>", rpi: "").Start())
            {
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");
                host.AssertText("btnRelay6", "c");

                // The reply to the new band, before a keep-alive would send the requests again
                host.Log("TXFreq=710000");
                host.WaitFor(() => host.Find("btnRelay3").Text == "r1" && host.Find("btnRelay6").Text != "c", 12000);
                Assert.Equal("*", host.Text("btnRelay6"));
            }
        }

        // An RPi that does not answer gives the FAIL line
        [Fact]
        public void SilentRPiGivesFailLine()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            {
                Thread.Sleep(700);
                host.Click("btnRelay2");
                host.AssertPane("FAIL de RPi#1 no request pkt response [EZ RPi 1] at 127.0.0.2");

                // Its requests reached the console's own listener meanwhile; an RPi that comes back is heard
                host.StartRPi("127.0.0.2");
                host.Click("btnRelay3");
                host.AssertText("btnRelay3", "M");
            }
        }

        // The prompt asks; De-activate sends the all-off update packet
        [Fact]
        public void CloseWithDeactivateSendsAllOff()
        {
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("FreqEZSetup").Element("OnConsoleClose").Value = "Prompt", FreqConfig).Start())
            using (UdpClient rpi = host.ListenAsRPi())
            {
                host.Close();

                host.AssertMessage("On program close, should the program de-activate all antenna relays?");
                string update = ConsoleHost.Received(rpi).Single(packet => packet.Contains("<PacketType>update</PacketType>"));
                Assert.Contains("<RequestedBits>0000000000000000</RequestedBits>", update);
                Assert.Contains("<RequestedBytes>****************</RequestedBytes>", update);
            }
        }

        // Keep sends nothing; statuses, labels, sources, size, place and RPi versions are saved
        [Fact]
        public void CloseWithKeepSavesConsoleState()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig).Start())
            using (UdpClient rpi = host.ListenAsRPi())
            {
                host.SendRPiInfo("*M**************", "0100000000000000", version: "4.5.6");
                host.AssertText("btnRelay2", "M");
                host.Ui(() => host.Find("tbRelay3").Text = "Yagi");
                host.Click("btnAuto1");
                ConsoleHost.Received(rpi);

                host.Close();

                Assert.DoesNotContain(ConsoleHost.Received(rpi), packet => packet.Contains("<PacketType>update</PacketType>"));
                XElement rpi1 = XElement.Load(ConsoleHost.SettingsPath).Element("RPi1");
                Assert.Equal("M", (string)rpi1.Element("Status2"));
                Assert.Equal("Yagi", (string)rpi1.Element("Label3"));
                Assert.Equal("Manual", (string)rpi1.Element("RPi1Source"));
                Assert.Equal("4.5.6", (string)rpi1.Element("RPi1Version"));
                Assert.Equal("{Width=660, Height=493}", (string)XElement.Load(ConsoleHost.SettingsPath).Element("FreqEZConsole").Element("CSize"));
            }
        }
    }
}
