using Xunit;

namespace FreqEZ_Band_Decoder.Tests
{
    public class ManualTests
    {
        const string FreqConfig = "<CONFIG><FREQSource><FREQ5>1400000-1450000,5</FREQ5></FREQSource></CONFIG>";

        // A click makes the output M and clears the group's other M; Ctrl-clicks cycle ON, OFF and none
        [Fact]
        public void ClickSetsManualAndCtrlClickCycles()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig, rpi: "").Start())
            {
                host.Click("btnRelay2");
                host.AssertText("btnRelay2", "M");
                host.AssertText("btnAuto1", "Manual");

                host.Click("btnRelay4");
                host.AssertText("btnRelay4", "M");
                host.AssertText("btnRelay2", "*");

                host.Click("btnRelay4", ctrl: true);
                host.AssertText("btnRelay4", "ON");
                host.Click("btnRelay4", ctrl: true);
                host.AssertText("btnRelay4", "OFF");
                host.Click("btnRelay4", ctrl: true);
                host.AssertText("btnRelay4", "*");
            }
        }

        // A MANUALPLUSSource entry switches its listed outputs with one click
        [Fact]
        public void ManualPlusSwitchesListedOutputs()
        {
            using (ConsoleHost host = new ConsoleHost(config: "<CONFIG><MANUALPLUSSource><Manual1>1,3,7</Manual1></MANUALPLUSSource></CONFIG>", rpi: "").Start())
            {
                host.Click("btnRelay1");
                host.AssertText("btnRelay1", "M");
                host.AssertText("btnRelay3", "M");
                host.AssertText("btnRelay7", "M");
                host.AssertText("btnRelay2", "*");
            }
        }

        // EZSource Manual makes the whole console manual: its groups cannot go back to Auto
        [Fact]
        public void ManualSourceLocksConsoleManual()
        {
            using (ConsoleHost host = new ConsoleHost(settings => settings.Element("FreqEZSetup").Element("EZSource").Value = "Manual", FreqConfig, rpi: "").Start())
            {
                host.Click("btnRelay2");
                host.AssertText("btnRelay2", "M");

                host.Click("btnAuto1");
                host.AssertText("btnAuto1", "Manual");
                host.AssertText("btnRelay2", "M");
            }
        }

        // The group's source button goes back to the console's source and clears its M outputs
        [Fact]
        public void AutoManualButtonTogglesGroup()
        {
            using (ConsoleHost host = new ConsoleHost(config: FreqConfig, rpi: "").Start())
            {
                host.Log("TXFreq=1420000");
                host.AssertText("btnRelay5", "r1");
                host.Click("btnRelay2");
                host.AssertText("btnRelay2", "M");
                host.AssertText("btnAuto1", "Manual");

                host.Click("btnAuto1");
                host.AssertText("btnAuto1", "Auto/FREQ");
                host.AssertText("btnRelay2", "*");
                host.AssertText("btnRelay5", "r1");
            }
        }
    }
}
