/*
 * Runs the main console window of a relay controller system. It loads the SETTINGS and CONFIG XML
 * files, or writes default ones, builds up to four groups of sixteen output buttons and labels,
 * and exchanges XML packets over UDP with up to four controllers. Logger packets arrive on one
 * background listener and controller status packets on another. Logger packets, mouse clicks,
 * source-button clicks and keep-alive ticks all run the same chain: SetRequestedBitsAndBytes,
 * IsConstraintsOrConflicts, SendRequestedBitsAndBytes and RefreshConsoleGroupBoxes, which share
 * the EZRPi, EZGpio, EZWin and currentRadioInfo state. The constructor fills the state arrays
 * before Load builds controls from them, and Shown must run before Resize lays anything out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Threading;
using System.Timers;

namespace FreqEZ_Band_Decoder
{
    public partial class EZConsole : Form
    {
        // The executing EZWindows.exe file path
        string strExeFilePath = Assembly.GetExecutingAssembly().Location;

        // Create paths for SETTINGS and CONFIG XML files, HELP.PDF = FreqEZ2Help.PDF file
        readonly string strXmlFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// All three file paths sit in the folder of the running assembly, so the XML and help
        /// files are found there whatever the working directory is. strXmlFilePath is that same
        /// folder, and InitializeComponent gives it to FileConfigWatcher as the folder to watch.
        /// </summary>
        readonly string strSettingsXmlFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FreqEZSettings.xml");
        readonly string strConfigXmlFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FreqEZConfig.xml");
        readonly string strHelpPdfFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FreqEZ2Help.pdf");
        /// <summary>
        /// The parsed CONFIG document. FileConfigWatcher_Changed replaces it on each reload,
        /// BtnFormCloseSave writes it back, and OnUpdateFromMouseClickSource searches its text form
        /// for MANUALPLUS entries.
        /// </summary>
        public XDocument gConfigXDocument;     // sets an XML Config file available globally
        /// <summary>
        /// The parsed SETTINGS document. Resize, Move, label edits and BtnFormCloseSave write into
        /// it in memory, but it reaches disk only when BtnFormCloseSave saves it.
        /// </summary>
        public XDocument gSettingsXDocument;   // Sets an XML File available globally
        public string gLogPacketString = "";   //  Set up globally.

        // Take a single copy of Connection Settings and initialize them at program load
        readonly BindableRPiInfo currentRPiInfo = new BindableRPiInfo();
        /// <summary>
        /// Latest logger state. Its RadioNr, ActiveRadioNr, Antenna and TXFreq pick which antenna
        /// list and which profile branch apply in nearly every later step. The keep-alive tick
        /// treats a RadioNr of 0 as no logger packet seen yet.
        /// </summary>
        readonly BindableRadioInfo currentRadioInfo = new BindableRadioInfo();
        /// <summary>
        /// Console-wide settings and output lookup tables (antenna lists, FREQ, N1MM and BCD output
        /// lists, profile, source, port). The constructor fills them from both XML documents.
        /// </summary>
        readonly EZWindows EZWin = new EZWindows();

        // Define an array of Windows EZ Settings RPi Class of user settings and status info
        readonly EZRaspberryPi[] EZRPi = new EZRaspberryPi[5];

        // Define an array of Windows EZ Settings Gpio Class of user settings and status info
        readonly EZGpioOutput[] EZGpio = new EZGpioOutput[65];

        // Arrays of the dynamically created console controls
        private readonly Button[] arrBtnEz = new Button[65];
        /// <summary>
        /// These arrays are sized 5 and 65 so that controller numbers 1–4 and output numbers 1–64
        /// index them directly without subtracting one. Load creates controls only from index 1
        /// upward, so slot 0 stays null.
        /// </summary>
        public GroupBox[] arrGbEz = new GroupBox[5];
        public Button[] arrBtnAuto = new Button[5];
        public Label[] arrLblTx = new Label[5];
        public TextBox[] arrTbEz = new TextBox[65];

        // Set the timer object to do Keep Alive ping messages every 15 seconds
        readonly System.Timers.Timer TimerRPiKeepAlive = new System.Timers.Timer(15000);

        // Set the timer object to check response status on enabled RPi controllers
        readonly System.Timers.Timer TimerRPiNoResponse = new System.Timers.Timer(50);
        /// <summary>
        /// Milliseconds a controller has to answer a sent packet. SendRequestedBitsAndBytes sets
        /// the late deadline to send time plus this value. TimerRPiNoResponse_Tick reports a FAIL
        /// once that deadline passes with no receive time close enough to the last send.
        /// </summary>
        public int pktLateInterval = 500;

        /// <summary>
        /// Set only in EZConsole_Shown. Resize does no layout work until then, because the group
        /// boxes it moves are created in Load. Load starts the two UDP listeners only while this
        /// flag is still false.
        /// </summary>
        public bool isEZConsoleFormShown;

        public uint sizeFreqArray = 64;

        /// <summary>
        /// Order matters in the constructor. Field initializers have already set the file paths
        /// that InitializeComponent hands to FileConfigWatcher. The XML must be read before EZWin
        /// and the arrays are filled. The EZRPi and EZGpio objects must exist before Load reads
        /// them to build the controls.
        /// </summary>
        public EZConsole()
        {
            // Set up the keep-alive and no-response timers
            TimerRPiKeepAlive.Elapsed += TimerRPiKeepAlive_Tick;
            // Keep-alive ticks repeat: AutoReset true keeps the timer firing every Interval until
            // it is stopped. It starts at 15000 ms here, Load lowers it to 5000 ms, and
            // SendRequestedBitsAndBytes later moves it between those two values.
            TimerRPiKeepAlive.AutoReset = true;
            TimerRPiKeepAlive.Stop();

            // The no-response timer is one-shot (AutoReset false) at 50 ms, and its tick handler
            // restarts it, so it polls about every 50 ms. It starts here, before the EZRPi array
            // is filled, which is why its handler checks each element for null.
            TimerRPiNoResponse.Elapsed += TimerRPiNoResponse_Tick;
            TimerRPiNoResponse.AutoReset = false;
            TimerRPiNoResponse.Start();

            // Sets up the console Form and all its element - mandatory for all Windows Forms
            InitializeComponent();
            // Placeholder version text until the settings file supplies WinVersion a few steps
            // below.
            this.lblWinVersion.Text = "0.0.0";

            // Load and display definitions of any existing SETTINGS and CONFIG files
            gSettingsXDocument = XDocument.Parse(ReadSettingsXmlFile());
            // Both readers return only the root element as a string, creating a default file first
            // when none exists. The documents held here therefore carry no XML declaration and no
            // comments outside the root. A malformed file ends the process inside the reader, so
            // parsing here receives well-formed text.
            gConfigXDocument = XDocument.Parse(ReadConfigXmlFile());

            // Get any available attribute settings from the XML file and set the user (shared) Setting Attributes
            EZWin.SetSettingsObjectAttributes(gSettingsXDocument);
            // SETTINGS feeds EZWin's console and setup values, and CONFIG feeds its FREQ, N1MM and
            // BCD output tables. Both must run before Source, SingleOpProfile and IsTopMost are
            // read below.
            EZWin.SetConfigObjectAttributes(gConfigXDocument);
            // ReadSettingsXmlFile makes sure FreqEZConsole/WinVersion exists, adding "0.0.0" when
            // it is missing, so this lookup finds the element. Load later appends the same text to
            // the window title.
            this.lblWinVersion.Text = gSettingsXDocument.Root.Element("FreqEZConsole").Element("WinVersion").Value;

            // Start the reoccuring Keep-Alive timer
            TimerRPiKeepAlive.Stop(); TimerRPiKeepAlive.Start();

            // Congigure the label at top of FreqEZ console to agree with the Source
            if (EZWin.Source == "Manual") { lblR1TxRx.Text = "Manual Mode"; lblR2TxRx.Text = ""; }

            //  If in single radio mode, hide the radio 2 label
            if (EZWin.SingleOpProfile == "SO1O") { lblR2TxRx.Visible = false; } else { lblR2TxRx.Visible = true; }

            // Show the console as a form that's always on top
            this.TopMost = EZWin.IsTopMost;

            // Get defaults, hard-coded defaults, for the user setting attributes about this message.
            for (int loopRPiNr = 0; loopRPiNr <= 4; loopRPiNr++)
            {
                // Create a RPi object with attributes from the settings XML file of User settings
                EZRPi[loopRPiNr] = new EZRaspberryPi();
                // Index 0 is created as well, but SetRPiSettingsAttributes sets its RPiNr to 1 and
                // returns before reading any XML. Only controllers 1–4 take values from the
                // SETTINGS file.
                SetRPiSettingsAttributes(gSettingsXDocument, loopRPiNr);
            }

            //  Create the Gpio objects with attributes from the XML User settings file (SETTINGS) and the Config file (CONFIG)
            for (int loopGpioNr = 0; loopGpioNr <= 64; loopGpioNr++)
            {
                // Outputs 0–64 are created. Output 0 only receives defaults and the "-" label,
                // because CreateXMLSettingsFile writes no Label0 element.
                EZGpio[loopGpioNr] = new EZGpioOutput();
                // The settings call gives each output its label, its saved status character and
                // any macro code found in the label. The config call then adds the Constraints
                // list for the same output number.
                SetGpioSettingsAttributes(gSettingsXDocument, loopGpioNr);
                SetGpioConfigAttributes(gConfigXDocument, loopGpioNr);
            }
        }

        private void BindControls()
        {

        }

        /// <summary>
        /// Returns the CONFIG root as text. A missing file is first written with defaults, after a
        /// message box. When the file cannot be parsed, the user sees the parser message and the
        /// process exits with code 1, so a caller never receives the empty string left by a failed
        /// parse.
        /// </summary>
        public string ReadConfigXmlFile()
        {
            string localFileBufferString = "";

            // The existence check runs on every read, including reloads from
            // FileConfigWatcher_Changed. A deleted CONFIG file is therefore recreated with
            // defaults instead of failing the load.
            if (!File.Exists(this.strConfigXmlFilePath))
            {
                CreateXMLConfigFile(this.strConfigXmlFilePath);
            }

            //
            // Load and parse the CONFIG XML
            //
            try
            {
                // Loads the entire CONFIG xml file as a string
                localFileBufferString = Convert.ToString(XDocument.Load(this.strConfigXmlFilePath).Root);

                // Test loading the XML file - this will trigger a try catch if the XML file isn't valid
                _ = XElement.Parse(localFileBufferString);
            }
            catch (XmlException e)
            {
                // XDocument.Load itself throws XmlException on malformed input, so this branch
                // covers both the load and the re-parse of the root text.
                MessageBox.Show(new Form { TopMost = true }, "Error reading FreqEZConfig.xml file.\r\n" + e.Message + "\r\nClose the FreqEZ Console and use a text editor to correct any XML formatting errors.\r\n\r\nIf all else fails, rename FreqEZConfig.xml to a .bak suffix and FreqEZ will create a new file for you with correct formatting.", "FreqEZ XML ERROR - syntax error in Config XML file!");
                // The console cannot run without its config: close it
                Environment.Exit(1);
            }

            return localFileBufferString;
        }

        /// <summary>
        /// Returns the SETTINGS root as text after upgrading older files in place. Each RPi block
        /// gets a valid NrOfOutputs and a non-blank Version, and FreqEZConsole gets a non-blank
        /// WinVersion. Each repair is saved to disk at once, so a repaired file needs no repair on
        /// the next start. Parse errors end the process with code 1.
        /// </summary>
        public string ReadSettingsXmlFile()
        {
            string localFileBufferString = "";

            // A missing SETTINGS file is written with defaults before the load below, so the
            // console can start on a fresh install.
            if (!File.Exists(this.strSettingsXmlFilePath))
            {
                CreateXMLSettingsFile(this.strSettingsXmlFilePath);
            }

            //
            // Load and parse the SETTINGS XML to extract the Console status info
            //
            try
            {
                // Loads the entire SETTINGS xml file as a string
                localFileBufferString = Convert.ToString(XDocument.Load(this.strSettingsXmlFilePath).Root);

                // Test loading of the XML file and give error if it is corrupt
                XElement tmpXdocumentSettings = XElement.Parse(localFileBufferString);

                // Confirm if NrOfOutputs exist in an old settings file, and, if not, write default of 16 to the RPi NrOfOutputs settings XML attributes
                for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    // The first read always looks at RPi1 and is then overwritten by the branch
                    // for the current loop number. Each pass therefore tests the element that
                    // belongs to RPi1, RPi2, RPi3 and RPi4 in turn.
                    string testStringRPiNrOfOutputs = (string)tmpXdocumentSettings.Element("RPi1").Element("RPi1NrOfOutputs");
                    if (loopRPiNr == 1) testStringRPiNrOfOutputs = (string)tmpXdocumentSettings.Element("RPi1").Element("RPi1NrOfOutputs");
                    else if (loopRPiNr == 2) testStringRPiNrOfOutputs = (string)tmpXdocumentSettings.Element("RPi2").Element("RPi2NrOfOutputs");
                    else if (loopRPiNr == 3) testStringRPiNrOfOutputs = (string)tmpXdocumentSettings.Element("RPi3").Element("RPi3NrOfOutputs");
                    else if (loopRPiNr == 4) testStringRPiNrOfOutputs = (string)tmpXdocumentSettings.Element("RPi4").Element("RPi4NrOfOutputs");
                    // If NrOfOutputs is missing
                    if (testStringRPiNrOfOutputs == null)
                    {   // Set the NrOfOutputs element to 16
                        // A missing NrOfOutputs is created as "16" and placed right after that
                        // block's IPPort element, matching the element order that
                        // CreateXMLSettingsFile writes.
                        XElement nrOfOutputs = new XElement("RPi" + Convert.ToString(loopRPiNr) + "NrOfOutputs", "16");
                        tmpXdocumentSettings.Element("RPi" + Convert.ToString(loopRPiNr)).Element("RPi" + Convert.ToString(loopRPiNr) + "IPPort").AddAfterSelf(new XElement(nrOfOutputs));
                        // Save to keep this record stored
                        tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                    }
                    // If NrOfOutputs is invalid, 0, or not 16 or 8
                    else if (testStringRPiNrOfOutputs == "" | (testStringRPiNrOfOutputs != "16" & testStringRPiNrOfOutputs != "8"))
                    {
                        // Only "16" and "8" are accepted, so any other text such as "12" or "0"
                        // becomes "16". Load multiplies this value by 21 pixels per output to size
                        // each group box, so it must stay a parsable number.
                        tmpXdocumentSettings.Element("RPi" + Convert.ToString(loopRPiNr)).Element("RPi" + Convert.ToString(loopRPiNr) + "NrOfOutputs").Value = "16";
                        // Save to keep this record stored
                        tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                    }
                    
                    // Reload the localFileBufferString with the new modified XDocument
                    localFileBufferString = Convert.ToString(tmpXdocumentSettings);
                }

                // Confirm if Version exists in an old settings file, and, if not, write "0.0.0" to the RPi Version settings XML attributes
                for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    // Same read-then-overwrite pattern as above, here for the Version element of
                    // RPi1..RPi4.
                    string testStringRPiVersion = (string)tmpXdocumentSettings.Element("RPi1").Element("RPi1Version");
                    if (loopRPiNr == 1) testStringRPiVersion = (string)tmpXdocumentSettings.Element("RPi1").Element("RPi1Version");
                    else if (loopRPiNr == 2) testStringRPiVersion = (string)tmpXdocumentSettings.Element("RPi2").Element("RPi2Version");
                    else if (loopRPiNr == 3) testStringRPiVersion = (string)tmpXdocumentSettings.Element("RPi3").Element("RPi3Version");
                    else if (loopRPiNr == 4) testStringRPiVersion = (string)tmpXdocumentSettings.Element("RPi4").Element("RPi4Version");

                    // If RPi Version is missing
                    if (testStringRPiVersion == null)
                    {   // Set the Version element to 0.0.0
                        // A missing Version is inserted as "0.0.0" directly after the block's
                        // Caption element. Despite its name, this local holds the Version element.
                        XElement nrOfOutputs = new XElement("RPi" + Convert.ToString(loopRPiNr) + "Version", "0.0.0");
                        tmpXdocumentSettings.Element("RPi" + Convert.ToString(loopRPiNr)).Element("RPi" + Convert.ToString(loopRPiNr) + "Caption").AddAfterSelf(new XElement(nrOfOutputs));
                        // Save to keep this record stored
                        tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                    }
                    // If RPi Version is blank
                    else if (testStringRPiVersion == "")
                    {
                        tmpXdocumentSettings.Element("RPi" + Convert.ToString(loopRPiNr)).Element("RPi" + Convert.ToString(loopRPiNr) + "Version").Value = "0.0.0";
                        // Save to keep this record stored
                        tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                    }
                }

                // Confirm if WinVersion exists in an old settings file, and, if not, write "0.0.0" to the WinVersion settings XML attribute
                string testStringWinVersion = (string)tmpXdocumentSettings.Element("FreqEZConsole").Element("WinVersion");
                // If missing
                if (testStringWinVersion == null)
                {   // Set the WinVersion element 
                    // A missing WinVersion is created as "0.0.0" and placed after CSize inside
                    // FreqEZConsole. The constructor reads this element straight after the reader
                    // returns.
                    XElement winVersion = new XElement("WinVersion", "0.0.0");
                    tmpXdocumentSettings.Element("FreqEZConsole").Element("CSize").AddAfterSelf(new XElement(winVersion));
                    // Save to keep this record stored
                    tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                    // Reload the localFileBufferString with the new modified XDocument
                    localFileBufferString = Convert.ToString(tmpXdocumentSettings);
                }
                // If version is blank
                else if (testStringWinVersion == "")
                {   // Set the WinVersion element 
                    tmpXdocumentSettings.Element("FreqEZConsole").Element("WinVersion").Value = "0.0.0";
                    // Save to keep this record stored
                    tmpXdocumentSettings.Save(this.strSettingsXmlFilePath);
                }
                // Reload the localFileBufferString with the new modified XDocument
                localFileBufferString = Convert.ToString(tmpXdocumentSettings);
            }
            catch (XmlException e)
            {
                // Same exit path as the CONFIG reader: the message names the settings file, and
                // Environment.Exit(1) ends the process before any caller uses the return value.
                MessageBox.Show(new Form { TopMost = true }, "Error reading FreqEZSettings.xml file.\r\n" + e.Message + "\r\nClose the FreqEZ Console and use a text editor to correct any XML formatting errors.\r\n\r\nIf all else fails, rename the FreqEZSettings.xml file to a .bak suffix and FreqEZ will create a new file for you with correct formatting.", "FreqEZ XML ERROR -  syntax error in Settings XML file!");
                // The console cannot run without its settings: close it
                Environment.Exit(1);
            }

            return localFileBufferString;
        }

        /// <summary>
        /// Writes a complete default SETTINGS file. It has one FreqEZConsole block, one FreqEZSetup
        /// block and four RPi blocks. Each RPi block holds sixteen Label and sixteen Status
        /// elements, numbered globally 1–64. Only RPi1 is enabled, and only its first ten labels
        /// get band names. The message box comes first, so this call blocks until the user presses
        /// OK.
        /// </summary>
        public void CreateXMLSettingsFile(string localFileName)
        {
            // Sixteen outputs per controller times four controllers gives the 64 global output
            // numbers that the console arrays and loops assume.
            int countNrOfOutputs = 16;
            int countNrOfRPis = 4;

            // This runs from the constructor, so the user sees the message before the console
            // window appears.
            MessageBox.Show(new Form { TopMost = true }, "The FreqEZSettings.xml SETTINGS file is missing.\r\n\r\nFreqEZ will create a new file for you with some default settings. When the FreqEZ Console opens, click on >Setup to configure your station's Raspberry Pi Controllers.", "FreqEZ MISSING FILE - the FreqEZSettings file", MessageBoxButtons.OK);

            // OK, create a new XML settings file
            XmlTextWriter textWriter = new XmlTextWriter(localFileName, Encoding.UTF8);
            // WriteStartDocument(true) writes the declaration with standalone="yes". Indented
            // two-space formatting keeps the file readable when edited by hand.
            textWriter.WriteStartDocument(true);
            textWriter.Formatting = Formatting.Indented;
            textWriter.Indentation = 2;

            // SETTINGS is the root name that SetRPiSettingsAttributes checks before it reads any
            // controller values.
            textWriter.WriteStartElement("SETTINGS");

            textWriter.WriteComment("EZSettings.xml file is automatically refreshed by the program when exiting.");
            textWriter.WriteComment("Under normal circumstances you should not need to edit this file.");
            textWriter.WriteComment("If you edit this file while FreqEZ is running, then close FreqEZ, your changes will be over-written.");

            // FreqEZConsole holds the window placement that Load reads, and later also the
            // WinVersion element that ReadSettingsXmlFile adds.
            textWriter.WriteStartElement("FreqEZConsole");
            textWriter.WriteStartElement("CLocation");
            // The location text keeps the "{X=" and "Y=" markers that Load passes to
            // GetIntegerFromString, so this default parses to 100 and 100.
            textWriter.WriteString("{X=100,Y=100}");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("CSize");
            // GetIntegerFromString removes the spaces in this size text before parsing, so it
            // yields 660 and 493, the same as the unspaced "{Width=…, Height=…}" form that Resize
            // and the save later write.
            textWriter.WriteString("{ Width = 660, Height = 493}");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("IsTopMost"); textWriter.WriteString("false");
            textWriter.WriteEndElement();
            textWriter.WriteEndElement();

            // FreqEZSetup holds the setup window placement and the console-wide options that the
            // constructor reads into EZWin.
            textWriter.WriteStartElement("FreqEZSetup");
            textWriter.WriteStartElement("SLocation"); textWriter.WriteString("{X=205,Y=250}");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("SSize"); textWriter.WriteString("{ Width = 402, Height = 505}");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("EZIPPort"); textWriter.WriteString("12060");
            textWriter.WriteEndElement();
            // Auto/FREQ is one of the source names compared throughout the console, along with
            // Auto/N1MM, Auto/BCD and Manual.
            textWriter.WriteStartElement("EZSource"); textWriter.WriteString("Auto/FREQ");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("EZIsSlave"); textWriter.WriteString("false");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("EZShowPackets"); textWriter.WriteString("true");
            textWriter.WriteEndElement();
            // SO1O is the single-radio profile: the constructor hides the r2 label for it, and
            // Load shows the one-radio description.
            textWriter.WriteStartElement("SingleOpProfile"); textWriter.WriteString("SO1O");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("OnConsoleClose"); textWriter.WriteString("Prompt");
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("ConsoleDisconnect"); textWriter.WriteString("60");
            textWriter.WriteEndElement();
            textWriter.WriteEndElement(); // Console

            // This creates seperate XML data for four EZRPi controllers
            textWriter.WriteComment("FreqEZ Settings for four RPi Controllers.");
            textWriter.WriteComment("CAPTION is the RPi name on the Settings window tab.");
            textWriter.WriteComment("LABEL is the title you enter for each Relay.");
            textWriter.WriteComment("STATUS is the description of each Relay state: *, on, ON, or OFF");

            // Hard-coded values for startup...
            for (int loopRPiNr = 1; loopRPiNr < 1 + countNrOfRPis; loopRPiNr++)
            {
                // Element names carry the controller number, for example RPi3Caption and
                // RPi3IsEnabled. SetRPiSettingsAttributes rebuilds the same names from "RPi" plus
                // the number, so changing this naming would stop those settings from loading.
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr));
                textWriter.WriteComment("FreqEZ Settings for RPi Controller #" + Convert.ToString(loopRPiNr));
                // Captions default to "EZ RPi n". Load uses the caption as the group box title.
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "Caption"); textWriter.WriteString("EZ RPi " + Convert.ToString(loopRPiNr));
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "Version"); textWriter.WriteString("0.0.0");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "Source"); textWriter.WriteString("Auto/FREQ");
                textWriter.WriteEndElement();
                //
                if (loopRPiNr == 1)
                {
                    // Only controller 1 starts enabled, so a fresh install shows one group box,
                    // and Load sets MaxGpioNr to 16.
                    textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "IsEnabled");
                    textWriter.WriteString("true");
                    textWriter.WriteEndElement();
                }
                else
                {
                    textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "IsEnabled");
                    textWriter.WriteString("false");
                    textWriter.WriteEndElement();
                }
                //
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "IPAddress"); textWriter.WriteString("192.168.1.12" + Convert.ToString(2 + loopRPiNr));
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "IPPort"); textWriter.WriteString("13066");
                textWriter.WriteEndElement();

                // New files are written with 16 outputs. ReadSettingsXmlFile only adds or repairs
                // this element for older files.
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "NrOfOutputs"); textWriter.WriteString("16");
                textWriter.WriteEndElement();

                // Per-controller ShowPackets decides whether the full packet text is logged for
                // that controller, or only a summary line.
                textWriter.WriteStartElement("RPi" + Convert.ToString(loopRPiNr) + "ShowPackets"); textWriter.WriteString("false");
                textWriter.WriteEndElement();


                // RPi1's labels get fixed band names for outputs 1–10 and "-" for outputs 11–16.
                for (int loopGpioNr = 1; loopGpioNr < 1 + countNrOfOutputs; loopGpioNr++)
                {
                    if (loopRPiNr == 1)
                    {
                        switch (loopGpioNr)
                        {
                            case 1:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("160 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 2:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("80 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 3:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("40 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 4:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("30 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 5:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("20 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 6:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("17 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 7:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("15 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 8:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("12 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 9:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("10 meters");
                                textWriter.WriteEndElement();
                                break;
                            case 10:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("6 meters");
                                textWriter.WriteEndElement();
                                break;
                            default:
                                textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr));
                                textWriter.WriteString("-");
                                textWriter.WriteEndElement();
                                break;
                        }
                    }
                    else
                    {
                        // Other controllers number their labels globally. For RPi3, local outputs
                        // 1–16 become Label33–Label48, since 1 + 16 × (3 − 1) = 33.
                        textWriter.WriteStartElement("Label" + Convert.ToString(loopGpioNr + (countNrOfOutputs * (loopRPiNr - 1))));
                        textWriter.WriteString("-");
                        textWriter.WriteEndElement();
                    }
                }

                // Hard-coded values for startup...
                for (int loopGpioNr = 1; loopGpioNr < 1 + countNrOfOutputs; loopGpioNr++)
                {
                    // Every output starts with "*" as its saved status. BtnFormCloseSave later
                    // overwrites these with each button's displayed text.
                    textWriter.WriteStartElement("Status" + Convert.ToString(loopGpioNr + (countNrOfOutputs * (loopRPiNr - 1))));
                    textWriter.WriteString("*");
                    textWriter.WriteEndElement();
                }

                textWriter.WriteEndElement(); // RPi#
            } // Four EZRPI

            textWriter.WriteEndElement(); // SETTINGS

            // WriteEndDocument closes any open elements, and Close flushes and releases the file,
            // so the reader that called this method can load it straight afterwards.
            textWriter.WriteEndDocument();
            textWriter.Close();
        }

        /// <summary>
        /// Writes a default CONFIG file with four output tables: FREQSource (FREQ1–FREQ20),
        /// N1MMSource (N1MM0–N1MM19), BCDSource (BCD0–BCD15) and Constraints
        /// (Constraint1–Constraint16). It also writes comments about a MANUALPLUS section, but not
        /// the section itself. The two comments before the CONFIG root are dropped from the
        /// in-memory copy, because ReadConfigXmlFile keeps only the root.
        /// </summary>
        public void CreateXMLConfigFile(string localFileName)
        {
            int countNrOfFREQ = 20;  // Fixed for our TS950,  this could be 1 - > 255
            int countNrOfN1MM = 20;  // Fixed for N1MM List of Antennas,  this could be 0 -> 63

            int countNrOfBCD = 16;   // Fixed for our TS950

            int countConstraints = 16;   // Fixed for our TS950

            MessageBox.Show(new Form { TopMost = true }, "The FreqEZConfig.xml CONFIG file is missing.\r\n\r\nFreqEZ will create a new Config file for you with some default settings. After configuring your station's Raspberry Pi Controllers in the >Setup menu, click on >Setup >Config to customize the output assignments for your station.", "FreqEZ MISSING FILE - the FreqEZConfig file", MessageBoxButtons.OK);

            // OK, create a new XML config file
            XmlTextWriter textWriter = new XmlTextWriter(localFileName, Encoding.UTF8);
            textWriter.WriteStartDocument(true);
            textWriter.Formatting = Formatting.Indented;
            textWriter.Indentation = 2;

            // WriteComments in the Config section
            textWriter.WriteComment("FreqEZConfig.xml file is edited when you press the gear icon in the FreqEZ Setup dialog window.");
            textWriter.WriteComment("After saving your changes, FreqEZ will automatically refresh within 15 seconds.");

            // And start it
            textWriter.WriteStartElement("CONFIG");

            // Set up FREQSource, the list of frequency driven activated outputs
            textWriter.WriteComment("FREQSource: Relays based on Frequency, the Frequency followed by the list of one of more relays to activate");
            textWriter.WriteComment("SAMPLE file lists some examples, but FREQSource can range from 1 to 255");
            textWriter.WriteStartElement("FREQSource");
            // The loop runs from 1 to 20. Only FREQ1–FREQ10 get a frequency range and an output
            // number; the rest get "0,0".
            for (int loopNr = 1; loopNr < 1 + countNrOfFREQ; loopNr++)
            {
                switch (loopNr)
                {
                    case 1:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        // Each value is a range in the form low-high, followed by a comma and the
                        // output number to activate.
                        textWriter.WriteString("180000-200000,1");
                        textWriter.WriteEndElement();
                        break;
                    case 2:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("350000-400000,2");
                        textWriter.WriteEndElement();
                        break;
                    case 3:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("700000-750000,3");
                        textWriter.WriteEndElement();
                        break;
                    case 4:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("1000000-1015000,4");
                        textWriter.WriteEndElement();
                        break;
                    case 5:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("1400000-1450000,5");
                        textWriter.WriteEndElement();
                        break;
                    case 6:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("1800000-1900000,6");
                        textWriter.WriteEndElement();
                        break;
                    case 7:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("2100000-2200000,7");
                        textWriter.WriteEndElement();
                        break;
                    case 8:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("2400000-2600000,8");
                        textWriter.WriteEndElement();
                        break;
                    case 9:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("2800000-3000000,9");
                        textWriter.WriteEndElement();
                        break;
                    case 10:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("5000000-5400000,10");
                        textWriter.WriteEndElement();
                        break;
                    default:
                        textWriter.WriteStartElement("FREQ" + Convert.ToString(loopNr));
                        textWriter.WriteString("0,0");
                        textWriter.WriteEndElement();
                        break;
                }
            }
            textWriter.WriteEndElement();


            // Set up N1MMsource, the list of relays activated by the antenna number from N1MM
            textWriter.WriteComment("N1MMsource: Relays based on Antenna numbers from N1MM's Configurer. List of one or more relays to activate");
            textWriter.WriteComment("SAMPLE file lists 20, but N1MMsource can range from 0 to 63");
            textWriter.WriteStartElement("N1MMSource");
            // N1MM antenna numbers start at 0, so N1MM0 maps to output 1 and N1MM15 to output 16,
            // while entries 16–19 get "0". OnUpdateFromLogSource indexes the loaded list by the
            // logger's antenna number.
            for (int loopNr = 0; loopNr < countNrOfN1MM; loopNr++)
            {
                if (loopNr < 16)
                {   // We start the sample the first 16 relays associated with N1MM's list of antenna numbers
                    textWriter.WriteStartElement("N1MM" + Convert.ToString(loopNr));
                    textWriter.WriteString(Convert.ToString(loopNr + 1));
                    textWriter.WriteEndElement();
                }
                else
                {
                    textWriter.WriteStartElement("N1MM" + Convert.ToString(loopNr));
                    textWriter.WriteString("0");
                    textWriter.WriteEndElement();
                }
            }
            textWriter.WriteEndElement();


            // Set up BCDsource
            textWriter.WriteComment("BCDsource: Relays based on BCD lines from the radio or a PC parallel port. The list of one or more relays to activate");
            textWriter.WriteComment("SAMPLE file lists 16, BCDSource list from 0 to 15, the range of values from four BCD lines");
            textWriter.WriteStartElement("BCDSource");
            // Four BCD lines give the values 0–15, so BCD0–BCD15 cover every combination. Each
            // entry maps to output value + 1, for example BCD3 maps to output 4.
            for (int loopNr = 0; loopNr < countNrOfBCD; loopNr++)
            {
                textWriter.WriteStartElement("BCD" + Convert.ToString(loopNr));
                textWriter.WriteString(Convert.ToString(loopNr + 1));
                textWriter.WriteEndElement();
            }
            textWriter.WriteEndElement();

            textWriter.WriteComment("MANUALPLUSSource: Multiple output activations with a single mouse click:");
            textWriter.WriteComment("By default, a manual mouse click only activates that output");
            textWriter.WriteComment("FreqEZ's MANUALPLUS feature activates multiple outputs with a single mouse click");
            textWriter.WriteComment("See documentation about adding a <MANUALPLUSSource> element to your config XML file");

            // Finally, the configuration section for Constraints
            textWriter.WriteComment("");

            textWriter.WriteComment("CONSTRAINTS: Antenna Lockout:");
            textWriter.WriteComment("The list of Constraining relays that, if activated, would prevent the Constrained relay from activating");
            textWriter.WriteComment("SAMPLE file lists 16, but Constraints can describe any relay from 1 to 64");
            textWriter.WriteComment("IMPORTANT: A value of 0 (zero) indicates no Constraints");
            textWriter.WriteStartElement("Constraints");
            // Constraint1–Constraint16 all start at "0", which IsConstraintsOrConflicts treats as
            // no constraint. SetGpioConfigAttributes reads ConstraintN into output N's
            // Constraints.
            for (int loopConstr = 1; loopConstr < 1 + countConstraints; loopConstr++)
            {
                textWriter.WriteStartElement("Constraint" + Convert.ToString(loopConstr));
                textWriter.WriteString("0");
                textWriter.WriteEndElement();
            }
            textWriter.WriteEndElement(); // All constraint inputs

            // Closes the CONFIG root. Close below flushes the file for the reader that follows.
            textWriter.WriteEndElement();

            textWriter.WriteEndDocument();
            textWriter.Close();
        }

        /// <summary>
        /// Resets controller localRPiNr to fixed defaults. It then overwrites Caption, Source,
        /// IsEnabled, IPAddress, IPPort, NrOfOutputs and ShowPackets from the matching RPiN block,
        /// each only where that element exists. The sixteen-character "*" and "0" strings match the
        /// sixteen outputs per controller that later Substring loops index.
        /// </summary>
        public void SetRPiSettingsAttributes(XDocument localXDocument, int localRPiNr)
        {
            // Write all of the hard-coded default settings.  Values here only get overwritten by an existing XML file.
            EZRPi[localRPiNr].RPiNetName = "";
            // The Name doubles as the XML element prefix: "RPi2" finds the RPi2 block and its
            // RPi2Caption element.
            EZRPi[localRPiNr].Name = "RPi" + Convert.ToString(localRPiNr);
            EZRPi[localRPiNr].RPiNr = Convert.ToByte(localRPiNr);
            EZRPi[localRPiNr].RadioNr = 1;
            // "16" stays in place when the file has no NrOfOutputs element.
            EZRPi[localRPiNr].NrOfOutputs = "16";
            EZRPi[localRPiNr].RPiVersion = "0.0.0";

            EZRPi[localRPiNr].RcvdPacketCount = 0;
            EZRPi[localRPiNr].ErrorCount = 0;

            // Sixteen "*" characters, one per output of the controller, mean that no status is
            // requested.
            EZRPi[localRPiNr].RequestedStatusBytes = "****************";
            EZRPi[localRPiNr].SentStatusBytes = "****************";
            EZRPi[localRPiNr].AssignedBytes = "****************";

            // 15 is the top of the 0–15 BCD range. It is the starting BCD value and also goes into
            // the checksum input.
            EZRPi[localRPiNr].RcvdBCDValue = 15;
            EZRPi[localRPiNr].SentBCDValue = 15;
            // Starting checksum string, sent until SetSentCheckSumMD5 replaces it.
            EZRPi[localRPiNr].CalculatedCheckSumMD5 = "9aaf65c09f4e54803db3c3cd0b5d5886";
            EZRPi[localRPiNr].RcvdCheckSum = 0;
            EZRPi[localRPiNr].NetworkBytes = "****************";
            EZRPi[localRPiNr].RcvdIsTx = false;

            // Starts as "request". SetSentCheckSumMD5 switches it to "keep-alive" whenever the
            // hash is the same as at the previous send.
            EZRPi[localRPiNr].SentPacketType = "request";
            EZRPi[localRPiNr].SentIsTransmitting = false;
            EZRPi[localRPiNr].RequestedRelayBits = "0000000000000000";
            EZRPi[localRPiNr].RequestedRelayBitsR1 = "0000000000000000";
            EZRPi[localRPiNr].SentRelayBitsR1 = "0000000000000000";
            EZRPi[localRPiNr].RcvdPacketDataR1 = "";
            EZRPi[localRPiNr].SentPacketDataR1 = "";
            // Receive times start at the current time, so a reply counts as late only when a later
            // send is more than pktLateInterval newer than this.
            EZRPi[localRPiNr].RcvdPacketUTCR1 = DateTime.UtcNow;

            EZRPi[localRPiNr].RequestedRelayBitsR2 = "0000000000000000";
            EZRPi[localRPiNr].SentRelayBitsR2 = "0000000000000000";
            EZRPi[localRPiNr].RcvdPacketDataR2 = "waiting to receive first packet";
            EZRPi[localRPiNr].SentPacketDataR2 = "waiting to send first packet";
            EZRPi[localRPiNr].RcvdPacketUTCR2 = DateTime.UtcNow;

            // EZRPi[0] is the general entry; it has no settings of its own
            if (EZRPi[localRPiNr].RPiNr == 0) { EZRPi[localRPiNr].RPiNr = 1; return; }

            // If the Settings XML file exists, then load the settings into memory.
            if (localXDocument.Root.Name.ToString() == "SETTINGS")
            {
                // Read the attributes from the Settings.XML file and pass them to the current state structures
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "Caption") != null)
                {
                    // Each element is read only when present. The explicit string cast of a
                    // missing element yields null, so an older file without one leaves that
                    // property at its previous value.
                    EZRPi[localRPiNr].Caption = localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "Caption").Value;
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "Source") != null)
                {
                    EZRPi[localRPiNr].Source = localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "Source").Value;
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IsEnabled") != null)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; any other
                    // text throws FormatException here.
                    EZRPi[localRPiNr].IsEnabled = Convert.ToBoolean(localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IsEnabled").Value);
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IPAddress") != null)
                {
                    EZRPi[localRPiNr].IPAddress = localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IPAddress").Value;
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IPPort") != null)
                {
                    EZRPi[localRPiNr].IPPort = localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "IPPort").Value;
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "NrOfOutputs") != null)
                {
                    // NrOfOutputs is kept as text; Load converts it to an integer to size the
                    // group box.
                    EZRPi[localRPiNr].NrOfOutputs = localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "NrOfOutputs").Value;
                }
                if ((string)localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "ShowPackets") != null)
                {
                    EZRPi[localRPiNr].ShowPackets = Convert.ToBoolean(localXDocument.Root.Element(EZRPi[localRPiNr].Name).Element(EZRPi[localRPiNr].Name + "ShowPackets").Value);
                }
            }
        }

        /// <summary>
        /// Sets output localGpioNr's label and saved status from the SETTINGS document, then
        /// derives its macro code from the label. The search text includes the closing "&gt;", so
        /// "&lt;Label1&gt;" does not match "&lt;Label10&gt;" and each number finds only its own
        /// element.
        /// </summary>
        private void SetGpioSettingsAttributes(XDocument localXDocument, int localGpioNr)
        {
            // First fetch the existing SETTINGS XML...
            string tmpXmlSettingsOrConfigString = Convert.ToString(localXDocument);

            // Defaults are set first, so an output with no label or status element still has a
            // complete, inactive state.
            EZGpio[localGpioNr].labelText = "-";
            EZGpio[localGpioNr].buttonChar = "*";
            EZGpio[localGpioNr].buttonText = "*";
            EZGpio[localGpioNr].IsActivated = false;
            EZGpio[localGpioNr].RequestedStatusByte = "*";
            EZGpio[localGpioNr].AssignedStatusByte = "*";
            EZGpio[localGpioNr].AssignedNetworkByte = "*";
            EZGpio[localGpioNr].RequestedRelayBit = false;
            EZGpio[localGpioNr].AssignedRelayBit = false;
            EZGpio[localGpioNr].AssignedNetworkBit = false;

            if (tmpXmlSettingsOrConfigString.IndexOf("<Label" + Convert.ToString(localGpioNr) + ">") >= 0)
            {
                // Descendants searches the whole tree, so the element is found inside whichever
                // RPi block holds it, and First takes the first match.
                EZGpio[localGpioNr].labelText = localXDocument.Root.Descendants("Label" + Convert.ToString(localGpioNr)).First().Value;
            }
            else { EZGpio[localGpioNr].labelText = "-"; }
            // Status elements hold the displayed button text saved by BtnFormCloseSave, such as
            // "r1" or "M". It goes only into buttonChar, which Load later resets to "*".
            if (tmpXmlSettingsOrConfigString.IndexOf("<Status" + Convert.ToString(localGpioNr) + ">") >= 0)
            {
                EZGpio[localGpioNr].buttonChar = localXDocument.Root.Descendants("Status" + Convert.ToString(localGpioNr)).First().Value;
            }
            else { EZGpio[localGpioNr].buttonChar = "*"; }

            // Read the label for Macros so that we can set the initial IsAMacro and RequestedStatusByteMacro attributes on the labels
            if (EZGpio[localGpioNr].labelText.Contains("{IsR1}"))
            {
                // Macro tokens in a label map to single codes: {IsR1} to A, {IsR2} to B, {IsRx} to
                // R, {IsTx} to T, {IsR1Lk} to J, {IsR2Lk} to K, {IsAuxAnt} to N. The first token
                // found in this order wins, so "Amp {IsTx}" gives T. Load and
                // OnAntRelayLabel_TextChanged repeat the same mapping.
                EZGpio[localGpioNr].RequestedStatusByteMacro = "A"; EZGpio[localGpioNr].IsAMacroChar = "A"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsR2}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "B"; EZGpio[localGpioNr].IsAMacroChar = "B"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsRx}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "R"; EZGpio[localGpioNr].IsAMacroChar = "R"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsTx}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "T"; EZGpio[localGpioNr].IsAMacroChar = "T"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsR1Lk}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "J"; EZGpio[localGpioNr].IsAMacroChar = "J"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsR2Lk}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "K"; EZGpio[localGpioNr].IsAMacroChar = "K"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else if (EZGpio[localGpioNr].labelText.Contains("{IsAuxAnt}"))
            {
                EZGpio[localGpioNr].RequestedStatusByteMacro = "N"; EZGpio[localGpioNr].IsAMacroChar = "N"; EZGpio[localGpioNr].IsAMacro = true;
            }
            else
            {
                // A non-macro output gets an empty IsAMacroChar and "*" request codes, which
                // SetRequestedBitsAndBytes treats as no macro.
                EZGpio[localGpioNr].IsAMacro = false; EZGpio[localGpioNr].IsAMacroChar = ""; EZGpio[localGpioNr].RequestedStatusByteMacro = "*"; EZGpio[localGpioNr].RequestedStatusByte = "*";
            }
        }

        /// <summary>
        /// Copies ConstraintN from the CONFIG document into output N's Constraints, or "0" when the
        /// element is absent. The CONFIG root tag always comes first in the text, so a found tag's
        /// position is above 0. The closing "&gt;" in the search stops Constraint1 from matching
        /// Constraint10.
        /// </summary>
        public void SetGpioConfigAttributes(XDocument localXDocument, int localGpioNr)
        {
            // First fetch the existing CONFIG XML...
            string tmpXmlSettingsOrConfigString = Convert.ToString(localXDocument);

            // Parse the constraints portion of the config file for this output
            if (tmpXmlSettingsOrConfigString.IndexOf("<Constraint" + Convert.ToString(localGpioNr) + ">") > 0)
            {
                // Constraints stay as text, such as "4,5", and IsConstraintsOrConflicts splits
                // them at commas. A default file defines only Constraint1–16, so outputs 17–64 get
                // "0" until more elements are added.
                EZGpio[localGpioNr].Constraints = localXDocument.Root.Descendants("Constraint" + Convert.ToString(localGpioNr)).First().Value;
            }
            else { EZGpio[localGpioNr].Constraints = "0"; }
        }

        // Get the initial console settings from the XML data
        private void EZConsole_Load(object sender, EventArgs e)
        {
            // Locate the console window on the client's screen, according to attributes in the settings XML file
            int xValue = GetIntegerFromString(EZWin.CSize, "{Width=", ",");
            // GetIntegerFromString gives 200 for null text and -1 when the end marker is missing.
            // Any value under 50, including both of these, is raised to 50.
            if (xValue < 50) xValue = 50;
            int yValue = GetIntegerFromString(EZWin.CSize, "Height=", "}");
            if (yValue < 50) yValue = 50;
            // Location is not clamped. When EZWin.IsOnScreen returns false below, the window is
            // moved to 10,10 instead.
            int eastValue = GetIntegerFromString(EZWin.CLocation, "{X=", ",");
            int northValue = GetIntegerFromString(EZWin.CLocation, "Y=", "}");

            this.Size = new System.Drawing.Size(xValue, yValue);
            this.Location = new System.Drawing.Point(eastValue, northValue);

            // If we have loaded an out of sight console position, then update the settings
            if (!EZWin.IsOnScreen(this))
            {
                // The loaded size is kept and only the position changes. The new position reaches
                // the settings document through EZConsole_Move.
                eastValue = 10; northValue = 10;
                this.Size = new System.Drawing.Size(xValue, yValue);
                this.Location = new System.Drawing.Point(eastValue, northValue);
            }

            // Based on SETTINGS and CONFIG XML values, create the FreqEZ Console array of RPi 4-group boxes with 16 outputs per group
            try
            {
                // The title ends with the WinVersion text that the constructor read from the
                // settings file.
                this.Text = "FreqEZ2 Band Decoder by BELVOVO v" + this.lblWinVersion.Text;

                // A group box is built for each controller 1–4, even when it is disabled. Disabled
                // groups are hidden after this loop and removed from the form in Shown.
                for (byte loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    // Define the dimensional attributes of the RPi Output Groups as a button-based grid
                    int groupOffsetX = 5;
                    int groupSizeWidth = 120;
                    // Height is a fixed 54 plus 21 pixels per output: 16 outputs give 54 + 336 =
                    // 390, and 8 outputs give 222. Columns are 125 pixels apart (120 wide plus a 5
                    // gap), so RPi1..RPi4 start at x = 5, 130, 255 and 380.
                    int groupSizeHeight = 54 + Convert.ToInt32(EZRPi[loopRPiNr].NrOfOutputs) * 21;
                    int groupLocationX = groupOffsetX + (groupSizeWidth + groupOffsetX) * (loopRPiNr - 1);
                    // All groups share the top edge y = 60, the same value Resize uses when it
                    // repositions them.
                    int groupLocationY = 60;

                    // Create the RPi Output Groups as a button-based grid
                    this.arrGbEz[loopRPiNr] = new GroupBox();
                    this.Controls.Add(this.arrGbEz[loopRPiNr]);
                    this.arrGbEz[loopRPiNr].BackColor = SystemColors.GradientInactiveCaption;
                    this.arrGbEz[loopRPiNr].FlatStyle = FlatStyle.Flat;
                    this.arrGbEz[loopRPiNr].Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.arrGbEz[loopRPiNr].Location = new System.Drawing.Point(groupLocationX, groupLocationY);
                    this.arrGbEz[loopRPiNr].Name = "gbRPi" + Convert.ToString(loopRPiNr);
                    this.arrGbEz[loopRPiNr].Size = new System.Drawing.Size(groupSizeWidth, groupSizeHeight);
                    this.arrGbEz[loopRPiNr].TabIndex = 0;
                    this.arrGbEz[loopRPiNr].TabStop = false;
                    this.arrGbEz[loopRPiNr].Text = "EZ RPi " + Convert.ToString(loopRPiNr);

                    // Create the RPI source button for each of the four Controllers
                    arrBtnAuto[loopRPiNr] = new Button();
                    this.arrGbEz[loopRPiNr].Controls.Add(this.arrBtnAuto[loopRPiNr]);
                    this.arrBtnAuto[loopRPiNr].BackColor = SystemColors.InactiveBorder;
                    this.arrBtnAuto[loopRPiNr].FlatAppearance.BorderColor = Color.White;
                    this.arrBtnAuto[loopRPiNr].FlatAppearance.MouseDownBackColor = Color.White;
                    this.arrBtnAuto[loopRPiNr].FlatAppearance.MouseOverBackColor = Color.White;
                    this.arrBtnAuto[loopRPiNr].Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.arrBtnAuto[loopRPiNr].Location = new System.Drawing.Point(5, 17);
                    // BtnAutoManual_Click reads the controller number back from this name, for
                    // example "btnAuto3". The "Auto/N1MM" caption is replaced by EZRPi[n].Source
                    // once all groups are built.
                    this.arrBtnAuto[loopRPiNr].Name = "btnAuto" + Convert.ToString(loopRPiNr);
                    this.arrBtnAuto[loopRPiNr].Size = new System.Drawing.Size(84, 25);
                    this.arrBtnAuto[loopRPiNr].TabIndex = 0;
                    this.arrBtnAuto[loopRPiNr].TabStop = true;
                    this.arrBtnAuto[loopRPiNr].Text = "Auto/N1MM";
                    this.arrBtnAuto[loopRPiNr].UseVisualStyleBackColor = false;
                    this.arrBtnAuto[loopRPiNr].Click += BtnAutoManual_Click;

                    // Create the RPi Tx status label for each of the four Controllers
                    this.arrLblTx[loopRPiNr] = new Label();
                    this.arrGbEz[loopRPiNr].Controls.Add(this.arrLblTx[loopRPiNr]);
                    this.arrLblTx[loopRPiNr].AutoSize = true;
                    this.arrLblTx[loopRPiNr].Font = new System.Drawing.Font("Microsoft Sans Serif", 10.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.arrLblTx[loopRPiNr].ForeColor = Color.Red;
                    // The TX label sits to the right of the source button.
                    // RefreshConsoleGroupBoxes writes "TX" into it while the controller reports
                    // transmitting.
                    this.arrLblTx[loopRPiNr].Location = new System.Drawing.Point(90, 20);
                    this.arrLblTx[loopRPiNr].Name = "lblTx" + Convert.ToString(loopRPiNr);
                    this.arrLblTx[loopRPiNr].Size = new System.Drawing.Size(46, 13);
                    this.arrLblTx[loopRPiNr].Text = "";
                    this.arrLblTx[loopRPiNr].Visible = true;

                    // Add the 16 buttons and 16 textbox labels for each RPi
                    int loopGpioNrStart = 16 * loopRPiNr - 15;
                    // Controller n owns outputs 16n − 15 to 16n, so RPi2 owns 17–32. Every loop
                    // that maps between controllers and global output numbers uses this formula.
                    int loopGpioNrStop = 16 * loopRPiNr;

                    // Define and create the 16 buttons for each sub-group box
                    for (int loopGpioNr = loopGpioNrStart; loopGpioNr <= loopGpioNrStop; loopGpioNr++)
                    {
                        int subbtnLocationX = 2;
                        int subbtnSizeWidth = 35;
                        int subbtnSizeHeight = 23;
                        // The row offset restarts at 1 inside each group. In RPi2, output 17 gives
                        // 17 − 16 = 1, so y = 30 + 21 = 51, and output 32 gives 30 + 336 = 366.
                        int subbtnLocationY = 30 + (loopGpioNr - ((loopRPiNr - 1) * 16)) * 21;

                        this.arrBtnEz[loopGpioNr] = new Button();
                        this.arrGbEz[loopRPiNr].Controls.Add(this.arrBtnEz[loopGpioNr]);
                        this.arrBtnEz[loopGpioNr].BackColor = SystemColors.InactiveBorder;
                        this.arrBtnEz[loopGpioNr].FlatAppearance.BorderColor = SystemColors.GradientActiveCaption;
                        this.arrBtnEz[loopGpioNr].FlatAppearance.BorderSize = 0;
                        this.arrBtnEz[loopGpioNr].FlatStyle = FlatStyle.Flat;
                        this.arrBtnEz[loopGpioNr].Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                        this.arrBtnEz[loopGpioNr].Location = new System.Drawing.Point(subbtnLocationX, subbtnLocationY);
                        // BtnOutputSelect_Click finds the output from the global number in this
                        // name, such as "btnRelay37". All 64 buttons share that handler.
                        this.arrBtnEz[loopGpioNr].Name = "btnRelay" + Convert.ToString(loopGpioNr);
                        this.arrBtnEz[loopGpioNr].Size = new System.Drawing.Size(subbtnSizeWidth, subbtnSizeHeight);
                        this.arrBtnEz[loopGpioNr].TabStop = false;
                        this.arrBtnEz[loopGpioNr].TabIndex = 0;
                        this.arrBtnEz[loopGpioNr].UseVisualStyleBackColor = false;
                        this.arrBtnEz[loopGpioNr].Click += BtnOutputSelect_Click;
                    }

                    // Define and create the 16 textbox labels for each sub-group box
                    for (int loopGpioNr = loopGpioNrStart; loopGpioNr <= loopGpioNrStop; loopGpioNr++)
                    {
                        int subbtnLocationX = 40;
                        int subbtnSizeWidth = 77;
                        int subbtnSizeHeight = 15;
                        // Labels sit 40 pixels to the right of their buttons and 3 pixels lower
                        // (base 33 instead of 30), on the same 21-pixel rows.
                        int subbtnLocationY = 33 + (loopGpioNr - ((loopRPiNr - 1) * 16)) * 21;

                        this.arrTbEz[loopGpioNr] = new TextBox();
                        this.arrTbEz[loopGpioNr].Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                        this.arrGbEz[loopRPiNr].Controls.Add(this.arrTbEz[loopGpioNr]);
                        this.arrTbEz[loopGpioNr].BackColor = SystemColors.GradientInactiveCaption;
                        this.arrTbEz[loopGpioNr].BorderStyle = BorderStyle.None;
                        this.arrTbEz[loopGpioNr].Cursor = Cursors.IBeam;
                        this.arrTbEz[loopGpioNr].Location = new System.Drawing.Point(subbtnLocationX, subbtnLocationY);
                        this.arrTbEz[loopGpioNr].MaximumSize = new System.Drawing.Size(subbtnSizeWidth, 20);
                        this.arrTbEz[loopGpioNr].MaxLength = 20;    // Only allow for a maximum of 20 characters in the label.
                        // OnAntRelayLabel_TextChanged parses the output number out of this name,
                        // such as "tbRelay37".
                        this.arrTbEz[loopGpioNr].Name = "tbRelay" + Convert.ToString(loopGpioNr);
                        this.arrTbEz[loopGpioNr].Size = new System.Drawing.Size(subbtnSizeWidth, subbtnSizeHeight);
                        this.arrTbEz[loopGpioNr].TabStop = true; // Make TabStop as true to enable Tab Order in simple-numeric Tab order
                        // Tab order follows the output numbers, from 101 to 164.
                        this.arrTbEz[loopGpioNr].TabIndex = 100 + loopGpioNr;
                        this.arrTbEz[loopGpioNr].Text = EZGpio[loopGpioNr].labelText;
                        this.arrBtnEz[loopGpioNr].Text = "*";
                        this.arrTbEz[loopGpioNr].WordWrap = false;
                        // From here on, every edit of the label runs OnAntRelayLabel_TextChanged,
                        // which stores the text in the settings document and updates the output's
                        // macro state.
                        this.arrTbEz[loopGpioNr].TextChanged += OnAntRelayLabel_TextChanged;

                        // Update the label text now that the TextChanged handler is attached
                        this.arrTbEz[loopGpioNr].Text = EZGpio[loopGpioNr].labelText;
                        EZGpio[loopGpioNr].buttonChar = "*";
                        // Each output copies its controller's IsEnabled flag.
                        EZGpio[loopGpioNr].IsRPiEnabled = EZRPi[loopRPiNr].IsEnabled;

                        // Set the default colors
                        EZGpio[loopGpioNr].ButtonForeColor = SystemColors.WindowText;
                        EZGpio[loopGpioNr].LabelForeColor = SystemColors.WindowText;
                        EZGpio[loopGpioNr].ButtonBackColor = SystemColors.InactiveBorder;
                        EZGpio[loopGpioNr].LabelBackColor = SystemColors.InactiveCaption;
                    }

                    // Resume the layout of the group box, console group and form
                    this.arrGbEz[loopRPiNr].ResumeLayout();
                    this.grpBoxConsole.ResumeLayout();
                    this.ResumeLayout();
                }  // end loopRPiNr


                // Set the text of the Auto Manual push buttons, and set the settings attributes...
                for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    // Caption, Source and IsEnabled come from SETTINGS through
                    // SetRPiSettingsAttributes. A disabled controller's group is hidden here and
                    // removed in Shown.
                    this.arrGbEz[loopRPiNr].Text = EZRPi[loopRPiNr].Caption;
                    this.arrBtnAuto[loopRPiNr].Text = EZRPi[loopRPiNr].Source;
                    this.arrGbEz[loopRPiNr].Visible = EZRPi[loopRPiNr].IsEnabled;
                }

                // Label the single operator profile
                if (EZWin.SingleOpProfile == "SO1O")
                {
                    // Any profile other than SO1O, SO2A or SO2B leaves the designer's text "null"
                    // in this box.
                    tbSingleOpProfileText.Text = @"SO1R - Only Tx Radio 1";
                }
                else if (EZWin.SingleOpProfile == "SO2A")
                {
                    tbSingleOpProfileText.Text = @"SO2R - Active Tx Radio 1 OR 2";
                }
                else if (EZWin.SingleOpProfile == "SO2B")
                {
                    tbSingleOpProfileText.Text = @"SO2R - Both Tx Radios 1 AND 2";
                }



                // Disable the output buttons that carry a macro label, enable all others
                for (int loopGpioNr = 1; loopGpioNr <= 64; loopGpioNr++)
                {
                    // Activate or de-activate the mask button
                    this.arrBtnEz[loopGpioNr].Enabled = false;

                    // Initialize the Macro State for this output, because we won't have a radio yet
                    if (EZGpio[loopGpioNr].labelText.Contains("{IsR1}"))
                    {
                        // Every button starts disabled. A macro label leaves it disabled and
                        // re-applies the macro code; only labels without a macro token reach the
                        // branch that enables the button.
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "A";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsR2}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "B";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsRx}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "R";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsTx}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "T";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsR1Lk}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "J";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsR2Lk}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "K";
                    }
                    else if (EZGpio[loopGpioNr].labelText.Contains("{IsAuxAnt}"))
                    {
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "N";
                    }
                    else
                    {
                        this.arrBtnEz[loopGpioNr].Enabled = true;
                    }
                }
            }
            catch
            {
                // Any exception while building the grid, such as FormatException from an
                // unparsable NrOfOutputs, is reported here. Load then continues with whatever
                // controls were already created.
                MessageBox.Show(new Form { TopMost = true }, "\rError Creating EZWindows Console dialog window. There might be something funky with your SETTINGS or CONFIG XML files.\r", "EZWin Console Screen Error!", MessageBoxButtons.OK);
            }


            // Load runs before Shown, so on a normal first load this flag is false and both
            // listeners start once.
            if (!isEZConsoleFormShown)
            {
                // Start the Tasks to listen for any incoming UDP packets from the logger and the RPi controllers
                if (EZWin.Source != "Manual")
                {
                    // Manual source needs no logger packets, so the logger port is not opened in
                    // that mode.
                    RunLogListener(EZWin.IPPort);
                }

                // One listener serves all controllers and is bound to controller 1's port. Replies
                // from controllers 2–4 are received only if they arrive on that same port.
                RunRPiListener(EZRPi[1].IPAddress, EZRPi[1].IPPort);
            }

            // Ok, now determine the actual maximum number of GPIO outputs based on settings info from RPis 1-4 
            this.EZWin.MaxGpioNr = 16;    // there are at least 16 GPIO outputs on one default RPi controller
            // MaxGpioNr follows the highest enabled controller, not the count: with only RPi3
            // enabled it is still 48, since outputs 33–48 belong to RPi3. Antenna list, constraint
            // and MANUALPLUS loops ignore output numbers above this limit.
            if (EZRPi[4].IsEnabled) this.EZWin.MaxGpioNr = 64;
            else if (EZRPi[3].IsEnabled) this.EZWin.MaxGpioNr = 48;
            else if (EZRPi[2].IsEnabled) this.EZWin.MaxGpioNr = 32;
            
            BindControls();

            // Start with a shorter keep-alive interval
            TimerRPiKeepAlive.Interval = 5000;

            // Send the initial requested bits and bytes to the RPi controllers
            SendRequestedBitsAndBytes();
        }

        // This event fires once when the form is first shown
        private void EZConsole_Shown(object sender, EventArgs e)
        {
            // Mark the form as shown
            isEZConsoleFormShown = true;

            // HIDE the RPi group boxes that are not enabled
            for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                // Hidden groups are removed from Controls so they take no space. Resize and
                // RefreshConsoleGroupBoxes still index all four arrGbEz entries, so the objects
                // themselves stay in the array.
                if (!arrGbEz[loopRPiNr].Visible)
                {
                    this.Controls.Remove(arrGbEz[loopRPiNr]);
                }
            }

            // Start the keep alive timer process
            TimerRPiKeepAlive.Start();

            // Resize the console
            EZConsole_Resize(this, null);

        }

        /// <summary>
        /// Lays out the console whenever the form is resized and records the new size in the
        /// settings document. It moves the Setup and Help buttons, places up to four group boxes in
        /// one row or two, and fits the packet box into the remaining width and height.
        /// </summary>
        private void EZConsole_Resize(object sender, EventArgs e)
        {
            // Resize fires while the form is still being built, before Load has created the group
            // boxes, so nothing is laid out until Shown sets the flag.
            if (isEZConsoleFormShown)
            {
                // Show the console always on top
                this.TopMost = EZWin.IsTopMost;

                // Dynamically change the size of console elements based on the size of the form
                int groupOffsetX = 5;
                int groupSizeWidth = 120;
                int groupLocationY = 60;
                // visibleGroupNr counts visible groups in controller order. numberOfEnabledRPiRows
                // ends up as the number of group columns, which sets where the packet box starts.
                int visibleGroupNr = 0;
                int numberOfEnabledRPiGroups = 0;
                int numberOfEnabledRPiRows = 0;

                // Write the size and location settings...
                Control resizedControl = (Control)sender;

                // Write the CSize setting.
                gSettingsXDocument.Root.Descendants("CSize").First().Value = Convert.ToString(this.Size);

                // Move the console buttons according to the form width
                if (resizedControl.Size.Width > 210)
                {
                    // On forms wider than 210 the Setup and Help buttons stay pinned to the right
                    // edge: width 660 puts Setup at x = 560 and Help at x = 590.
                    BtnToSetup.Location = new Point(resizedControl.Size.Width - 100, 6);
                    lblToSetup.Location = new Point(resizedControl.Size.Width - 103, 38);
                    lblHelp.Location = new Point(resizedControl.Size.Width - 70, 38);
                    BtnHelp.Location = new Point(resizedControl.Size.Width - 70, 7);
                }
                else if (EZWin.SingleOpProfile == "SO1O" & resizedControl.Size.Width < 190)
                {
                    // Single-radio forms narrower than 190 pixels put the buttons 30 pixels
                    // further left than the default narrow layout below.
                    BtnToSetup.Location = new Point(80, 6);
                    lblToSetup.Location = new Point(77, 38);
                    lblHelp.Location = new Point(110, 38);
                    BtnHelp.Location = new Point(110, 7);
                }
                else
                {
                    BtnToSetup.Location = new Point(110, 6);
                    lblToSetup.Location = new Point(107, 38);
                    lblHelp.Location = new Point(140, 38);
                    BtnHelp.Location = new Point(140, 7);
                }

                // The packet box height follows the form height minus 110 pixels, and the top
                // console strip spans the width minus 30.
                rtbEZPackets.Height = resizedControl.Size.Height - 110;
                grpBoxConsole.Width = resizedControl.Size.Width - 30;

                // how many RPi Group Boxes are enabled: is it more than 3
                for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    if (arrGbEz[loopRPiNr].Visible)
                    {
                        numberOfEnabledRPiGroups++;
                        // At 520 pixels high or less, every visible group adds a column. Above
                        // 520, groups stack two per column, so one or two visible groups give one
                        // column and three or four give two.
                        if (resizedControl.Size.Height <= 520)
                            numberOfEnabledRPiRows++;
                        else if (numberOfEnabledRPiGroups < 3)
                            numberOfEnabledRPiRows = 1;
                        else
                            numberOfEnabledRPiRows = 2;
                    }
                }

                for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                {
                    if (arrGbEz[loopRPiNr].Visible)
                    {
                        // Visible groups are numbered 1 upward in controller order, so a hidden
                        // RPi2 lets RPi3 take the second slot.
                        visibleGroupNr++;

                        // A tall form renders the group boxes in two rows
                        if (resizedControl.Size.Height > 520)
                        {
                            switch (visibleGroupNr)
                            {
                                case 1:
                                    // In the tall layout, the first two visible groups go in the
                                    // left column and the next two in the right column at x = 2 ×
                                    // 5 + 120 = 130. The lower row's y is 65 plus the height of
                                    // arrGbEz[1] or arrGbEz[3], as named in each case.
                                    arrGbEz[loopRPiNr].Location = new Point(groupOffsetX, groupLocationY);
                                    break;
                                case 2:
                                    arrGbEz[loopRPiNr].Location = new Point(groupOffsetX, groupOffsetX + groupLocationY + arrGbEz[1].Height);
                                    break;
                                case 3:
                                    arrGbEz[loopRPiNr].Location = new Point(2 * groupOffsetX + groupSizeWidth, groupLocationY);
                                    break;
                                case 4:
                                    arrGbEz[loopRPiNr].Location = new Point(2 * groupOffsetX + groupSizeWidth, groupOffsetX + groupLocationY + arrGbEz[3].Height);
                                    break;
                            }
                        }

                        // Otherwise display the group boxes in a single row
                        else
                        {

                            // In the single-row layout, the n-th visible group sits at x = 5n +
                            // 120(n − 1), that is 5, 130, 255 and 380.
                            arrGbEz[loopRPiNr].Location = new Point((visibleGroupNr * groupOffsetX) + ((visibleGroupNr - 1) * groupSizeWidth), groupLocationY);
                            rtbEZPackets.Location = new Point(((1 + numberOfEnabledRPiGroups) * groupOffsetX) + (numberOfEnabledRPiGroups * groupSizeWidth), groupLocationY);
                        }
                    }
                }
                //    set packet text box
                rtbEZPackets.Location = new Point(numberOfEnabledRPiRows * (groupOffsetX + groupSizeWidth) + groupOffsetX, groupLocationY);
                // The packet box position set after the loop replaces the one set inside it. With
                // two columns the box starts at x = 2 × 125 + 5 = 255 and is as wide as the form
                // minus 250 minus a 30-pixel margin.
                rtbEZPackets.Width = resizedControl.Size.Width - numberOfEnabledRPiRows * (groupSizeWidth + groupOffsetX) - 30;
            }
        }


        /// <summary>
        /// Each move writes the location into the in-memory settings document only; it reaches the
        /// file when BtnFormCloseSave saves it.
        /// </summary>
        private void EZConsole_Move(object sender, EventArgs e)
        {
            gSettingsXDocument.Root.Descendants("CLocation").First().Value = Convert.ToString(this.Location);
        }

        // Close EZwindows and kill the keepalive timer
        private void EZConsole_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Both timers are stopped before anything is saved or sent, so no new tick starts
            // sending packets or refreshing controls during shutdown. The thread then sleeps 100
            // ms.
            TimerRPiKeepAlive.Stop();
            TimerRPiNoResponse.Stop();
            Thread.Sleep(100);

            // If this is a user close, then do hw cleanup prior to closing the program.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Save the settings and config files
                BtnFormCloseSave();

                // After the first save, the profile in memory is set to SO1O, the settings are
                // saved again, and SO1O is set once more. BtnFormCloseSave writes statuses,
                // labels, sources, size, location and versions each time.
                EZWin.SingleOpProfile = "SO1O";

                BtnFormCloseSave();

                EZWin.SingleOpProfile = "SO1O";
                
                // Set all outputs to off on program close
                if (EZWin.OnConsoleClose == "Prompt")
                {
                    // With the Prompt setting the user is asked on every close. The answer is
                    // stored in EZWin.OnConsoleClose as De-activate or Keep, after both saves
                    // above.
                    if (Convert.ToString(MessageBox.Show(new Form { TopMost = true }, "On program close, should the program de-activate all antenna relays?\r\n\r\n\r\n(  Disable this prompt in Console >Setup >On Program Close  )", "FreqEZ SHUTDOWN - de-activate outputs", MessageBoxButtons.YesNo)) == "Yes")
                    {
                        EZWin.OnConsoleClose = "De-activate";
                    }
                    else
                    {
                        EZWin.OnConsoleClose = "Keep";
                    }
                }

                // De-activate, whether it comes from the settings or from the prompt, clears every
                // output and sends one shutdown packet per enabled controller. Keep sends nothing,
                // so the relays stay as they are.
                if (EZWin.OnConsoleClose == "De-activate")
                {
                    for (int loopGpioNr = 1; loopGpioNr <= 64; loopGpioNr++)
                    {
                        // Clearing the forced, macro and assigned states leaves every output at
                        // "*" and off in memory before the shutdown packets go out.
                        EZGpio[loopGpioNr].RequestedStatusByteForced = "*";
                        EZGpio[loopGpioNr].RequestedStatusByteMacro = "*";
                        EZGpio[loopGpioNr].AssignedNetworkByte = "*";
                        EZGpio[loopGpioNr].RequestedRelayBit = false;
                        EZGpio[loopGpioNr].AssignedNetworkBit = false;
                        EZGpio[loopGpioNr].AssignedStatusByte = "*";
                    }

                    // Send the closeout messages so that controllers powerdown at program close
                    for (byte loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
                    {
                        // Only enabled controllers get the shutdown packet, each at its own
                        // configured address and port.
                        if (EZRPi[loopRPiNr].IsEnabled)
                        {
                            // The shutdown packet has the same elements as a normal request but
                            // fixed contents: all sixteen relay bits 0, all bytes "*", BCD 15, not
                            // transmitting, type "update", and the default checksum string.
                            XDocument tmpProposedPacketFormat = new XDocument(
                                new XElement("EZWinPacket",
                                    new XElement("ConsoleNetName", EZWin.ConsoleNetName),
                                    new XElement("WinVersion", EZWin.WinVersion),
                                    new XElement("RPiNr", Convert.ToString(EZRPi[loopRPiNr].RPiNr)),
                                    new XElement("RadioNr", currentRadioInfo.RadioNr),
                                    new XElement("LogPort", EZWin.IPPort),
                                    new XElement("Source", EZWin.Source),
                                    new XElement("ConsoleDisconnect", EZWin.ConsoleDisconnect),
                                    new XElement("RequestedBits", "0000000000000000"),
                                    new XElement("RequestedBytes", "****************"),
                                    new XElement("BCDValue", 15),
                                    new XElement("IsTransmitting", false),
                                    new XElement("PacketType", "update"),
                                    new XElement("CheckSumMD5", "9aaf65c09f4e54803db3c3cd0b5d5886")
                            ));

                            // We just need agiven RPi controller's IP Address..
                            string TmpProposedPacketData = "<? xml version = \"1.0\" encoding = \"utf-8\" ?>\r\n" + tmpProposedPacketFormat.ToString();
                            // Encoding.ASCII turns any non-ASCII character, for example one in
                            // ConsoleNetName, into "?" before the packet is sent.
                            Byte[] sendBytes = Encoding.ASCII.GetBytes(TmpProposedPacketData);
                            // A new UdpClient is created and disposed for each packet. It needs no
                            // bound port because it only sends.
                            using (UdpClient clientForSettings = new UdpClient())
                            {
                                clientForSettings.Send(sendBytes, sendBytes.Length, EZRPi[loopRPiNr].IPAddress, Convert.ToInt32(EZRPi[loopRPiNr].IPPort));
                            }
                        }
                    }
                }
                // Only a user close reaches this exit. Closes for any other reason skip the save,
                // the prompt and the shutdown packets.
                Application.Exit();
            }
        }

        /// <summary>
        /// Run the Async Task to listen for incoming UDP packets from the RPi controllers
        /// </summary>
        private void RunRPiListener(string localIPAddress, string localIPPort)
        {
            // The receive loop runs on a pool thread. Its control updates go through Invoke or
            // Extensions.InvokeIfRequired, while the EZRPi and EZGpio arrays are written directly
            // from this thread.
            Task.Run(async () =>
            {
                // If we get two connection requests on the same port, we might have another instance of EZWindows.exe running on the same client
                using (var EZRPiClient = new UdpClient(Convert.ToInt32(localIPPort)))
                {
                    // thisRPiNr keeps the last valid controller number, so the error count after
                    // the loop is charged to that controller.
                    byte thisRPiNr = 0;
                    while (true)
                    {
                        // Allow broadcast packets
                        EZRPiClient.EnableBroadcast = true;

                        // ReceiveAsync waits for the next datagram from any sender. A failure to
                        // bind the port above faults the task instead, and the continuation at the
                        // end then shows the error.
                        var receivedResults = await EZRPiClient.ReceiveAsync();
                        // Check for a valid XML Beacon packet from an RPi controller.
                        if (EZRPiBeacon.FromXml(Encoding.ASCII.GetString(receivedResults.Buffer)) != null)
                        {
                            // Process the beacon packet.
                            OnBeaconPktFromFreqEZRPi(Encoding.UTF8.GetString(receivedResults.Buffer));
                        }

                        // Every datagram is first checked as a beacon and then parsed as a status
                        // packet. Anything that does not parse (null), or whose RPiNr is outside
                        // 1–4, is ignored.
                        EZRPiInfo incomingInfo = EZRPiInfo.FromXml(Encoding.ASCII.GetString(receivedResults.Buffer));

                        // Only RPi controllers 1 to 4 exist on the console
                        if (incomingInfo != null && incomingInfo.RPiNr >= 1 && incomingInfo.RPiNr <= 4)
                        {
                            Extensions.InvokeIfRequired(this, new MethodInvoker(() =>
                            {   // Normal processing of an incoming RPi Status packet
                                // currentRPiInfo holds the packet just received.
                                // OnUpdateFromRPiSource reads its RPiNr and NetworkBytes from
                                // there rather than from the EZRPi copy.
                                currentRPiInfo.Update(incomingInfo);
                            }));

                            thisRPiNr = incomingInfo.RPiNr;

                            // And update the variables to keep track of the current status info
                            EZRPi[incomingInfo.RPiNr].RPiNetName = incomingInfo.RPiNetName;
                            EZRPi[incomingInfo.RPiNr].RPiNr = incomingInfo.RPiNr;
                            EZRPi[incomingInfo.RPiNr].RadioNr = incomingInfo.RadioNr;
                            EZRPi[incomingInfo.RPiNr].RPiVersion = incomingInfo.RPiVersion;

                            // Make sure the incoming packet is valid
                            EZRPi[incomingInfo.RPiNr].RcvdPacketType = incomingInfo.PacketType;
                            EZRPi[incomingInfo.RPiNr].RcvdCheckSumMD5 = incomingInfo.CheckSumMD5;
                            // NetworkBytes, AssignedBytes and AssignedBits are read one character
                            // per output of this controller. OnUpdateFromRPiSource and
                            // RefreshConsoleGroupBoxes index them from 0 to 15.
                            EZRPi[incomingInfo.RPiNr].NetworkBytes = incomingInfo.NetworkBytes;

                            EZRPi[incomingInfo.RPiNr].AssignedBytes = incomingInfo.AssignedBytes;
                            EZRPi[incomingInfo.RPiNr].AssignedBits = incomingInfo.AssignedBits;
                            // The received TX flag and BCD value feed both the macro outputs and
                            // the checksum check below.
                            EZRPi[incomingInfo.RPiNr].RcvdIsTx = incomingInfo.IsTx;
                            EZRPi[incomingInfo.RPiNr].RcvdBCDValue = incomingInfo.RcvdBCDValue;

                            // The raw packet text and receive time are stored per radio. A RadioNr
                            // of 0 is handled as radio 1 and rewritten to 1.
                            if (EZRPi[thisRPiNr].RadioNr == 1)
                            {
                                EZRPi[thisRPiNr].RcvdPacketDataR1 = Encoding.UTF8.GetString(receivedResults.Buffer);
                                EZRPi[thisRPiNr].RcvdPacketUTCR1 = incomingInfo.RcvdPacketUTCR1;
                            }
                            else if (EZRPi[thisRPiNr].RadioNr == 2)
                            {
                                EZRPi[thisRPiNr].RcvdPacketDataR2 = Encoding.UTF8.GetString(receivedResults.Buffer);
                                EZRPi[thisRPiNr].RcvdPacketUTCR2 = incomingInfo.RcvdPacketUTCR2;
                            }
                            else if (EZRPi[thisRPiNr].RadioNr == 0)
                            {
                                EZRPi[thisRPiNr].RadioNr = 1;
                                EZRPi[thisRPiNr].RcvdPacketDataR1 = Encoding.UTF8.GetString(receivedResults.Buffer);
                                EZRPi[thisRPiNr].RcvdPacketUTCR1 = incomingInfo.RcvdPacketUTCR1;
                            }

                            // Make sure the CheckSum is valid
                            if (!IsRcvdCheckSumMD5Valid(thisRPiNr, EZRPi[thisRPiNr].RadioNr))
                            {
                                // A checksum mismatch leaves the loop: the error count goes up,
                                // the UDP client is disposed, and the task ends without a fault.
                                // The OnlyOnFaulted message below is therefore not shown, and no
                                // further controller packets are received.
                                break;    // If the chksum is invalid, stop listening
                            }

                            // Only packets that pass the checksum are counted.
                            EZRPi[thisRPiNr].RcvdPacketCount++;

                            // Process this valid packet
                            OnUpdateFromRPiSource();
                        }
                    }
                    EZRPi[thisRPiNr].ErrorCount++;
                }
            }).ContinueWith(task =>
            {
                // Give an error message when a socket conflict or an unexpected error stops the listener
                MessageBox.Show(new Form { TopMost = true }, "FreqEZ stopped listening for RPi controller packets on port " + localIPPort + ".\r\n\r\nError Message = " + task.Exception.InnerException.ToString(), "UNEXPECTED FreqEZ ERROR!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        //  This function processes incoming FreqEZRPi Beacon packets
        //  Here's a typical beacon packet:
        //  <? xml version = "1.0" encoding = "utf-8" ?>
        //  < EZRPiBeacon >
        //      < RPiNetName > EZ RPi 1 </ RPiNetName >
        //      < RPiIPAddress > </ RPiIPAddress >
        //      < RPiVersion > 2.0.0 </ RPiVersion >
        //  </ EZRPiBeacon >
        public void OnBeaconPktFromFreqEZRPi(string localBeaconPkt)
        {
            // Fields are cut out by tag position. "<RPiNetName>" is 12 characters long, so the
            // value starts 12 past its index and runs to the closing tag: "<RPiNetName>EZ RPi
            // 1</RPiNetName>" gives "EZ RPi 1".
            string localRPiNetName = localBeaconPkt.Substring(localBeaconPkt.IndexOf("<RPiNetName>") + 12, localBeaconPkt.IndexOf("</RPiNetName>") - (localBeaconPkt.IndexOf("<RPiNetName>") + 12));
            // The address tag is 14 characters long. The start search leaves out the ">" but finds
            // the same position.
            string localRPiIPAddress = localBeaconPkt.Substring(localBeaconPkt.IndexOf("<RPiIPAddress") + 14, localBeaconPkt.IndexOf("</RPiIPAddress>") - (localBeaconPkt.IndexOf("<RPiIPAddress>") + 14));
            string localRPiVersion = localBeaconPkt.Substring(localBeaconPkt.IndexOf("<RPiVersion>") + 12, localBeaconPkt.IndexOf("</RPiVersion>") - (localBeaconPkt.IndexOf("<RPiVersion>") + 12));

            bool noMatchingRPiExists = true;
            for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                // A beacon counts as known when the configured IPAddress of some enabled
                // controller appears inside the beacon's address text.
                if ((EZRPi[loopRPiNr].IsEnabled == true) && (localRPiIPAddress.IndexOf(EZRPi[loopRPiNr].IPAddress) != -1))
                {
                    // Found a matching RPi that is already defined in settings/configs, and is enabled
                    noMatchingRPiExists = false;
                }
            }

            // If not matched to one of the enabled RPi controllers, then no automatic capability to show it in the UI...
            if (noMatchingRPiExists)
            {
                // Ask the user to enable and configure the unknown RPi controller
                rtbEZPackets.Invoke(new MethodInvoker(() =>
                {
                    // An unknown controller produces a notice at the top of the packet box. Invoke
                    // is used because this runs on the listener thread.
                    rtbEZPackets.Text = "\r\n---------------------------------------------------------------------------\r" +
                        "ACTION REQUIRED: FreqEZ >Setup, Enable RPi Controller and add IP Address\r       RPi Beacon received from: " +
                        localRPiNetName + " on IP Address " + localRPiIPAddress + "\r---------------------------------------------------------------------------\r\n" +
                        rtbEZPackets.Text;
                }));
            }
        }

        // Handler for packets received from the RPi controllers
        public void OnUpdateFromRPiSource()
        {
            // Applies the latest controller status in currentRPiInfo to that controller's 16
            // outputs. In Auto/BCD mode it then recomputes and resends requests when the BCD value
            // or TX state has moved, and finally logs the packet. It runs on the listener thread,
            // so control updates go through Invoke.
            EZRPi[currentRPiInfo.RPiNr].RPiVersion = currentRPiInfo.RPiVersion;


            // Update the state of each of the 16 outputs of this RPi controller
            for (int loopRelayNr = 1; loopRelayNr <= 16; loopRelayNr++)
            {
                // Local relay 1–16 maps to the global output number: relay 5 of RPi3 is 5 + 32 =
                // 37.
                int outputNr = loopRelayNr + (16 * (currentRPiInfo.RPiNr - 1));

                // The controller's assigned byte for each output becomes the state that
                // RefreshConsoleGroupBoxes draws and that the next click toggles from.
                EZGpio[outputNr].AssignedStatusByte = EZRPi[currentRPiInfo.RPiNr].AssignedBytes.Substring(loopRelayNr - 1, 1);

                // A "1" in AssignedBits means the controller reports that relay as on.
                if (EZRPi[currentRPiInfo.RPiNr].AssignedBits.Substring(loopRelayNr - 1, 1) == "1")
                {
                    EZGpio[outputNr].AssignedRelayBit = true;
                    EZGpio[outputNr].IsActivated = true;
                }
                else
                {
                    EZGpio[outputNr].AssignedRelayBit = false;
                    EZGpio[outputNr].IsActivated = false;
                }

                // An "x" or "X" in the network byte marks the output as in use.
                // RefreshConsoleGroupBoxes then disables its button and shows that character.
                string TmpNetworkStatusText = currentRPiInfo.NetworkBytes.Substring(loopRelayNr - 1, 1);

                // Set the in-use state if the network byte status is set, otherwise clear it
                if (TmpNetworkStatusText == "x" || TmpNetworkStatusText == "X")
                {
                    EZGpio[outputNr].IsInUse = true;
                    EZGpio[outputNr].IsInUseChar = TmpNetworkStatusText;
                }
                else
                {
                    EZGpio[outputNr].IsInUse = false;
                    EZGpio[outputNr].IsInUseChar = "";
                }
            }

            if (EZWin.Source == "Auto/BCD")
            {
                // In Auto/BCD, the requests are recomputed while the no-response timer is running,
                // or when the sent and received BCD values or TX states differ. A controller's new
                // BCD reading therefore drives the next request.
                if (TimerRPiNoResponse.Enabled || EZRPi[1].SentIsTransmitting != EZRPi[1].RcvdIsTx || EZRPi[1].SentBCDValue != EZRPi[1].RcvdBCDValue || EZRPi[2].SentBCDValue != EZRPi[2].RcvdBCDValue)
                {
                    // Only 0–15 is a valid four-line BCD value.
                    if (EZRPi[currentRPiInfo.RPiNr].RcvdBCDValue >= 0 && EZRPi[currentRPiInfo.RPiNr].RcvdBCDValue <= 15)
                    {
                        // The reading is recorded as sent, so the mismatch test above does not
                        // fire again for the same value.
                        EZRPi[currentRPiInfo.RPiNr].SentBCDValue = EZRPi[currentRPiInfo.RPiNr].RcvdBCDValue;

                        // Radio 1's list always follows controller 1's BCD value as an index into
                        // BCDOuts, whichever controller sent this packet; value 3 selects
                        // BCDOuts[3].
                        EZWin.AntennaListR1 = EZWin.BCDOuts[EZRPi[1].RcvdBCDValue];

                        // Radio 2 gets a list only in SO2B with controller 2 enabled, taken from
                        // BCD2Outs by controller 2's value; otherwise its list is emptied.
                        if (EZRPi[2].IsEnabled && EZWin.SingleOpProfile == "SO2B") EZWin.AntennaListR2 = EZWin.BCD2Outs[EZRPi[2].RcvdBCDValue];
                        else EZWin.AntennaListR2 = "";

                        SetRequestedBitsAndBytes();
                        IsConstraintsOrConflicts();
                        SendRequestedBitsAndBytes();
                        RefreshConsoleGroupBoxes();
                    }
                }
                // The no-response timer is stopped after a BCD update. SendRequestedBitsAndBytes
                // restarts it when the next packet goes out.
                TimerRPiNoResponse.Enabled = false;
                TimerRPiNoResponse.Stop();
            }
            // RefreshConsoleGroupBoxes runs for every controller packet, and in BCD mode it can
            // run twice for one packet.
            RefreshConsoleGroupBoxes();

            // Update the packets received list box with the most recent update from this decoder RPi controller
            if (currentRadioInfo.RadioNr == 2)
            {
                // The logger's radio number decides which receive time and packet copy are shown.
                // The controller's ShowPackets decides whether the raw packet text follows the
                // summary line.
                if (EZRPi[currentRPiInfo.RPiNr].ShowPackets)
                {
                    rtbEZPackets.Invoke(new MethodInvoker(() =>
                    {
                        rtbEZPackets.Text = "\r" + EZRPi[currentRPiInfo.RPiNr].RcvdPacketUTCR2.ToString("HH:mm:ss.fff") + "  Rcvd de RPi#" + currentRPiInfo.RPiNr.ToString() +
                        " " + EZRPi[currentRPiInfo.RPiNr].RcvdPacketType + " pkt from [" + EZRPi[currentRPiInfo.RPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                        " (" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].RcvdPacketCount) + "/" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].ErrorCount) + ")\r" +
                        EZRPi[currentRPiInfo.RPiNr].RcvdPacketDataR2 + "\r" + rtbEZPackets.Text;
                    }));
                }
                else
                {
                    rtbEZPackets.Invoke(new MethodInvoker(() =>
                    {
                        rtbEZPackets.Text = "\r" + EZRPi[currentRPiInfo.RPiNr].RcvdPacketUTCR2.ToString("HH:mm:ss.fff") + "  Rcvd de RPi#" + currentRPiInfo.RPiNr.ToString() +
                        " " + EZRPi[currentRPiInfo.RPiNr].RcvdPacketType + " pkt from [" + EZRPi[currentRPiInfo.RPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                        " (" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].RcvdPacketCount) + "/" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].ErrorCount) + "))\r" +
                        rtbEZPackets.Text;
                    }));
                }
            }
            else
            {
                if (EZRPi[currentRPiInfo.RPiNr].ShowPackets)
                {
                    rtbEZPackets.Invoke(new MethodInvoker(() =>
                    {
                        rtbEZPackets.Text = "\r" + EZRPi[currentRPiInfo.RPiNr].RcvdPacketUTCR1.ToString("HH:mm:ss.fff") + "  Rcvd de RPi#" + currentRPiInfo.RPiNr.ToString() +
                        " " + EZRPi[currentRPiInfo.RPiNr].RcvdPacketType + " pkt from [" + EZRPi[currentRPiInfo.RPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                        " (" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].RcvdPacketCount) + "/" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].ErrorCount) + ")\r" +
                        EZRPi[currentRPiInfo.RPiNr].RcvdPacketDataR1 + "\r" + rtbEZPackets.Text;
                    }));
                }
                else
                {
                    rtbEZPackets.Invoke(new MethodInvoker(() =>
                    {
                        rtbEZPackets.Text = "\r" + EZRPi[currentRPiInfo.RPiNr].RcvdPacketUTCR1.ToString("HH:mm:ss.fff") + "  Rcvd de RPi#" + currentRPiInfo.RPiNr.ToString() +
                        " " + EZRPi[currentRPiInfo.RPiNr].RcvdPacketType + " pkt from [" + EZRPi[currentRPiInfo.RPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                        " (" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].RcvdPacketCount) + "/" + Convert.ToString(EZRPi[currentRPiInfo.RPiNr].ErrorCount) + "))\r" +
                        rtbEZPackets.Text;
                    }));
                }
            }
        }

        /// <summary>
        /// Run the task to listen for logger UDP packets without blocking UI
        /// </summary>
        private void RunLogListener(string localIPPort)
        {
            // Runs the logger receive loop on a pool thread. A malformed packet is reported and
            // the loop goes on. A port conflict, or any other exception outside the inner try,
            // ends the loop after a message box.
            Task.Run(async () =>
            {
                try
                {
                    using (UdpClient EZWinClient = new UdpClient(Convert.ToInt32(localIPPort)))
                    {
                        while (true)
                        {
                            var receivedResults = await EZWinClient.ReceiveAsync();
                            try
                            {
                                // A packet that EZRadioInfo.FromXml returns null for is dropped
                                // without any message.
                                EZRadioInfo radioInfo = EZRadioInfo.FromXml(Encoding.ASCII.GetString(receivedResults.Buffer));

                                if (radioInfo != null)
                                {
                                    // The count shown in the log lines counts accepted logger
                                    // packets.
                                    EZWin.LogPacketCount = EZWin.LogPacketCount + 1;
                                    // Re-parsing the buffer and converting it back to text gives
                                    // an indented copy for display. This parse can throw
                                    // XmlException, which the inner catch handles.
                                    EZWin.LogPacketData = Convert.ToString(XDocument.Parse(Encoding.UTF8.GetString(receivedResults.Buffer)));

                                    Extensions.InvokeIfRequired(this, new MethodInvoker(() =>
                                    {  // Update the current radio information....
                                        currentRadioInfo.Update(radioInfo);
                                    }));

                                    // Restart the KeepAliveTimer each time a UDP packet arrives
                                    TimerRPiKeepAlive.Stop(); TimerRPiKeepAlive.Start();

                                    // Logger traffic restarts the keep-alive countdown, so
                                    // keep-alive packets go out only while the logger is silent.
                                    OnUpdateFromLogSource();
                                }
                            }

                            // return incorrect XML exceptions caught
                            catch (XmlException eXml)
                            {
                                // The bad buffer, the parser message and the local endpoint are
                                // prepended to the packet box, and the loop then waits for the
                                // next datagram.
                                rtbEZPackets.Invoke(new MethodInvoker(() =>
                                {
                                    rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Received Result Buffer: \r\n" + Encoding.UTF8.GetString(receivedResults.Buffer) +
                                    "\r\n\r\n  XML Packet Parse Error Message: \r\n" + eXml.ToString() + "\r\n\r\n  Local EndPoint Message: \r\n" + EZWinClient.Client.LocalEndPoint.ToString() + "\r\n\r\n" + rtbEZPackets.Text;
                                }));
                                EZWin.LogPacketData = "";

                                // Restart the KeepAliveTimer each time a UDP packet arrives
                                TimerRPiKeepAlive.Stop(); TimerRPiKeepAlive.Start();
                            }
                        }
                    }
                }

                // Close the listeners and give error message on SocketErrors
                catch (SocketException ex)
                {
                    // A SocketException here usually comes from binding the port. OK returns from
                    // the task, so the console keeps running without logger input; Cancel exits
                    // the application.
                    if (Convert.ToString(MessageBox.Show(new Form { TopMost = true }, "FreqEZ detected a socket conflict when trying to open a UDP connection on port " + localIPPort + ". Is another copy of FreqEZ already running on this PC? This could produce unexpected output activations.\r\n\r\nError Message = " + ex.ToString() + "\r\n\r\nPress <OK> to continue despite this conflict,\r\nor <Cancel> to close the program.\r\n\r\n(You have been warned! ;-)", "PORT CONFLICT ERROR!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)) == "OK")
                    {
                        // Returning ends the task, so the logger port stays closed for the rest of
                        // this run.
                        return;
                    }
                    else
                        Application.Exit();
                }

                catch (XmlException)
                {
                    // return incorrect XML exceptions caught
                    rtbEZPackets.Invoke((MethodInvoker)(() => { rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  XML Parse Error Message received: \r\n" + EZWin.LogPacketData + "\r\n\r\n" + rtbEZPackets.Text; }));
                    EZWin.LogPacketData = "";

                    TimerRPiKeepAlive.Stop(); TimerRPiKeepAlive.Start();
                }

                // Give an error message on unexpected errors
                catch (Exception ex)
                {
                    // Any other exception ends the listener the same way; after OK, no more logger
                    // packets are read until the program restarts.
                    if (Convert.ToString(MessageBox.Show(new Form { TopMost = true }, "FreqEZ experienced and unexpected error while processing the UDP packet.\r\n\r\nError Message = " + ex.ToString() + "\r\n\r\nPress <OK> to continue despite this error,\r\nor <Cancel> to close the program.\r\n\r\n", "UNEXPECTED FreqEZ ERROR!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)) == "OK")
                    {
                        return;
                    }
                    else
                        Application.Exit();
                }
            });
        }

        // If an appropriate Radio Packet has been received and decoded, update the EZRPi[] and EZGpio[] arrays and the UI
        public void OnUpdateFromLogSource()
        {
            // Turns the latest logger packet into antenna lists for radio 1 and radio 2, checks
            // that a usable list exists, then runs the request, constraint, send and refresh
            // chain. A packet with no app value stops here, before anything is logged or sent.
            if (currentRadioInfo.app == null)
            {
                return;
            }
            // An Antenna value of 255 in N1MM mode stops processing with a message that points to
            // N1MM's antenna table, and nothing is sent.
            if (EZWin.Source == "Auto/N1MM" && currentRadioInfo.Antenna == 255)
            {
                Form f = new Form { TopMost = true };
                MessageBox.Show(f, "The N1MM+ Logger program does not have an antenna definition for this band.\r\rPlease edit N1MM's >Config >Antennas table to include this band.", "ERROR!  N1MM Antenna number listed as -1", MessageBoxButtons.OK);
                f.Close();
                return;
            }


            // Show the received logger packet
            if (currentRadioInfo.StationName == null)
            {
                // Both branches of the StationName test write the same log lines; only
                // EZShowPackets decides whether the full packet text is included.
                if (EZWin.EZShowPackets)
                    rtbEZPackets.Invoke((MethodInvoker)(() =>
                    {
                        rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Logr <RadoiInfo> pkt rcvd from [" + currentRadioInfo.StationName + "] " + currentRadioInfo.app + ", radio#" + currentRadioInfo.RadioNr.ToString() + " (" + Convert.ToString(EZWin.LogPacketCount) + ")\r\n" + EZWin.LogPacketData + "\r\r" +
                        rtbEZPackets.Text;
                    }));
                else
                    rtbEZPackets.Invoke((MethodInvoker)(() =>
                    {
                        rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Logr <RadoiInfo> pkt rcvd from [" + currentRadioInfo.StationName + "] " + currentRadioInfo.app + ", radio#" + currentRadioInfo.RadioNr.ToString() + " (" + Convert.ToString(EZWin.LogPacketCount) + ")\r\n" +
                        rtbEZPackets.Text;
                    }));
            }
            else
            {
                if (EZWin.EZShowPackets)
                    rtbEZPackets.Invoke((MethodInvoker)(() =>
                    {
                        rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Logr <RadoiInfo> pkt rcvd from [" + currentRadioInfo.StationName + "] " + currentRadioInfo.app + ", radio#" + currentRadioInfo.RadioNr.ToString() + " (" + Convert.ToString(EZWin.LogPacketCount) + ")\r\n" + EZWin.LogPacketData + "\r\r" +
                        rtbEZPackets.Text;
                    }));
                else
                    rtbEZPackets.Invoke((MethodInvoker)(() =>
                    {
                        rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Logr <RadoiInfo> pkt rcvd from [" + currentRadioInfo.StationName + "] " + currentRadioInfo.app + ", radio#" + currentRadioInfo.RadioNr.ToString() + " (" + Convert.ToString(EZWin.LogPacketCount) + ")\r\n" +
                        rtbEZPackets.Text;
                    }));
            }

            // N1MM mode maps the logger's antenna number 0–63 straight to a configured output
            // list: N1MM2Outs for radio 2, N1MMOuts otherwise.
            if (EZWin.Source == "Auto/N1MM" && currentRadioInfo.app == "N1MM" && currentRadioInfo.Antenna >= 0 && currentRadioInfo.Antenna <= 63)
            {
                if (currentRadioInfo.RadioNr == 2)
                {
                    EZWin.AntennaListR2 = EZWin.N1MM2Outs[currentRadioInfo.Antenna];
                }
                else
                {
                    EZWin.AntennaListR1 = EZWin.N1MMOuts[currentRadioInfo.Antenna];
                }

                // An auxiliary antenna selection of 0–64 is kept in EZWin, and
                // SetRequestedBitsAndBytes then treats that output as macro N.
                if (currentRadioInfo.IsAuxAntActivated && Convert.ToInt32(currentRadioInfo.AuxAntSelected) >= 0 && Convert.ToInt32(currentRadioInfo.AuxAntSelected) <= 64)
                {
                    EZWin.IsAuxAntActivated = true;
                    EZWin.AuxAntSelected = currentRadioInfo.AuxAntSelected;
                    EZWin.AuxAntSelectedName = currentRadioInfo.AuxAntSelectedName;
                }
            }

            else if (EZWin.Source == "Auto/FREQ" || EZWin.Source == "Auto/N1MM" && currentRadioInfo.Antenna >= 0 && currentRadioInfo.Antenna <= 63)
            {
                // && binds tighter than ||, so this branch runs for every Auto/FREQ packet, and
                // for Auto/N1MM packets whose app is not "N1MM" but that carry an antenna 0–63. It
                // matches TXFreq against the frequency ranges.
                EZWin.AntennaListR1 = "";

                // Match this frequency to the range of the FREQ1 - FREQx definitions for Radio 1
                for (int loopNr = 1; loopNr < EZWin.FREQLow.Length - 1; loopNr++)
                {
                    // Ranges are inclusive at both ends, and entry 0 is skipped. The first entry
                    // with a non-empty output list wins, and setting loopNr to the end stops the
                    // search. With no match the list stays empty, and the empty-list check below
                    // reports that for radio 1.
                    if (loopNr < EZWin.FREQLow.Length && currentRadioInfo.TXFreq >= EZWin.FREQLow[loopNr] && currentRadioInfo.TXFreq <= EZWin.FREQHigh[loopNr] && EZWin.FREQOuts[loopNr] != "")
                    {
                        EZWin.AntennaListR1 = EZWin.FREQOuts[loopNr];
                        loopNr = EZWin.FREQLow.Length - 1;
                    }
                }

                // Clear the Radio 2 antenna list before we load it.   
                EZWin.AntennaListR2 = "";

                // Match this frequency to the range of the FREQ1 - FREQx definitions for Radio 2
                for (int loopNr = 1; loopNr < EZWin.FREQLow.Length - 1; loopNr++)
                {
                    // Radio 2 uses its own FREQ2 tables but the same TXFreq, so both lists are
                    // matched against the one frequency in each packet.
                    if (loopNr < EZWin.FREQ2Low.Length && currentRadioInfo.TXFreq >= EZWin.FREQ2Low[loopNr] && currentRadioInfo.TXFreq >= EZWin.FREQ2Low[loopNr] && currentRadioInfo.TXFreq <= EZWin.FREQ2High[loopNr] && EZWin.FREQ2Outs[loopNr] != "")
                    {
                        EZWin.AntennaListR2 = EZWin.FREQ2Outs[loopNr];
                        loopNr = EZWin.FREQ2Low.Length - 1;
                    }
                }
            }

            if (EZWin.Source == "Auto/FREQ" || EZWin.Source == "Auto/N1MM")
            {
                //  Our AntennaListRX's are NULL after the frequency search
                if (((currentRadioInfo.RadioNr == 1 && EZWin.AntennaListR1 == null)) ||
                   ((currentRadioInfo.RadioNr == 2 && EZWin.AntennaListR2 == null)))
                {
                    // A null list after the search stops processing with a message that names the
                    // unmatched frequency.
                    Form f = new Form { TopMost = true };
                    MessageBox.Show(f, "Your logging program has sent an unexpected frequency to FreqEZ.\r\rThere are no definitions for this frequency (" +
                        currentRadioInfo.TXFreq.ToString() + ") in the FREQSource section of the EZConfig.xml file. Adjust your radio, or make configuration corrections and restart FreqEZ.", "ERROR!  FREQSource Configuration", MessageBoxButtons.OK);
                    f.Close(); return;
                }

                //  Empty antenna lists are not allowed
                else if (currentRadioInfo.RadioNr == 1 & EZWin.AntennaListR1.Count() == 0)
                {
                    // Count() counts the characters of the list, so 0 means an empty string. An
                    // empty radio 1 list is an error in every profile, while an empty radio 2 list
                    // is accepted in SO1O.
                    Form f = new Form { TopMost = true };
                    MessageBox.Show(f, "No antennas are Assigned for Radio #" + currentRadioInfo.RadioNr.ToString() + " to this band/frequency (" + currentRadioInfo.TXFreq.ToString() +
                        ") in the >Config definitions (FreqEZConfig.XML file). Make corrections to the <..." + "Source></..." + "Source> section of your >Config and restart FreqEZ.", "ERROR! " + EZWin.Source +
                        " Radio #" + currentRadioInfo.RadioNr.ToString() + " Configuration", MessageBoxButtons.OK);
                    // After the message box closes, the listener thread is held for 3 seconds
                    // before returning, and nothing is sent for this packet.
                    f.Close(); System.Threading.Thread.Sleep(3000); return;
                }
                else if (currentRadioInfo.RadioNr == 2 && EZWin.AntennaListR2.Count() == 0 && EZWin.SingleOpProfile != "SO1O")
                {
                    Form f = new Form { TopMost = true };
                    MessageBox.Show(f, "FreqEZ is configured for SO2R operation but no antennas are Assigned for Radio #" + currentRadioInfo.RadioNr.ToString() + " to this band/frequency (" +
                        currentRadioInfo.TXFreq.ToString() + ") in the >Config definitions (FreqEZConfig.XML file). Make corrections to the <..." + "Source></..." +
                        "Source> section of your >Config and restart FreqEZ.", "ERROR! " + EZWin.Source + " Radio #" + currentRadioInfo.RadioNr.ToString() +
                        " Configuration", MessageBoxButtons.OK);
                    f.Close(); System.Threading.Thread.Sleep(3000); return;
                }
            }

            // Update the EZ Window Controller Bytes and Bits to reflect antenna and BCD settings
            SetRequestedBitsAndBytes();

            // Apply the constraints to the requested bytes and bits
            IsConstraintsOrConflicts();

            // Send out the request bytes and request bits
            SendRequestedBitsAndBytes();

            // Refresh the Console UI 
            RefreshConsoleGroupBoxes();
        }

        // This function handles manual mouse clicks that generate a manual activate or deactivate
        public void OnUpdateFromMouseClickSource(byte localRPiNr, int localOutputNr)
        {
            // Ctrl is read at entry, so the modifier state at click time decides between the
            // forced-state cycle and manual selection.
            Keys pressedModifierKey = Control.ModifierKeys;

            // localOutputNr is the output number (1..16) within the RPi controller localRPiNr.

            // First, check the range - 1 -> 16
            if (localOutputNr < 1 | localOutputNr > 16) { return; }

            // Connect the OutputNr choice to the actual RPi Nr as per the button click selected by the user
            int localGpioNr = localOutputNr + ((localRPiNr - 1) * 16);

            // If the Ctrl key is pressed, or the output is the selected Aux antenna, then cycle the forced state of this output
            if (pressedModifierKey == Keys.Control || (EZWin.IsAuxAntActivated && localGpioNr == Convert.ToInt32(EZWin.AuxAntSelected)))
            {
                // If set to "*" transparent (no-status) or  "M" (Manual), set to ForcedOn
                if (EZGpio[localGpioNr].RequestedStatusByteForced == "*" || EZGpio[localGpioNr].RequestedStatusByteForced == "M")
                {
                    // Ctrl-click cycles the forced state: "*" or "M" becomes "O" (on), "O" becomes
                    // "F" (off), and "F" or anything else returns to "*". SetRequestedBitsAndBytes
                    // then copies any forced state other than "*" over the radio-driven request.
                    EZGpio[localGpioNr].RequestedStatusByteForced = "O";
                    EZGpio[localGpioNr].RequestedStatusByte = "O";
                    EZGpio[localGpioNr].RequestedRelayBit = true;
                }
                // Else if set to ForcedOn, then set it to ForcedOff
                else if (EZGpio[localGpioNr].RequestedStatusByteForced == "O")
                {
                    EZGpio[localGpioNr].RequestedStatusByteForced = "F";
                    EZGpio[localGpioNr].RequestedStatusByte = "F";
                    EZGpio[localGpioNr].RequestedRelayBit = false;
                }
                // Else , turn off the Forcing bits - set to "*"
                else
                {
                    EZGpio[localGpioNr].RequestedStatusByteForced = "*";
                    EZGpio[localGpioNr].RequestedStatusByte = "*";
                    EZGpio[localGpioNr].RequestedRelayBit = false;
                }

                // If we use the mouse to override the Antenna Selector, then reset it to unactivated
                if (EZWin.IsAuxAntActivated && localGpioNr == Convert.ToInt32(EZWin.AuxAntSelected))
                {
                    // A click on the output chosen as auxiliary antenna always comes here, even
                    // without Ctrl, and cancels the aux selection. The output returns to "*",
                    // loses its macro flag, and the aux state in EZWin is cleared.
                    EZWin.IsAuxAntActivated = false;
                    EZWin.AuxAntSelected = "";
                    EZGpio[localGpioNr].RequestedStatusByteForced = "*";
                    EZGpio[localGpioNr].RequestedStatusByte = "*";
                    EZGpio[localGpioNr].RequestedRelayBit = false; 
                    EZGpio[localGpioNr].IsAMacro = false;
                }
            }

            // If NO modifier key is pressed, then set the output(s) to "Manual" mode....
            else
            {
                // The default range is the clicked controller's 16 outputs, so RPi2 gives 17–32.
                // The MANUALPLUS branch recomputes it for each output in the list.
                int RpiRangeLow = 16 * localRPiNr - 15;
                int RpiRangeHigh = 16 * localRPiNr;
                string tempOutputNr = Convert.ToString(localGpioNr);
                string tmpStrXmlSettingsConfigData = Convert.ToString(gConfigXDocument);

                // Check for <ManualPlus> to see if we should make multiple relay selections from a single mouse click

                if (tmpStrXmlSettingsConfigData.Contains("<MANUALPLUSSource>") && tmpStrXmlSettingsConfigData.Contains("<Manual" + localGpioNr.ToString() + ">") && tmpStrXmlSettingsConfigData.Contains("</Manual" + localGpioNr.ToString() + ">"))
                {
                    // A MANUALPLUS entry ManualN lists the outputs that one click on output N
                    // selects, for example "<Manual5>5,6,20</Manual5>"; an empty entry falls back
                    // to N alone. The clicked output's own Constraints become "0" until the next
                    // CONFIG reload.
                    tempOutputNr = XElement.Parse(tmpStrXmlSettingsConfigData).Descendants("Manual" + localGpioNr.ToString()).First().Value;
                    if (tempOutputNr == null | tempOutputNr == "")
                    {
                        tempOutputNr = Convert.ToString(localGpioNr);
                    }

                    // Clear Constraints
                    EZGpio[localGpioNr].Constraints = "0";

                    // Parse the list of relay outputs
                    // Identify whether any output of the affected RPi groups is already selected - if so, deselect them
                    int tmpGpioNr = 0;              // This is the individual GPIO Nr in decimal
                    bool gpioAlreadySelected = false;

                    // A trailing comma makes every item end in one. "3,17" becomes "3,17,", the
                    // loop reads 3, moves on to "17,", reads 17, and stops at the empty remainder.
                    // The regex takes the first run of digits in what is left, so spaces are
                    // skipped.
                    tempOutputNr = tempOutputNr + ",";
                    for (string str = tempOutputNr; str.Length > 1; str = str.Substring(1 + str.IndexOf(",")))
                    {
                        // regex can do the following: capture any numbers from a string
                        tmpGpioNr = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(str, @"\d+").Value);
                        if (tmpGpioNr >= 1 && tmpGpioNr <= EZWin.MaxGpioNr)
                        {
                            // Output 17 belongs to controller trunc(16 / 16) + 1 = 2. Every
                            // controller named by the list is switched to Manual.
                            int RpiNrClicked = Convert.ToInt32(Math.Truncate(((Double)(tmpGpioNr - 1) / 16))) + 1;
                            RpiRangeLow = 16 * RpiNrClicked - 15;
                            RpiRangeHigh = 16 * RpiNrClicked;
                            EZRPi[RpiNrClicked].Source = "Manual";
                            arrBtnAuto[RpiNrClicked].Text = "Manual";
                            for (int loopNr = RpiRangeLow; loopNr <= RpiRangeHigh; loopNr++)
                            {
                                // First pass: any output of a named controller that is already
                                // Manual or radio-assigned is released. If even one was found, the
                                // second pass is skipped, so a second click on the same entry
                                // turns the set off.
                                if (EZGpio[loopNr].AssignedStatusByte == "M" || EZGpio[loopNr].AssignedStatusByte == "1" || EZGpio[loopNr].AssignedStatusByte == "2")
                                {
                                    EZGpio[loopNr].RequestedStatusByteForced = "*";
                                    EZGpio[loopNr].RequestedStatusByte = "*";
                                    EZGpio[loopNr].RequestedRelayBit = false;
                                    gpioAlreadySelected = true;
                                }
                            }
                        }
                    }
                    // None were already selected, so all listed outputs are set to Manual
                    if (!gpioAlreadySelected)
                    {
                        for (; tempOutputNr.Length > 1; tempOutputNr = tempOutputNr.Substring(1 + tempOutputNr.IndexOf(",")))
                        {
                            // regex can do the following: capture any numbers from a string
                            tmpGpioNr = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(tempOutputNr, @"\d+").Value);
                            // Second pass: each listed output within 1..MaxGpioNr is marked "M"
                            // and on.
                            if (tmpGpioNr >= 1 && tmpGpioNr <= EZWin.MaxGpioNr)
                            {
                                EZGpio[tmpGpioNr].RequestedStatusByteForced = "M";
                                EZGpio[tmpGpioNr].RequestedStatusByte = "M";
                                EZGpio[tmpGpioNr].RequestedRelayBit = true;
                            }
                        }
                    }
                }

                // <MANUALPLUS> Source definition has not been defined, or the clicked output is not a member of the defined MANUALPLUS list:
                // SINGLE OUTPUT ACTIVATION
                else
                {   // Toggle this GPIO Nr and deselect the other manual outputs of this RPi group.
                    // A plain click toggles one output. "*", "1" or "2" becomes Manual and on;
                    // "M", "O" or "F" becomes "*" and off. Other states such as "c" are left
                    // unchanged.
                    EZGpio[localGpioNr].IsConstrained = false;

                    if (EZGpio[localGpioNr].AssignedStatusByte == "*" || EZGpio[localGpioNr].AssignedStatusByte == "1" || EZGpio[localGpioNr].AssignedStatusByte == "2")
                    {
                        EZGpio[localGpioNr].RequestedStatusByteForced = "M";
                        EZGpio[localGpioNr].RequestedStatusByte = "M";
                        EZGpio[localGpioNr].RequestedRelayBit = true;
                    }
                    else if (EZGpio[localGpioNr].AssignedStatusByte == "M" || EZGpio[localGpioNr].AssignedStatusByte == "O" || EZGpio[localGpioNr].AssignedStatusByte == "F")
                    {
                        EZGpio[localGpioNr].RequestedStatusByteForced = "*";
                        EZGpio[localGpioNr].RequestedStatusByte = "*";
                        EZGpio[localGpioNr].RequestedRelayBit = false;
                    }

                    // Other Manual or radio-assigned outputs of the same controller are released,
                    // so a plain click leaves at most one Manual output per controller.
                    for (int loopNr = RpiRangeLow; loopNr <= RpiRangeHigh; loopNr++)
                    {
                        if (loopNr != localGpioNr)
                        {
                            if (EZGpio[loopNr].AssignedStatusByte == "M" || EZGpio[loopNr].AssignedStatusByte == "1" || EZGpio[loopNr].AssignedStatusByte == "2")
                            {
                                EZGpio[loopNr].RequestedStatusByteForced = "*";
                                EZGpio[loopNr].RequestedStatusByte = "*";
                                EZGpio[loopNr].RequestedRelayBit = false;
                            }
                        }
                    }

                    // Switching the controller to Manual stops the radio-driven branches from
                    // turning its outputs on.
                    EZRPi[localRPiNr].Source = "Manual";
                    arrBtnAuto[localRPiNr].Text = "Manual";
                }
            }
            SetRequestedBitsAndBytes();
            IsConstraintsOrConflicts();
            SendRequestedBitsAndBytes();
            RefreshConsoleGroupBoxes();
        }

        // Compute the requested status bytes and relay bits for each enabled RPi controller
        public void SetRequestedBitsAndBytes()
        {
            // Clear out previous history of requested bytes, bits...
            for (int loopGpioNr = 1; loopGpioNr <= EZWin.MaxGpioNr; loopGpioNr++)
            {
                // Clear initial Constraint flags
                if (EZGpio[loopGpioNr].IsConstrained == true)
                {
                    // Builds each output's RequestedStatusByte and RequestedRelayBit from the
                    // antenna lists, the profile, forced states and label macros;
                    // IsConstraintsOrConflicts and SendRequestedBitsAndBytes read the result.
                    // Outputs constrained on the previous pass are freed first, their constraint,
                    // forced state and request going back to "*" and off, so constraints are
                    // decided afresh.
                    EZGpio[loopGpioNr].IsConstrained = false;
                    EZGpio[loopGpioNr].ConstrainedBy = 0;
                    EZGpio[loopGpioNr].RequestedStatusByte = "*";
                    EZGpio[loopGpioNr].RequestedStatusByteForced = "*";
                    EZGpio[loopGpioNr].RequestedRelayBit = false;
                }

                // Don't let any selected AuxAnt be active in this loop, because its the last thing that we  want to process...
                if (EZWin.IsAuxAntActivated && loopGpioNr == Convert.ToInt32(EZWin.AuxAntSelected))
                {
                    // The aux output is reset here and re-added at the end of each controller
                    // pass, so it ends up above the list-driven states.
                    EZGpio[loopGpioNr].RequestedStatusByte = "*";
                    EZGpio[loopGpioNr].RequestedStatusByteForced = "*";
                    EZGpio[loopGpioNr].IsAMacro = false;
                }
            }

            // First, loop through the four possible RPi controllers and skip an RPi Controller that is not enabled...
            for (byte loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                // Disabled controllers keep whatever request state their outputs already had.
                if (!EZRPi[loopRPiNr].IsEnabled) continue;

                int OutputNrLow = 16 * loopRPiNr - 15;
                int OutputNrHigh = 16 * loopRPiNr;

                // Process the outputs only in these operating modes
                if (EZWin.SingleOpProfile == "SO2B" || EZWin.Source == "Auto/BCD" || (EZWin.SingleOpProfile == "SO1O" && (currentRadioInfo.RadioNr == 1) || (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 1) || (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 2) || (EZRPi[loopRPiNr].Source == "Manual")))
                {
                    // Radio 1 antenna list
                    if (currentRadioInfo.RadioNr == 1 || EZWin.Source == "Auto/BCD")
                    {
                        // The list is normalised to end in one comma with no leading commas: "5,6"
                        // becomes "5,6,", and ",,7" becomes "7,". The same list is normalised
                        // again on each controller pass, and Replace folds the extra comma.
                        EZWin.AntennaListR1 = EZWin.AntennaListR1 + ",";
                        EZWin.AntennaListR1 = EZWin.AntennaListR1.Replace(",,", ",");
                        while (EZWin.AntennaListR1.StartsWith(","))
                        {
                            EZWin.AntennaListR1 = EZWin.AntennaListR1.Remove(0, 1);
                        }

                        for (int loopGpioNr = OutputNrLow; loopGpioNr <= OutputNrHigh; loopGpioNr++)
                        {
                            // Outputs the controller last confirmed for radio 1, or as
                            // constrained, drop their radio 1 request, so a band change releases
                            // the old antennas before the new list is applied.
                            if (EZGpio[loopGpioNr].AssignedStatusByte == "1" || EZGpio[loopGpioNr].AssignedStatusByte == "c") EZGpio[loopGpioNr].RequestedStatusByteR1 = "*";
                            // In SO2A with radio 1 active, outputs confirmed for radio 2 are
                            // released too, so only the active radio keeps antennas.
                            if ((EZGpio[loopGpioNr].AssignedStatusByte == "2" || EZGpio[loopGpioNr].AssignedStatusByte == "c") && EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 1) EZGpio[loopGpioNr].RequestedStatusByteR2 = "*";
                        }

                        // compute the new requested bytes from the antenna list
                        for (string str = EZWin.AntennaListR1; str.Length > 1; str = str.Substring(1 + str.IndexOf(",")))
                        {
                            // SO1O = Single Operator 1 Radio Operator
                            // This also applies SO2B
                            if (EZWin.SingleOpProfile == "SO1O" || EZWin.SingleOpProfile == "SO2B" || (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 1))
                            {
                                // regex can do the following:capture any numbers from a string
                                int tmpGpioNr = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(str, @"\d+").Value);
                                // Each listed number within 1..MaxGpioNr is marked for radio 1
                                // unless it belongs to a Manual controller, so "5,6" marks outputs
                                // 5 and 6. The list holds global numbers, so one controller's pass
                                // can mark outputs of another controller.
                                if (tmpGpioNr >= 1 && tmpGpioNr <= EZWin.MaxGpioNr)
                                {
                                    int tmpRpiNr = Convert.ToInt32(Math.Truncate(((Double)(tmpGpioNr - 1) / 16))) + 1;
                                    if (EZRPi[tmpRpiNr].Source != "Manual") EZGpio[tmpGpioNr].RequestedStatusByteR1 = "1";
                                }
                            }

                            str = str.Replace(",,", ",");
                            while (str.StartsWith(","))
                            {
                                str = str.Remove(0, 1);
                            }
                        }
                    }

                    // Radio 2 antenna list
                    if (currentRadioInfo.RadioNr == 2 || EZWin.Source == "Auto/BCD")
                    {
                        EZWin.AntennaListR2 = EZWin.AntennaListR2 + ",";
                        EZWin.AntennaListR2 = EZWin.AntennaListR2.Replace(",,", ",");
                        while (EZWin.AntennaListR2.StartsWith(","))
                        {
                            EZWin.AntennaListR2 = EZWin.AntennaListR2.Remove(0, 1);
                        }

                        for (int loopGpioNr = OutputNrLow; loopGpioNr <= OutputNrHigh; loopGpioNr++)
                        {
                            if (EZGpio[loopGpioNr].AssignedStatusByte == "2" || EZGpio[loopGpioNr].AssignedStatusByte == "c") EZGpio[loopGpioNr].RequestedStatusByteR2 = "*";
                            // Mirror case: in SO2A with radio 2 active, outputs confirmed for
                            // radio 1 are released. Radio 2 marks are made only in SO2B, or in
                            // SO2A while radio 2 is active.
                            if ((EZGpio[loopGpioNr].AssignedStatusByte == "1" || EZGpio[loopGpioNr].AssignedStatusByte == "c") && EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 2) EZGpio[loopGpioNr].RequestedStatusByteR1 = "*";
                        }

                        for (string str = (EZWin.AntennaListR2); str.Length > 1; str = str.Substring(1 + str.IndexOf(",")))
                        {
                            if (EZWin.SingleOpProfile == "SO2B" || (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 2))
                            {
                                if (EZRPi[loopRPiNr].Source != "Manual")
                                {
                                    // regex can do the following:capture any numbers from a string
                                    int tmpGpioNr = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(str, @"\d+").Value);
                                    if (tmpGpioNr >= 1 && tmpGpioNr <= EZWin.MaxGpioNr)
                                    {
                                        int tmpRpiNr = Convert.ToInt32(Math.Truncate(((Double)(tmpGpioNr - 1) / 16))) + 1;
                                        if (EZRPi[tmpRpiNr].Source != "Manual") EZGpio[tmpGpioNr].RequestedStatusByteR2 = "2";
                                    }
                                }
                            }

                            str += ",";
                            str = str.Replace(",,", ",");
                            while (str.StartsWith(","))
                            {
                                str = str.Remove(0, 1);
                            }
                        }
                    }

                    // This will handle the auxiliary antenna options
                    if (EZWin.IsAuxAntActivated && EZWin.AuxAntSelected != "-1")
                    {
                        // The aux output gets code "N" in both its request and its forced state,
                        // and the forced-state loop below keeps it on.
                        EZGpio[Convert.ToInt32(EZWin.AuxAntSelected)].RequestedStatusByte = "N";
                        EZGpio[Convert.ToInt32(EZWin.AuxAntSelected)].RequestedStatusByteForced = "N";
                    }

                    // Handle operational modes: SO1O  SO2A  SO2B
                    if (EZWin.SingleOpProfile == "SO1O")
                    {
                        // In SO1O only radio 1 marks turn outputs on, and this loop resets all
                        // outputs of a Manual controller to "*" and off. The forced-state loop
                        // below can turn Manual outputs back on.
                        for (int loopNr = OutputNrLow; loopNr <= OutputNrHigh; loopNr++)
                        {
                            if (EZGpio[loopNr].RequestedStatusByteR1 == "1" && EZRPi[loopRPiNr].Source != "Manual")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "1";
                                EZGpio[loopNr].RequestedRelayBit = true;
                            }
                            else
                            {
                                EZGpio[loopNr].RequestedStatusByte = "*";
                                EZGpio[loopNr].RequestedRelayBit = false;
                            }
                        }
                    }
                    // In SO2A the active radio's marks decide, and the other radio's marks are
                    // ignored.
                    if (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 1)
                    {
                        for (int loopNr = OutputNrLow; loopNr <= OutputNrHigh; loopNr++)
                        {
                            if (EZGpio[loopNr].RequestedStatusByteR1 == "1")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "1";
                                EZGpio[loopNr].RequestedRelayBit = true;
                            }
                            else
                            {
                                EZGpio[loopNr].RequestedStatusByte = "*";
                                EZGpio[loopNr].RequestedRelayBit = false;
                            }
                        }
                    }
                    if (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 2)
                    {
                        for (int loopNr = OutputNrLow; loopNr <= OutputNrHigh; loopNr++)
                        {
                            if (EZGpio[loopNr].RequestedStatusByteR2 == "2")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "2";
                                EZGpio[loopNr].RequestedRelayBit = true;
                            }
                            else
                            {
                                EZGpio[loopNr].RequestedStatusByte = "*";
                                EZGpio[loopNr].RequestedRelayBit = false;
                            }
                        }
                    }
                    // In SO2B both radios can hold outputs; a radio 1 mark takes precedence when
                    // both radios mark the same output.
                    if (EZWin.SingleOpProfile == "SO2B")
                    {
                        for (int loopNr = OutputNrLow; loopNr <= OutputNrHigh; loopNr++)
                        {
                            if (EZGpio[loopNr].RequestedStatusByteR1 == "1")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "1";
                                EZGpio[loopNr].RequestedRelayBit = true;
                            }
                            else if (EZGpio[loopNr].RequestedStatusByteR2 == "2")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "2";
                                EZGpio[loopNr].RequestedRelayBit = true;
                            }
                            else if (EZGpio[loopNr].RequestedStatusByteR2 != "2" && EZGpio[loopNr].RequestedStatusByteR1 != "1")
                            {
                                EZGpio[loopNr].RequestedStatusByte = "*";
                                EZGpio[loopNr].RequestedRelayBit = false;
                            }
                        }
                    }

                    // Do this last, because the AutoSelector radio button is last in the list...
                    if (EZWin.IsAuxAntActivated && Convert.ToInt32(EZWin.AuxAntSelected) >= 0 && Convert.ToInt32(EZWin.AuxAntSelected) <= 64)
                    {
                        // The aux output is forced on as macro N after the profile loops, which
                        // could have switched it off.
                        EZGpio[Convert.ToInt32(EZWin.AuxAntSelected)].RequestedStatusByteMacro = "N";
                        EZGpio[Convert.ToInt32(EZWin.AuxAntSelected)].IsAMacro = true;
                        EZGpio[Convert.ToInt32(EZWin.AuxAntSelected)].RequestedRelayBit = true;
                    }

                    // This handles forced outputs as well as the macro outputs (as specified by the labels)
                    for (int loopGpioNr = OutputNrLow; loopGpioNr <= OutputNrHigh; loopGpioNr++)
                    {
                        // If there is an explicit forced state for this output, then send it
                        if (EZGpio[loopGpioNr].RequestedStatusByteForced != "*")
                        {
                            // Forced states win over everything else: "F" is sent as off, and any
                            // other forced code ("O", "M", "N") as on.
                            EZGpio[loopGpioNr].RequestedStatusByte = EZGpio[loopGpioNr].RequestedStatusByteForced;

                            // If this is a forced off, then make sure the RelayBit is OFF...
                            if (EZGpio[loopGpioNr].RequestedStatusByteForced == "F") EZGpio[loopGpioNr].RequestedRelayBit = false;
                            else EZGpio[loopGpioNr].RequestedRelayBit = true;
                        }

                        // Manual mode clears the radio 1 / radio 2 macro outputs
                        else if (EZRPi[loopRPiNr].Source == "Manual" && (EZGpio[loopGpioNr].RequestedStatusByteMacro == "1" | EZGpio[loopGpioNr].RequestedStatusByteMacro == "2"))
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "*";
                            EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // Auto Mode - this only applies to the BOTH profile...
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "*" && EZWin.SingleOpProfile == "Both")
                        {
                            if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "A" && currentRadioInfo.ActiveRadioNr == 1)
                            {
                                EZGpio[loopGpioNr].RequestedStatusByte = "A";
                                EZGpio[loopGpioNr].RequestedRelayBit = true;
                            }
                            else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "B" && currentRadioInfo.ActiveRadioNr == 2)
                            {
                                EZGpio[loopGpioNr].RequestedStatusByte = "B";
                                EZGpio[loopGpioNr].RequestedRelayBit = true;
                            }
                        }

                        // Macro Modes...
                        // {IsTx} - activate while transmitting
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "T")
                        {
                            // Macro outputs follow live state instead of the lists. T follows the
                            // controller's TX flag and R its inverse, J and K follow TX while
                            // radio 1 or 2 is active, and A and B follow the active radio.
                            EZGpio[loopGpioNr].RequestedStatusByte = "T";
                            if (EZRPi[loopRPiNr].RcvdIsTx) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }


                        // {IsRx} - activate while receiving
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "R")
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "R";
                            if (!EZRPi[loopRPiNr].RcvdIsTx) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // {IsR1Lk} - activate while transmitting on radio 1
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "J")
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "J";
                            if (EZRPi[loopRPiNr].RcvdIsTx && currentRadioInfo.ActiveRadioNr == 1) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // {IsR2Lk} - activate while transmitting on radio 2
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "K")
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "K";
                            if (EZRPi[loopRPiNr].RcvdIsTx && currentRadioInfo.ActiveRadioNr == 2) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // {IsR1} - activate while radio 1 is active
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "A")
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "A";
                            if (currentRadioInfo.ActiveRadioNr == 1) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // {IsR2} - activate while radio 2 is active
                        else if (EZGpio[loopGpioNr].RequestedStatusByteMacro == "B")
                        {
                            EZGpio[loopGpioNr].RequestedStatusByte = "B";
                            if (currentRadioInfo.ActiveRadioNr == 2) EZGpio[loopGpioNr].RequestedRelayBit = true;
                            else EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }

                        // In this not-forced, no macro option, we need to blank the output since the manual mode has been set
                        else if (EZRPi[loopRPiNr].Source == "Manual" && (EZGpio[loopGpioNr].RequestedStatusByte == "1" | EZGpio[loopGpioNr].RequestedStatusByte == "2"))
                        {
                            // Requests for radio 1 or 2 that remain on a Manual controller are
                            // cleared.
                            EZGpio[loopGpioNr].RequestedStatusByte = "*";
                            EZGpio[loopGpioNr].RequestedRelayBit = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the outputs listed in the Constraints of any output that is requested on. Each
        /// listed output that is not the output itself, lies within 1..MaxGpioNr and is not a macro
        /// gets request "c" and off. Outputs are scanned in ascending order: if output 3 constrains
        /// "4,5", output 4 is already off when its turn comes, so its own constraints are not
        /// applied. Returns false in every case.
        /// </summary>
        public bool IsConstraintsOrConflicts()
        {
            // Set the constraint byte and bit as required for the constraints..
            for (int loopGpioNr = 1; loopGpioNr <= EZWin.MaxGpioNr; loopGpioNr++)
            {
                // If this GPIO output is activated, then it constrains the outputs listed in its Constraints
                if (EZGpio[loopGpioNr].RequestedRelayBit && EZGpio[loopGpioNr].Constraints.Length != 0 && EZGpio[loopGpioNr].Constraints != "0")
                {
                    // Items are split the same way as the antenna lists: "4,5" becomes "4,5,",
                    // then 4 is read, then "5,".
                    for (string tmpStr = (EZGpio[loopGpioNr].Constraints + ","); tmpStr.Length > 1; tmpStr = tmpStr.Substring(1 + tmpStr.IndexOf(",")))
                    {
                        // regex can do the following: capture any numbers from a string
                        int tmpLoopNr = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(tmpStr, @"\d+").Value);
                        // An output listed in its own Constraints is ignored, and numbers above
                        // MaxGpioNr are skipped, so constraints that point at a disabled higher
                        // controller have no effect.
                        if (loopGpioNr != tmpLoopNr && tmpLoopNr >= 1 && tmpLoopNr <= EZWin.MaxGpioNr)
                        {
                            if (!EZGpio[tmpLoopNr].IsAMacro)
                            {
                                EZGpio[tmpLoopNr].RequestedStatusByte = "c";
                                EZGpio[tmpLoopNr].RequestedRelayBit = false;
                                // ConstrainedBy records which output caused the block.
                                EZGpio[tmpLoopNr].ConstrainedBy = loopGpioNr;
                            }
                        }

                        tmpStr = tmpStr.Replace(",,", ",");
                        while (tmpStr.StartsWith(","))
                        {
                            tmpStr = tmpStr.Remove(0, 1);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each enabled controller, packs its 16 outputs into a 16-character status string and
        /// a 16-character "0"/"1" bit string. When the profile and radio allow, it sends them with
        /// a fresh checksum as one XML datagram. Afterwards it logs the send, adjusts the
        /// keep-alive interval and restarts the no-response timer. Character k of each string is
        /// output 16(n − 1) + k.
        /// </summary>
        public void SendRequestedBitsAndBytes()
        {
            // Check each controllers information, rebuild the message and send it...
            for (byte loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                // At the EZRPi Group level, do this only if IsEnabled
                if (EZRPi[loopRPiNr] == null || EZRPi[loopRPiNr].IsEnabled == false) continue;

                // This is the initial blanking process, reset before each use
                EZRPi[loopRPiNr].RequestedStatusBytes = "";
                EZRPi[loopRPiNr].RequestedRelayBits = "";

                // Build the requested bytes and bits of this Controller
                for (int loopGpioNr = 16 * loopRPiNr - 15, tmpLoopNr = loopGpioNr; tmpLoopNr <= 16 * loopRPiNr; tmpLoopNr++)
                {
                    // With RPi2 and only output 18 forced on, the bytes are "*O**************" and
                    // the bits "0100000000000000".
                    EZRPi[loopRPiNr].RequestedStatusBytes += EZGpio[tmpLoopNr].RequestedStatusByte;

                    if (EZGpio[tmpLoopNr].RequestedRelayBit) EZRPi[loopRPiNr].RequestedRelayBits += "1";
                    else EZRPi[loopRPiNr].RequestedRelayBits += "0";
                }

                // With a BCD source and no radio number, or in Manual mode, send as radio 1
                if ((EZWin.Source == "Auto/BCD" && EZWin.SingleOpProfile == "SO1O" && currentRadioInfo.RadioNr == 0) || EZWin.Source == "Manual") currentRadioInfo.RadioNr = 1;

                // The line above sets the logger's RadioNr to 1 in BCD mode with SO1O and no radio
                // yet, and always in Manual mode, and that value persists. A packet goes out in
                // SO1O only while radio 1 is current, in SO2A only for the active radio, and
                // always in SO2B or Manual. SetSentCheckSumMD5 runs before the packet is built
                // because it sets CalculatedCheckSumMD5 and SentPacketType, which the packet
                // carries.
                if ((EZWin.SingleOpProfile == "SO1O" && (currentRadioInfo.RadioNr == 1)) || (EZWin.SingleOpProfile == "SO2A" && (currentRadioInfo.RadioNr == currentRadioInfo.ActiveRadioNr)) || EZWin.SingleOpProfile == "SO2B" || EZWin.Source == "Manual" || EZRPi[loopRPiNr].Source == "Manual")
                {
                    // Calculate the checksum...
                    SetSentCheckSumMD5(loopRPiNr);
                    // Open a UDP connection on loopRPiNr's IP Port and send the packet
                    XDocument tmpProposedPacketFormat = new XDocument(
                            new XElement("EZWinPacket",
                                new XElement("ConsoleNetName", EZWin.ConsoleNetName),
                                 new XElement("WinVersion", EZWin.WinVersion),
                                new XElement("RPiNr", Convert.ToString(EZRPi[loopRPiNr].RPiNr)),
                                new XElement("RadioNr", currentRadioInfo.RadioNr),
                                new XElement("LogPort", EZWin.IPPort),
                                new XElement("Source", EZRPi[loopRPiNr].Source),
                                new XElement("ConsoleDisconnect", EZWin.ConsoleDisconnect),
                                new XElement("RequestedBits", EZRPi[loopRPiNr].RequestedRelayBits),
                                new XElement("RequestedBytes", EZRPi[loopRPiNr].RequestedStatusBytes),
                                new XElement("BCDValue", EZRPi[loopRPiNr].RcvdBCDValue),
                                new XElement("IsTransmitting", EZRPi[loopRPiNr].RcvdIsTx),
                                new XElement("PacketType", EZRPi[loopRPiNr].SentPacketType),
                                new XElement("CheckSumMD5", EZRPi[loopRPiNr].CalculatedCheckSumMD5)
                        ));

                    // We just need agiven RPi controller's IP Address..
                    string TmpProposedPacketData = "<? xml version = \"1.0\" encoding = \"utf-8\" ?>\r\n" + tmpProposedPacketFormat.ToString();
                    // The text is a hand-written declaration line followed by the packet. The
                    // whole string is ASCII-encoded and sent as one datagram to the controller's
                    // configured address and port.
                    Byte[] sendBytes = Encoding.ASCII.GetBytes(TmpProposedPacketData);
                    using (UdpClient clientForSettings = new UdpClient())
                    {
                        clientForSettings.Send(sendBytes, sendBytes.Length, EZRPi[loopRPiNr].IPAddress, Convert.ToInt32(EZRPi[loopRPiNr].IPPort));
                    }

                    // Update the console based on the sent packet
                    uint rpiSentPacketCount = 0;
                    DateTime tmpTimeStamp = DateTime.UtcNow;

                    // Sent copies and counters are kept per radio. The late deadline is now plus
                    // pktLateInterval (500 ms), and TimerRPiNoResponse_Tick compares it against
                    // the receive time.
                    if (currentRadioInfo.RadioNr == 2)
                    {
                        EZRPi[loopRPiNr].SentPacketDataR2 = TmpProposedPacketData;
                        EZRPi[loopRPiNr].SentStatusBytes = EZRPi[loopRPiNr].RequestedStatusBytes;
                        EZRPi[loopRPiNr].SentRelayBitsR2 = EZRPi[loopRPiNr].RequestedRelayBitsR2;
                        EZRPi[loopRPiNr].SentCheckSumMD5 = EZRPi[loopRPiNr].CalculatedCheckSumMD5;
                        EZRPi[loopRPiNr].SentPacketUTCR2 = tmpTimeStamp;
                        EZRPi[loopRPiNr].LatePacketUTCR2 = DateTime.UtcNow.AddMilliseconds(pktLateInterval);
                        EZRPi[loopRPiNr].SentPacketCountR2++;
                        rpiSentPacketCount = EZRPi[loopRPiNr].SentPacketCountR2;
                    }
                    else
                    {
                        EZRPi[loopRPiNr].SentPacketDataR1 = TmpProposedPacketData;
                        EZRPi[loopRPiNr].SentStatusBytes = EZRPi[loopRPiNr].RequestedStatusBytes;
                        EZRPi[loopRPiNr].SentRelayBitsR1 = EZRPi[loopRPiNr].RequestedRelayBitsR1;
                        EZRPi[loopRPiNr].SentCheckSumMD5 = EZRPi[loopRPiNr].CalculatedCheckSumMD5;
                        EZRPi[loopRPiNr].SentPacketUTCR1 = tmpTimeStamp;
                        EZRPi[loopRPiNr].LatePacketUTCR1 = DateTime.UtcNow.AddMilliseconds(pktLateInterval);
                        EZRPi[loopRPiNr].SentPacketCountR1++;
                        rpiSentPacketCount = EZRPi[loopRPiNr].SentPacketCountR1;
                    }

                    // With ShowPackets, the full packet text is logged under the summary line.
                    if (EZRPi[loopRPiNr].ShowPackets)
                    {
                        rtbEZPackets.Invoke(new MethodInvoker(() =>
                        {
                            rtbEZPackets.Text = "\r" + tmpTimeStamp.ToString("HH:mm:ss.fff") + "  Sent to RPi#" + EZRPi[loopRPiNr].RPiNr.ToString() + " " +
                            EZRPi[loopRPiNr].SentPacketType + " pkt [" + EZRPi[loopRPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                            " by " + EZWin.ConsoleNetName + " (" + rpiSentPacketCount.ToString() + ")\r" + TmpProposedPacketData + "\r" +
                            rtbEZPackets.Text;
                        }));
                    }
                    else
                    {

                        rtbEZPackets.Invoke(new MethodInvoker(() =>
                        {
                            rtbEZPackets.Text = "\r" + tmpTimeStamp.ToString("HH:mm:ss.fff") + "  Sent to RPi#" + EZRPi[loopRPiNr].RPiNr.ToString() + " " +
                            EZRPi[loopRPiNr].SentPacketType + " pkt [" + EZRPi[loopRPiNr].Caption + "] radio#" + currentRadioInfo.RadioNr.ToString() +
                            " by " + EZWin.ConsoleNetName + " (" + rpiSentPacketCount.ToString() + ")\r" + rtbEZPackets.Text;
                        }));
                    }
                }

                // For sources other than Auto/BCD and Manual, keep-alives slow to 15 s once a
                // controller has had more than two packets on either radio; Auto/BCD and Manual go
                // back to 5 s after more than three.
                if (EZWin.Source != "Auto/BCD" && EZWin.Source != "Manual")
                {
                    if (EZRPi[loopRPiNr].SentPacketCountR1 > 2 || EZRPi[loopRPiNr].SentPacketCountR2 > 2)
                    {
                        TimerRPiKeepAlive.Interval = 15000;
                    }
                }
                else if (EZWin.Source == "Auto/BCD" || EZWin.Source == "Manual")
                {
                    if (EZRPi[loopRPiNr].SentPacketCountR1 > 3 || EZRPi[loopRPiNr].SentPacketCountR2 > 3)
                    {
                        TimerRPiKeepAlive.Interval = 5000;
                    }
                }
            }
            // Enabled is set, and then Stop and Start restart the 50 ms one-shot, so the
            // no-response check runs shortly after every send round.
            TimerRPiNoResponse.Enabled = true;
            TimerRPiNoResponse.Stop();
            TimerRPiNoResponse.Start();
        }

        // Arrange the labels and buttons in the four RPi group boxes
        public void RefreshConsoleGroupBoxes()
        {
            // Redraws the TX label, the r1/R1 and r2/R2 indicators and all 16 buttons of each
            // enabled controller from the states the controllers reported. A controller is skipped
            // until it has reported a 16-character AssignedBytes. Each change goes through Invoke,
            // which runs it on the thread that owns the control, because this method is called
            // from listener and timer threads as well as UI handlers.
            for (int thisRPiNr = 1; thisRPiNr <= 4; thisRPiNr++)
            {
                // Only refresh enabled RPi controllers with a complete set of assigned bytes
                if (EZRPi[thisRPiNr].IsEnabled && EZRPi[thisRPiNr].AssignedBytes.Length == 16)
                {
                    // The TX label follows the TX flag that this controller reported.
                    if (EZRPi[thisRPiNr].RcvdIsTx)
                    {
                        arrLblTx[thisRPiNr].Invoke(new MethodInvoker(() =>
                        {
                            arrLblTx[thisRPiNr].Text = "TX";
                        }));
                    }
                    else
                    {
                        arrLblTx[thisRPiNr].Invoke(new MethodInvoker(() =>
                        {
                            arrLblTx[thisRPiNr].Text = "";
                        }));
                    }

                    // R1.
                    if (currentRadioInfo.RadioNr == 1 || EZWin.Source == "Auto/BCD")
                    {
                        // Upper-case "R1" marks the radio that holds antennas in the current
                        // profile and lower-case "r1" the other radio. Outside SO2B, lighting one
                        // indicator resets the other to lower case.
                        if ((EZWin.SingleOpProfile == "SO1O") | (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 1) | (EZWin.SingleOpProfile == "SO2B"))
                        {
                            lblR1TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR1TxRx.ForeColor = Color.Blue;
                                lblR1TxRx.BackColor = EZGpioOutput.NormalOnColorR1;
                                lblR1TxRx.Text = "R1";
                            }));
                        }
                        else
                        {
                            lblR1TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR1TxRx.BackColor = SystemColors.GradientInactiveCaption;
                                lblR1TxRx.Text = "r1";
                            }));
                        }

                        if (lblR1TxRx.Text == "R1" && EZWin.SingleOpProfile != "SO2B")
                        {
                            lblR2TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR2TxRx.BackColor = SystemColors.GradientInactiveCaption;
                                lblR2TxRx.Text = "r2";
                            }));
                        }
                    }

                    // R2.
                    if ((EZWin.SingleOpProfile != "SO1O" && currentRadioInfo.RadioNr == 2) || (EZWin.Source == "Auto/BCD" && EZWin.SingleOpProfile == "SO2B"))
                    {
                        // Radio 2 is shown only outside SO1O while radio 2 sent the last logger
                        // packet, or in BCD mode under SO2B.
                        if (EZWin.SingleOpProfile == "SO2B" | (EZWin.SingleOpProfile == "SO2A" && currentRadioInfo.ActiveRadioNr == 2))
                        {
                            lblR2TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR2TxRx.ForeColor = Color.Blue;
                                lblR2TxRx.BackColor = EZGpioOutput.NormalOnColorR2;
                                lblR2TxRx.Text = "R2";
                            }));
                        }
                        else
                        {
                            lblR2TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR2TxRx.BackColor = SystemColors.GradientInactiveCaption;
                                lblR2TxRx.Text = "r2";
                            }));
                        }

                        if (lblR2TxRx.Text == "R2" && EZWin.SingleOpProfile != "SO2B")
                        {
                            lblR1TxRx.Invoke(new MethodInvoker(() =>
                            {
                                lblR1TxRx.BackColor = SystemColors.GradientInactiveCaption;
                                lblR1TxRx.Text = "r1";
                            }));
                        }
                    }

                    // Verify the state of each output...
                    for (int loopRelayNr = 1; loopRelayNr <= 16; loopRelayNr++)
                    {
                        // This is the GpioOutput(s) of interest in the UI
                        int outputNr = loopRelayNr + ((thisRPiNr - 1) * 16);

                        // First, check the Macro State and if so, show this button at its Label-Defined State...
                        if (EZGpio[outputNr].IsAMacro)
                        {
                            // Macro buttons are never clickable, except N, which is enabled while
                            // the aux antenna is active. Each shows its macro code while its
                            // condition holds and "*" otherwise.
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].Enabled = false;
                            }));

                            // A and B light while their radio is active, R and T with the
                            // controller's receive or TX state, and J and K with TX while radio 1
                            // or 2 is active.
                            if (EZGpio[outputNr].AssignedStatusByte == "A" && currentRadioInfo.ActiveRadioNr == 1)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{1}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "B" && currentRadioInfo.ActiveRadioNr == 2)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{2}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "R" && !EZRPi[thisRPiNr].RcvdIsTx)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{R}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "T" && EZRPi[thisRPiNr].RcvdIsTx)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{T}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "J" && EZRPi[thisRPiNr].RcvdIsTx && currentRadioInfo.ActiveRadioNr == 1)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{J}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "K" && EZRPi[thisRPiNr].RcvdIsTx && currentRadioInfo.ActiveRadioNr == 2)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "{K}";
                                }));
                            }
                            else if (EZGpio[outputNr].AssignedStatusByte == "N" && EZWin.IsAuxAntActivated)
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.MacroOnColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "N";
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Enabled = true;
                                }));
                            }
                            else
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.NormalOffColor;
                                }));

                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Text = "*";
                                }));
                            }
                        }

                        // this is the in use check...
                        else
                        {
                            // Set the in-use or constrained state and skip the rest for this output

                            if (EZGpio[outputNr].IsInUse)
                            {
                                // An output in use elsewhere, or constrained, is drawn and
                                // disabled here, and the assigned-state mapping below is skipped
                                // for it.
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.InUseColor;
                                    arrBtnEz[outputNr].Text = EZGpio[outputNr].IsInUseChar;
                                    arrBtnEz[outputNr].Enabled = false;
                                }));
                                continue;
                            }
                            else if (EZGpio[outputNr].IsConstrained | EZGpio[outputNr].AssignedStatusByte == "c")
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].BackColor = EZGpioOutput.ConstraintColor;
                                    arrBtnEz[outputNr].Text = "c";
                                    arrBtnEz[outputNr].Enabled = false;
                                }));
                                continue;
                            }
                            // Else this is a click-able console control
                            else
                            {
                                arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                                {
                                    arrBtnEz[outputNr].Enabled = true;
                                }));
                            }
                        }

                        //  Map the assigned status of the output:   * OFF,  1 = radio 1,  2 = radio 2,  M = Manual, O = forced on, F = forced off, c = constrained
                        if (EZGpio[outputNr].AssignedStatusByte == "*")
                        {
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.NormalOffColor;
                                arrBtnEz[outputNr].Text = "*";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "1")
                        {
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.NormalOnColorR1;
                                arrBtnEz[outputNr].Text = "r1";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "2")
                        {
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.NormalOnColorR2;
                                arrBtnEz[outputNr].Text = "r2";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "M")
                        {
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.ManualOnColor;
                                arrBtnEz[outputNr].Text = "M";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "O")
                        {   // Forced on
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.ForcedOnColor;
                                arrBtnEz[outputNr].Text = "ON";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "F")
                        {   // Forced off
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.ForcedOffColor;
                                arrBtnEz[outputNr].Text = "OFF";
                            }));
                        }
                        else if (EZGpio[outputNr].AssignedStatusByte == "c")
                        {
                            // Constrained from activating
                            EZGpio[outputNr].IsConstrained = true;
                            arrBtnEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                arrBtnEz[outputNr].BackColor = EZGpioOutput.ConstraintColor;
                                arrBtnEz[outputNr].Text = "c";
                                arrBtnEz[outputNr].Enabled = true;
                            }));
                        }
                        else if (arrBtnEz[outputNr].Text == "N")
                        {
                            // Aux antenna assigned to this button - show its name
                            arrTbEz[outputNr].Invoke(new MethodInvoker(() =>
                            {
                                // A button already showing "N" that matches no other state gets
                                // the aux antenna's name in its label box.
                                arrTbEz[outputNr].Text = EZWin.AuxAntSelectedName;
                            }));
                        }
                    }
                }
            }
        }


        // Handle a change of an output label text
        private void OnAntRelayLabel_TextChanged(object sender, EventArgs e)
        {
            // Runs on every edit of an output label. The output number comes from the textbox
            // name, the text is written into the in-memory settings document, and the macro code
            // is recomputed. The button stays disabled for macro labels and is enabled again only
            // when no macro token remains.
            TextBox tmpText = (TextBox)sender;
            // The regex finds the first run of digits in the name, at index 7 after the "tbRelay"
            // prefix, so "tbRelay37" gives 37.
            int stringStartPosition = System.Text.RegularExpressions.Regex.Match(tmpText.Name, @"\d+").Index;
            int gpioNr = Convert.ToInt32(tmpText.Name.Substring(stringStartPosition));

            // Disable the output button while the label is processed
            arrBtnEz[gpioNr].Invoke(new MethodInvoker(() =>
            {
                arrBtnEz[gpioNr].Enabled = false;
            }));

            // Store the new label in the settings document
            gSettingsXDocument.Root.Descendants("Label" + Convert.ToString(gpioNr)).First().Value = tmpText.Text;

            EZGpio[gpioNr].labelText = tmpText.Text;

            // Check for macro labels in the textbox and set the macro state of this output

            arrBtnEz[gpioNr].Invoke(new MethodInvoker(() =>
            {
                arrBtnEz[gpioNr].Enabled = false;
            }));

            if (EZGpio[gpioNr].labelText.Contains("{IsR1}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "A"; EZGpio[gpioNr].IsAMacroChar = "A"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsR2}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "B"; EZGpio[gpioNr].IsAMacroChar = "B"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsRx}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "R"; EZGpio[gpioNr].IsAMacroChar = "R"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsTx}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "T"; EZGpio[gpioNr].IsAMacroChar = "T"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsR1Lk}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "J"; EZGpio[gpioNr].IsAMacroChar = "J"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsR2Lk}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "K"; EZGpio[gpioNr].IsAMacroChar = "K"; EZGpio[gpioNr].IsAMacro = true;
            }
            else if (EZGpio[gpioNr].labelText.Contains("{IsAuxAnt}"))
            {
                // Set the internal flags in the EZGpio[] object for the UI
                EZGpio[gpioNr].RequestedStatusByteMacro = "N"; EZGpio[gpioNr].IsAMacroChar = "N"; EZGpio[gpioNr].IsAMacro = true;
            }
            else
            {
                // Not a macro - clear the macro flags and re-enable the output button
                EZGpio[gpioNr].IsAMacro = false; EZGpio[gpioNr].IsAMacroChar = "";
                // With RequestedStatusByteMacro back at "*", SetRequestedBitsAndBytes no longer
                // treats the output as a macro on its next pass.
                EZGpio[gpioNr].RequestedStatusByteMacro = "*";
                EZGpio[gpioNr].RequestedStatusByte = "*";

                arrBtnEz[gpioNr].Invoke(new MethodInvoker(() =>
                {
                    arrBtnEz[gpioNr].Enabled = true;
                }));
            }
        }

        // The source button handler that switches an RPi group between Auto and Manual selection...
        private void BtnAutoManual_Click(object sender, EventArgs e)
        {
            // Get the index of the button we're clicking on - which will be either 1-4
            Button tmpButton = (Button)sender;
            // The controller number comes from the button name: "btnAuto3" gives 3.
            int stringStartPosition = System.Text.RegularExpressions.Regex.Match(tmpButton.Name, @"\d+").Index;

            byte rpiClickedNr = Convert.ToByte(tmpButton.Name.Substring(stringStartPosition));

            // When the whole console is in Manual there is no auto source to return to, so the
            // click changes nothing.
            if (EZWin.Source == "Manual")
            {
                // Can't change it if we are in manual mode (its locked in this state)
                return;
            }
            // Toggles between Manual and the console-wide source, such as Auto/FREQ. The button
            // text and EZRPi[n].Source change together.
            if (EZRPi[rpiClickedNr].Source == "Manual")
            {
                tmpButton.Text = EZWin.Source;
                EZRPi[rpiClickedNr].Source = EZWin.Source;
            }
            else
            {
                tmpButton.Text = "Manual";
                EZRPi[rpiClickedNr].Source = "Manual";
                arrBtnAuto[rpiClickedNr].Text = "Manual";
            }

            // Clean up all existing values of "M"
            int outputRangeLow = 1 + (rpiClickedNr - 1) * 16;
            // Controller 3 covers outputs 1 + 2 × 16 = 33 to 48. Its Manual outputs are cleared in
            // every request field so the next pass does not resend them.
            int outputRangeHigh = rpiClickedNr * 16;

            for (int loopNr = outputRangeLow; loopNr <= outputRangeHigh; loopNr++)
            {
                if (EZGpio[loopNr].AssignedStatusByte == "M")
                {
                    EZGpio[loopNr].IsConstrained = false;
                    EZGpio[loopNr].ConstrainedBy = 0;
                    EZGpio[loopNr].RequestedStatusByte = "*";
                    EZGpio[loopNr].RequestedStatusByteR1 = "*";
                    EZGpio[loopNr].RequestedStatusByteR2 = "*";
                    EZGpio[loopNr].RequestedRelayBit = false;
                    EZGpio[loopNr].RequestedStatusByteForced = "*";
                }
            }

            // Send it to reset everything on this group of gpio outputs on this RPi
            SetRequestedBitsAndBytes();
            IsConstraintsOrConflicts();
            SendRequestedBitsAndBytes();
            RefreshConsoleGroupBoxes();
        }

        // Handler for OutputSelect buttons in the Array control...
        private void BtnOutputSelect_Click(object sender, EventArgs e)
        {
            // Converts the clicked button's global number into a controller and a local output:
            // "btnRelay37" gives 37, controller (36 / 16) + 1 = 3 with integer division, and
            // output 37 − 32 = 5.
            Button tmpButton = (Button)sender;
            int stringStartPosition = System.Text.RegularExpressions.Regex.Match(tmpButton.Name, @"\d+").Index;
            int gpioNr = Convert.ToInt32(tmpButton.Name.Substring(stringStartPosition));

            // Adjust - this is now the assigned ACTUAL RPi number, based on the ButtonNumber clicked out of the total 64, divided by 16...
            byte rpiNr = Convert.ToByte(((gpioNr - 1) / 16) + 1);

            // Adjust - this is 1 -> 16, not 17 or 33 or 49, for RPi #2, #3, and #4 windows....
            int tmpOutputNr = gpioNr - ((rpiNr - 1) * 16);

            // Process the click
            OnUpdateFromMouseClickSource(rpiNr, tmpOutputNr);
        }

        /// <summary>
        /// Saves the current state, shows the Setup dialog modally, then restarts the application
        /// so the new instance reads both XML files afresh. Any exception from the restart is
        /// swallowed.
        /// </summary>
        private void BtnToSetup_Click(object sender, EventArgs e)
        {
            // Save the current settings before opening the Setup dialog
            BtnFormCloseSave();

            // Create the Setup dialog window as a new instance and remain modal until the user clicks the OK button
            EZSetup Setup = new EZSetup();
            Setup.ShowDialog();

            bool thisOnlyOnce = true;

            try
            {
                // Restart the program after returning from the setup dialog
                if (thisOnlyOnce)
                {
                    thisOnlyOnce = false;
                    Application.Restart();
                    Application.ExitThread();
                }
            }
            catch
            {
            }
        }

        // Save the console state to the SETTINGS and CONFIG XML files
        private void BtnFormCloseSave()
        {
            // Copies the console's visible state into the settings document and saves both XML
            // files. The watchers are switched off first, so saving the CONFIG file here does not
            // raise FileConfigWatcher_Changed and reload it.
            FileSettingsWatcher.EnableRaisingEvents = false; FileConfigWatcher.EnableRaisingEvents = false;

            // Fetch Status and Label Info of every output
            for (int loopGpio = 1; loopGpio <= 64; loopGpio++)
            {
                string tmpAttributeString = "Status" + Convert.ToString(loopGpio);
                // Each Status element stores the button's displayed text ("*", "r1", "M", "ON",
                // "c" and so on), not the request code. SetGpioSettingsAttributes reads it back
                // into buttonChar only.
                gSettingsXDocument.Root.Descendants(tmpAttributeString).First().Value = arrBtnEz[loopGpio].Text;
                string tmpAttribute = "Label" + Convert.ToString(loopGpio);
                gSettingsXDocument.Root.Descendants(tmpAttribute).First().Value = arrTbEz[loopGpio].Text;
            }
            // And similarly save RPi Controller Source and console Size and Location
            gSettingsXDocument.Root.Descendants("RPi1Source").First().Value = arrBtnAuto[1].Text;
            // Sources are saved from the button captions, so a controller switched to Manual in
            // this session starts in Manual next time.
            gSettingsXDocument.Root.Descendants("RPi2Source").First().Value = arrBtnAuto[2].Text;
            gSettingsXDocument.Root.Descendants("RPi3Source").First().Value = arrBtnAuto[3].Text;
            gSettingsXDocument.Root.Descendants("RPi4Source").First().Value = arrBtnAuto[4].Text;
            gSettingsXDocument.Root.Descendants("CSize").First().Value = Convert.ToString(this.Size);
            gSettingsXDocument.Root.Descendants("CLocation").First().Value = Convert.ToString(this.Location);

            // Also save the RPi versions reported by the controllers
            gSettingsXDocument.Root.Descendants("RPi1Version").First().Value = EZRPi[1].RPiVersion;
            gSettingsXDocument.Root.Descendants("RPi2Version").First().Value = EZRPi[2].RPiVersion;
            gSettingsXDocument.Root.Descendants("RPi3Version").First().Value = EZRPi[3].RPiVersion;
            gSettingsXDocument.Root.Descendants("RPi4Version").First().Value = EZRPi[4].RPiVersion;
            // The in-memory settings are written to disk only here; Resize, Move and label edits
            // change the document alone.
            gSettingsXDocument.Save(this.strSettingsXmlFilePath);

            // And save the CONFIG attributes
            gConfigXDocument.Save(this.strConfigXmlFilePath);

            BtnToSetup.Enabled = true;
            lblToSetup.Visible = true;
        }

        // Open the help PDF file from the program directory
        private void BtnHelp_Click(object sender, EventArgs e)
        {
            // The help PDF is expected in the program folder. When it exists, Process.Start opens
            // it from its file path.
            if (!File.Exists(this.strHelpPdfFilePath))
            {
                Form f = new Form { TopMost = true };
                MessageBox.Show(f, "FreqEZ2help.pdf file not found. You can download the lastest version of FreqEZ2Help.pdf from the website https://www.freqez.example.", "FreqEZ2 Help File Missing from program directory");
                return;
            }
            Process.Start(this.strHelpPdfFilePath);
        }

        /// <summary>
        /// Runs on a timer thread at every Interval. While at least one controller is enabled, it
        /// logs a line for the current source and reruns the request, constraint, send and refresh
        /// chain through Extensions.InvokeIfRequired, so controllers receive the current request
        /// even when nothing changed; an unchanged checksum marks those packets keep-alive. With no
        /// logger packet yet in Auto/FREQ or Auto/N1MM, each tick adds 1000 ms: 5000, 6000, 7000.
        /// </summary>
        private void TimerRPiKeepAlive_Tick(object sender, EventArgs e)
        {
            // Only if one or more RPi controllers are enabled
            if (EZRPi[1].IsEnabled || EZRPi[2].IsEnabled || EZRPi[3].IsEnabled || EZRPi[4].IsEnabled)
            {
                Extensions.InvokeIfRequired(this, new MethodInvoker(() =>
                {
                    if (currentRadioInfo.RadioNr == 0 && (EZWin.Source == "Auto/FREQ" | EZWin.Source == "Auto/N1MM"))
                    {
                        // Run the timer at a longer interval until we have an event from the logger
                        TimerRPiKeepAlive.Interval = TimerRPiKeepAlive.Interval + 1000; // incremental 1 second increase until resolved
                        rtbEZPackets.Text = DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Waiting for a Manual mouse-click or Logger UDP packets on port " + EZWin.IPPort + "\r\n" + rtbEZPackets.Text;
                    }

                    else if (EZWin.Source == "Auto/FREQ")
                    {
                        rtbEZPackets.Text = DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Ping enabled RPi(s), Auto/FREQ Keep-Alive packets, on port " + EZRPi[1].IPPort + "\r\n" + rtbEZPackets.Text;
                    }

                    else if (EZWin.Source == "Auto/N1MM")
                    {
                        rtbEZPackets.Text = DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Ping enabled RPi(s), Auto/N1MM Keep-Alive packets, on port " + EZRPi[1].IPPort + "\r\n" + rtbEZPackets.Text;
                    }
                    else if (EZWin.Source == "Auto/BCD")
                    {
                        rtbEZPackets.Text = DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Ping enabled RPi(s), Auto/BCD Keep-Alive packets, by " + EZWin.ConsoleNetName + "\r\n" + rtbEZPackets.Text;
                    }
                    else if (EZWin.Source == "Manual")
                    {
                        rtbEZPackets.Text = DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  Ping enabled RPi(s), Manual Keep-Alive packets, by " + EZWin.ConsoleNetName + "\r\n" + rtbEZPackets.Text;
                    }

                    // Refresh and resend the requested bits and bytes as keep-alive packets
                    SetRequestedBitsAndBytes();
                    IsConstraintsOrConflicts();
                    SendRequestedBitsAndBytes();
                    RefreshConsoleGroupBoxes();
                }));

            }

            // Restart the keep alive timer to keep sending UDP pings to RPi controllers
            TimerRPiKeepAlive.Stop(); TimerRPiKeepAlive.Start();
        }

        // Handle late packet responses from the RPi
        private void TimerRPiNoResponse_Tick(object sender, EventArgs e)
        {
            // Polls for missing replies. For each enabled controller whose late deadline has
            // passed, a FAIL line is logged when the last send is more than 500 ms newer than the
            // last receive: a send at 10:00:01.000 after a receive at 10:00:00.200 fails. The
            // receive time then moves to now + 500 ms, so each miss is reported once. The timer is
            // re-armed at the end, giving a poll about every 50 ms.
            TimerRPiNoResponse.Enabled = false;
            TimerRPiNoResponse.Stop();

            for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                // Elements can still be null here, because the constructor starts this timer
                // before the EZRPi array is filled.
                if (EZRPi[loopRPiNr] != null && EZRPi[loopRPiNr].IsEnabled == true)
                {
                    if (EZRPi[loopRPiNr].LatePacketUTCR1 <= DateTime.UtcNow)
                    {
                        if (EZRPi[loopRPiNr].SentPacketUTCR1 > EZRPi[loopRPiNr].RcvdPacketUTCR1.AddMilliseconds(pktLateInterval))
                        {
                            Extensions.InvokeIfRequired(this, new MethodInvoker(() =>
                            {
                                rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  FAIL de RPi#" + loopRPiNr.ToString() + " no " + EZRPi[loopRPiNr].SentPacketType + " pkt response [" + EZRPi[loopRPiNr].Caption + "] at " + EZRPi[loopRPiNr].IPAddress + " on " + EZRPi[loopRPiNr].IPPort + "\r" + rtbEZPackets.Text;
                            }));

                            EZRPi[loopRPiNr].RcvdPacketUTCR1 = (DateTime.UtcNow).AddMilliseconds(pktLateInterval);
                        }
                    }

                    if (EZRPi[loopRPiNr].LatePacketUTCR2 <= DateTime.UtcNow)
                    {
                        if (EZRPi[loopRPiNr].SentPacketUTCR2 > EZRPi[loopRPiNr].RcvdPacketUTCR2.AddMilliseconds(pktLateInterval))
                        {
                            Extensions.InvokeIfRequired(this, new MethodInvoker(() =>
                            {
                                rtbEZPackets.Text = "\r" + DateTime.UtcNow.ToString("HH:mm:ss.fff") + "  FAIL de RPi#" + loopRPiNr.ToString() + " no " + EZRPi[loopRPiNr].SentPacketType + " pkt response [" + EZRPi[loopRPiNr].Caption + "] at " + EZRPi[loopRPiNr].IPAddress + " on " + EZRPi[loopRPiNr].IPPort + "\r" + rtbEZPackets.Text;
                            }));

                            EZRPi[loopRPiNr].RcvdPacketUTCR2 = (DateTime.UtcNow).AddMilliseconds(pktLateInterval);
                        }
                    }
                }
            }
            TimerRPiNoResponse.Enabled = true;
            TimerRPiNoResponse.Start();
        }

        // Ctrl-click on the packet display copies its text to the clipboard
        private void OnRtbEZPackets_Click(object sender, EventArgs e)
        {
            // Ctrl-click copies the whole packet log to the clipboard; a plain click does nothing.
            Keys pressedModifierKey = Control.ModifierKeys;
            if (pressedModifierKey == Keys.Control)
            {
                Clipboard.SetText(this.rtbEZPackets.Text);
            }
        }

        // Compute the Sent Checksum string
        public string SetSentCheckSumMD5(byte localRPiNr)
        {
            // Hashes one controller's request: status bytes + relay bits + BCD value + "1" or "0"
            // for TX. With defaults that is 16 "*", 16 "0", "15" and "0", one 35-character string.
            // The MD5 digest is kept as 32 lower-case hex digits. A hash equal to the previous one
            // marks the packet "keep-alive", otherwise "request".
            string SentToRPiChecksumMD5;

            // Keep the old checksum, to detect whether this packet is only a keep-alive
            string TmpLocalCheckSumMD5 = EZRPi[localRPiNr].CalculatedCheckSumMD5;

            string tmpMD5Calculation = EZRPi[localRPiNr].RequestedStatusBytes + EZRPi[localRPiNr].RequestedRelayBits + EZRPi[localRPiNr].RcvdBCDValue.ToString();

            if (EZRPi[localRPiNr].RcvdIsTx) tmpMD5Calculation += "1";
            else tmpMD5Calculation += "0";

            using (MD5 md5Hash = MD5.Create())
            {
                // BitConverter writes the bytes as dash-separated hex pairs, so removing the
                // dashes and lower-casing gives the same compact form that IsRcvdCheckSumMD5Valid
                // compares.
                SentToRPiChecksumMD5 = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(tmpMD5Calculation))).Replace("-", string.Empty);
            }
            SentToRPiChecksumMD5 = SentToRPiChecksumMD5.ToLower();

            EZRPi[localRPiNr].CalculatedCheckSumMD5 = SentToRPiChecksumMD5;
            EZRPi[localRPiNr].SentCheckSumMD5 = SentToRPiChecksumMD5;

            // An unchanged checksum means no modifications
            if (SentToRPiChecksumMD5 == TmpLocalCheckSumMD5)
            {
                EZRPi[localRPiNr].SentPacketType = "keep-alive";
            }
            else
            {
                EZRPi[localRPiNr].SentPacketType = "request";
            }

            return SentToRPiChecksumMD5.ToLower();
        }

        /// <summary>
        /// Rebuilds the hash of a received status from AssignedBytes + AssignedBits + BCD value +
        /// TX flag, in the same layout as SetSentCheckSumMD5, and compares it with the received
        /// checksum. A null bit string, a BCD value outside 0–15, a bit string that is not 16 long,
        /// or a mismatch shows a message box and returns false, which stops the controller
        /// listener.
        /// </summary>
        public bool IsRcvdCheckSumMD5Valid(byte localRPiNr, byte localRadioNr)
        {
            if( EZRPi[localRPiNr].AssignedBits == null || EZRPi[localRPiNr].RcvdBCDValue < 0 || EZRPi[localRPiNr].RcvdBCDValue > 15 ) 
            {
                MessageBox.Show(new Form { TopMost = true }, "IsRPiCheckSumMD5Valid - RPi #" + localRPiNr.ToString() + "r" + localRadioNr.ToString() + ". Null values for AssignedBits and RPi BCDValue", "EZRPi.IsCheckSumMD5Valid:  Problem calculating Checksum");
                return false;
            }
           
            if (EZRPi[localRPiNr].AssignedBits.Count() != 16) 
            {
                MessageBox.Show(new Form { TopMost = true }, "IsRPiCheckSumValid - RPi #" + localRPiNr.ToString() + "r" + localRadioNr.ToString() + ". Out of Range value for AssignedBits.Length()", "EZRPi.IsCheckSumMD5Valid:  Problem calculating Checksum");
                return false;
            }

            else
            {
                string localCheckSumMD5, tmpCalcRcvdCheckSumMD5;
                // Same field order as the sent hash, but built from the assigned strings rather
                // than the requested ones.
                localCheckSumMD5 = EZRPi[localRPiNr].AssignedBytes + EZRPi[localRPiNr].AssignedBits + EZRPi[localRPiNr].RcvdBCDValue.ToString();

                if (EZRPi[localRPiNr].RcvdIsTx) localCheckSumMD5 += "1";
                else localCheckSumMD5 += "0";

                using (var md5Hash = MD5.Create())
                {
                    tmpCalcRcvdCheckSumMD5 = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(localCheckSumMD5))).Replace("-", string.Empty);
                }

                // The comparison is exact, so the received checksum must already be in lower case.
                if (tmpCalcRcvdCheckSumMD5.ToLower() != EZRPi[localRPiNr].RcvdCheckSumMD5)
                {
                    MessageBox.Show(new Form { TopMost = true }, "IsRcvdCheckSumMD5Valid - RPi #" + localRPiNr.ToString() + "r" + localRadioNr.ToString() + ". RPi CheckSum fail - Rcvd: " + EZRPi[localRPiNr].RcvdCheckSumMD5 + "  is not equal to MD5 hash : " + tmpCalcRcvdCheckSumMD5.ToLower(), "EZRPi.IsCheckSumMD5Valid:  Problem calculating Checksum");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the integer between localStart and the first localEnd once all spaces are
        /// removed. "{ Width = 660, Height = 493}" with "{Width=" and "," becomes
        /// "{Width=660,Height=493}", with start 0 + 7 = 7 and end 10, giving 660; "Height=" with
        /// "}" gives start 18 and end 21, giving 493. Null text returns 200, and a start or end
        /// below 1 returns -1. The end marker is searched from the beginning, so it must come after
        /// the start marker.
        /// </summary>
        public static int GetIntegerFromString(string localString, string localStart, string localEnd)
        {
            if (localString == null) return 200;
            localString = localString.Replace(" ", "");
            int Start = localString.IndexOf(localStart) + localStart.Length;
            int End = localString.IndexOf(localEnd);
            if (Start < 1 || End < 1)
                return -1;
            else
                return Convert.ToInt32(localString.Substring(Start, End - Start));
        }

        private void FileSettingsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
        }

        // Take in the config file saved while the console runs
        private void FileConfigWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Raised on the UI thread, because the watcher's SynchronizingObject is the form,
            // whenever the CONFIG file is written. The file is re-read and checked, EZWin's output
            // tables are rebuilt, and each output's Constraints are refreshed; labels and settings
            // are not reloaded. A malformed file ends the program through ReadConfigXmlFile.
            gConfigXDocument = XDocument.Parse(ReadConfigXmlFile());
            EZWin.SetConfigObjectAttributes(gConfigXDocument);
            for (int loopGpioNr = 0; loopGpioNr <= 64; loopGpioNr++)
            {
                SetGpioConfigAttributes(gConfigXDocument, loopGpioNr);
            }
        }

        /// <summary>
        /// New lines are always prepended, so the start of the text is the newest part. Once the
        /// text exceeds MaxLength − 1000 (9000 with the designer's 10000), it is cut to its first
        /// 5000 characters. Setting Text raises this event again, but 5000 is below the limit, so
        /// it stops there.
        /// </summary>
        private void rtbEZPackets_TextChanged(object sender, EventArgs e)
        {
            // Prevent UI lag - keep only the newest half of the maximum length
            if (rtbEZPackets.Text.Length > (rtbEZPackets.MaxLength - 1000))
            {
                rtbEZPackets.Text = rtbEZPackets.Text.Substring(0, rtbEZPackets.MaxLength / 2);
            }
        }
    }
}
