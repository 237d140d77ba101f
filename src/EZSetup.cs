/*
 * Builds the Setup window in code from FreqEZSettings.xml beside the assembly: console settings at
 * the top, then one tab each for RPi1 to RPi4. Each input control is named after the settings
 * element it edits, so SettingText can find it again by name. Save writes every value back into
 * the same loaded XDocument, saves the file, and writes FreqEZConfig.xml only if the Config box
 * was opened. Cancel closes without writing, and the in-memory edits are dropped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FreqEZ_Band_Decoder
{
    // The Setup dialog: edits the console and RPi controller settings, and the config file's text
    public class EZSetup : Form
    {
        /// <summary>
        /// Both paths use the folder of the assembly that holds EZSetup, not the working directory.
        /// That is the folder where the tests' ConsoleHost writes these files.
        /// </summary>
        readonly string strSettingsXmlFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FreqEZSettings.xml");
        readonly string strConfigXmlFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FreqEZConfig.xml");
        readonly XDocument gSettingsXDocument;
        readonly EZWindows EZWin = new EZWindows();

        readonly string[] sourceItems = { "Auto/FREQ", "Auto/N1MM", "Auto/BCD", "Manual" };
        readonly TextBox tbConfig = new TextBox();

        public EZSetup()
        {
            // Load throws if the settings file is missing or not well-formed, so the dialog cannot
            // be built without it.
            gSettingsXDocument = XDocument.Load(strSettingsXmlFilePath);
            EZWin.SetSettingsObjectAttributes(gSettingsXDocument);

            this.Name = "EZSetup";
            this.Text = "Setup";
            this.StartPosition = FormStartPosition.Manual;
            // BtnSave_Click stores SLocation and SSize as Point and Size text, such as {X=10,Y=20}
            // and {Width=400, Height=480}. The marker pairs passed here bracket each number in
            // that form.
            this.Location = new Point(EZConsole.GetIntegerFromString(EZWin.SLocation, "{X=", ","), EZConsole.GetIntegerFromString(EZWin.SLocation, "Y=", "}"));
            this.Size = new Size(EZConsole.GetIntegerFromString(EZWin.SSize, "{Width=", ","), EZConsole.GetIntegerFromString(EZWin.SSize, "Height=", "}"));

            // The config file's text, shown by the Config button
            this.tbConfig.Name = "tbConfig";
            this.tbConfig.Multiline = true;
            this.tbConfig.ScrollBars = ScrollBars.Both;
            this.tbConfig.WordWrap = false;
            this.tbConfig.Visible = false;
            this.tbConfig.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Covers the area above the button row, which starts at y=426, and the anchors keep it
            // sized with the window. It stays hidden until BtnConfig_Click fills and shows it.
            this.tbConfig.Bounds = new Rectangle(0, 0, this.ClientSize.Width, 422);
            this.Controls.Add(this.tbConfig);

            // Console settings
            AddSetting(this, "EZSource", "Source", NewComboBox(EZWin.Source, sourceItems), 8);
            // Rows are 26 pixels apart for text and combo boxes and 22 for check boxes. Each
            // control's Name is the element name Save writes, such as SingleOpProfile.
            AddSetting(this, "SingleOpProfile", "Single Op profile", NewComboBox(EZWin.SingleOpProfile, "SO1O", "SO2A", "SO2B"), 34);
            AddSetting(this, "EZIPPort", "Logger UDP port", new TextBox { Text = EZWin.IPPort }, 60);
            AddSetting(this, "OnConsoleClose", "On program close", NewComboBox(EZWin.OnConsoleClose, "Prompt", "De-activate", "Keep"), 86);
            AddSetting(this, "ConsoleDisconnect", "Console disconnect", new TextBox { Text = EZWin.ConsoleDisconnect }, 112);
            AddSetting(this, "EZShowPackets", "Show packets", new CheckBox { Checked = EZWin.EZShowPackets }, 138);
            AddSetting(this, "EZIsSlave", "Slave console", new CheckBox { Checked = EZWin.IsSlave }, 160);
            // Save writes IsTopMost under FreqEZConsole; the other console settings go under
            // FreqEZSetup.
            AddSetting(this, "IsTopMost", "Always on top", new CheckBox { Checked = EZWin.IsTopMost }, 182);

            // One tab for each RPi controller, named by its Caption
            TabControl tabRPi = new TabControl { Name = "tabRPi", Location = new Point(4, 208), Size = new Size(370, 210) };
            this.Controls.Add(tabRPi);
            // Four tabs are built, and each needs its RPiN element in the root; a missing one
            // leaves rpiElement null and the next line throws.
            for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                string rpiName = "RPi" + Convert.ToString(loopRPiNr);
                XElement rpiElement = gSettingsXDocument.Root.Element(rpiName);
                TabPage tabPage = new TabPage((string)rpiElement.Element(rpiName + "Caption")) { Name = "tab" + rpiName };
                tabRPi.TabPages.Add(tabPage);

                // Control names carry the RPi prefix, such as RPi2IPPort, because Controls.Find
                // searches every tab and SettingText takes the first match.
                AddSetting(tabPage, rpiName + "Caption", "Caption", new TextBox { Text = (string)rpiElement.Element(rpiName + "Caption") }, 6);
                AddSetting(tabPage, rpiName + "Source", "Source", NewComboBox((string)rpiElement.Element(rpiName + "Source"), sourceItems), 32);
                // A missing element gives a null string, which Convert.ToBoolean turns into false.
                // Text other than true or false, in any letter case, throws FormatException.
                AddSetting(tabPage, rpiName + "IsEnabled", "Enabled", new CheckBox { Checked = Convert.ToBoolean((string)rpiElement.Element(rpiName + "IsEnabled")) }, 58);
                AddSetting(tabPage, rpiName + "IPAddress", "IP address", new TextBox { Text = (string)rpiElement.Element(rpiName + "IPAddress") }, 80);
                AddSetting(tabPage, rpiName + "IPPort", "IP port", new TextBox { Text = (string)rpiElement.Element(rpiName + "IPPort") }, 106);
                AddSetting(tabPage, rpiName + "NrOfOutputs", "Number of outputs", NewComboBox((string)rpiElement.Element(rpiName + "NrOfOutputs"), "16", "8"), 132);
                AddSetting(tabPage, rpiName + "ShowPackets", "Show packets", new CheckBox { Checked = Convert.ToBoolean((string)rpiElement.Element(rpiName + "ShowPackets")) }, 158);
            }

            // The gear opens the config file for editing; a blank placeholder image
            Button btnConfig = new Button { Name = "btnConfig", Text = "Config", Image = new Bitmap(16, 16), ImageAlign = ContentAlignment.MiddleLeft, Location = new Point(8, 426), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            btnConfig.Click += BtnConfig_Click;
            Button btnSave = new Button { Name = "btnSave", Text = "Save", Location = new Point(200, 426), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            btnSave.Click += BtnSave_Click;
            Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(285, 426), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            btnCancel.Click += (sender, e) => this.Close();
            this.Controls.AddRange(new Control[] { btnConfig, btnSave, btnCancel });
        }

        /// <summary>
        /// Text is set after the list is filled, and the default DropDown style allows free text. A
        /// saved value that is not among the items still shows, and whatever is typed is what Save
        /// stores.
        /// </summary>
        private static ComboBox NewComboBox(string text, params string[] items)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.Items.AddRange(items);
            comboBox.Text = text;
            return comboBox;
        }

        /// <summary>
        /// Places a caption label at x=8 and the control at x=150, 200 pixels wide, on row y. The
        /// label sits 3 pixels lower to line up with the control's text.
        /// </summary>
        private static void AddSetting(Control parent, string name, string caption, Control control, int y)
        {
            parent.Controls.Add(new Label { Text = caption, Location = new Point(8, y + 3), AutoSize = true });
            control.Name = name;
            control.Location = new Point(150, y);
            control.Width = 200;
            parent.Controls.Add(control);
        }

        private string SettingText(string name)
        {
            // Searches nested controls, tab pages included; a name with no control makes [0] throw
            // IndexOutOfRangeException.
            Control control = this.Controls.Find(name, true)[0];
            // Check boxes save as lower-case true or false, which Convert.ToBoolean reads back in
            // the constructor.
            if (control is CheckBox checkBox) return checkBox.Checked ? "true" : "false";
            return control.Text;
        }

        private void BtnConfig_Click(object sender, EventArgs e)
        {
            // The file is read again on each click, so unsaved edits already in the box are
            // replaced; a missing file throws FileNotFoundException.
            tbConfig.Text = File.ReadAllText(strConfigXmlFilePath);
            tbConfig.Visible = true;
            tbConfig.BringToFront();
        }

        // Write the settings (and an edited config) and close the dialog
        private void BtnSave_Click(object sender, EventArgs e)
        {
            XElement consoleElement = gSettingsXDocument.Root.Element("FreqEZConsole");
            // SetElementValue adds a child element that is absent, so a settings file lacking one
            // of these entries gains it on save.
            consoleElement.SetElementValue("IsTopMost", SettingText("IsTopMost"));

            XElement setupElement = gSettingsXDocument.Root.Element("FreqEZSetup");
            // The dialog saves its own position and size, which the constructor restores next
            // time.
            setupElement.SetElementValue("SLocation", Convert.ToString(this.Location));
            setupElement.SetElementValue("SSize", Convert.ToString(this.Size));
            foreach (string setting in new[] { "EZIPPort", "EZSource", "EZIsSlave", "EZShowPackets", "SingleOpProfile", "OnConsoleClose", "ConsoleDisconnect" })
            {
                setupElement.SetElementValue(setting, SettingText(setting));
            }

            for (int loopRPiNr = 1; loopRPiNr <= 4; loopRPiNr++)
            {
                string rpiName = "RPi" + Convert.ToString(loopRPiNr);
                foreach (string setting in new[] { "Caption", "Source", "IsEnabled", "IPAddress", "IPPort", "NrOfOutputs", "ShowPackets" })
                {
                    gSettingsXDocument.Root.Element(rpiName).SetElementValue(rpiName + setting, SettingText(rpiName + setting));
                }
            }
            // The settings file is written before the config file, so a failure writing the config
            // still leaves the settings saved.
            gSettingsXDocument.Save(strSettingsXmlFilePath);

            // This runs only once Config has been clicked, and the box's text then replaces the
            // whole file even if it is unchanged.
            if (tbConfig.Visible) File.WriteAllText(strConfigXmlFilePath, tbConfig.Text);

            this.Close();
        }
    }
}
