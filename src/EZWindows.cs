/*
 * Holds the application's settings and decoder tables, filled from two XDocuments and read by
 * other code through public properties and arrays. SetSettingsObjectAttributes copies window
 * placement and setup options, and also writes the current version back into the settings
 * document. SetConfigObjectAttributes fills the frequency-range, N1MM and BCD output tables from
 * the configuration document, then resets runtime counters and flags. Both methods look for each
 * entry by searching the serialized document text first and only then navigating to the element.
 * IsOnScreen does not use the XML; it tests a form's position against the attached screens.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace FreqEZ_Band_Decoder
{
    class EZWindows
    {
        // Variables for XML Settings
        // Main Window
        //-------------
        public string ConsoleNetName { get; set; }
        /// <summary>
        /// Set to a fixed version string only when the settings document already has a WinVersion
        /// entry; otherwise it stays null.
        /// </summary>
        public string WinVersion { get; set; }

        /// <summary>
        /// Location and size are kept as the raw element text and are not parsed here.
        /// </summary>
        public string CLocation { get; set; }
        public string CSize { get; set; }
        public bool IsTopMost { get; set; }

        // Setup Dialog
        //-------------
        public string SLocation { get; set; }
        public string SSize { get; set; }

        public string Source { get; set; }
        public string IPAddress { get; set; }
        /// <summary>
        /// Filled from the EZIPPort element; Source comes from EZSource and IsSlave from EZIsSlave,
        /// so the file keys carry an EZ prefix that the properties drop.
        /// </summary>
        public string IPPort { get; set; }

        public string OnConsoleClose { get; set; }
        public string ConsoleDisconnect { get; set; }

        public string SingleOpProfile { get; set; }

        // FreqEZ
        public bool EZShowPackets { get; set; }
        public bool ShowConstraintMsgBox { get; set; }
        public bool IsSlave { get; set; }
        public bool IsTx { get; set; }

        public string LogPacketData { get; set; }
        public uint LogPacketCount { get; set; }
        public uint ErrorCount { get; set; }

        public DateTime LogPacketUTC { get; set; }
        public DateTime RPiPacketUTC { get; set; }
        /// <summary>
        /// Parallel tables indexed by entry number 1 to 255. FREQ holds the cleaned entry text,
        /// FREQLow and FREQHigh hold the parsed bounds, and FREQOuts holds the text after the first
        /// comma. Index 0 is never filled by SetConfigObjectAttributes.
        /// </summary>
        public string[] FREQ = new string[256];
        public string[] FREQOuts = new string[256];
        public uint[] FREQLow = new uint[256];
        public uint[] FREQHigh = new uint[256];

        /// <summary>
        /// Same layout as the FREQ tables, read from the FREQ2Source section.
        /// </summary>
        public string[] FREQ2 = new string[256];
        public string[] FREQ2Outs = new string[256];
        public uint[] FREQ2Low = new uint[256];
        public uint[] FREQ2High = new uint[256];
        public bool[] FREQDual = new bool[256];


        /// <summary>
        /// SetConfigObjectAttributes fills entries 0 to 63 from N1MMSource and N1MM2Source; element
        /// 64 keeps the array default.
        /// </summary>
        public string[] N1MMOuts = new string[65];
        public string[] N1MM2Outs = new string[65];
        public bool[] N1MMDual = new bool[256];

        /// <summary>
        /// Entries 0 to 15 come from BCDSource and BCD2Source.
        /// </summary>
        public string[] BCDOuts = new string[17];
        public string[] BCD2Outs = new string[17];
        public bool[] BCDDual = new bool[256];

        public bool IsAuxAntActivated { get; set; }

        public string AntennaListR1 { get; set; }
        public string AntennaListR2 { get; set; }

        public string AuxAntSelected { get; set; }
        public string AuxAntSelectedName { get; set; }

        /// <summary>
        /// Filled with the strings "0" to "64", one per index.
        /// </summary>
        public string[] ManualModeList = new string[65];
        public int MaxGpioNr { get; set; }

        public void SetSettingsObjectAttributes(System.Xml.Linq.XDocument LocalXDocument)
        {

            // if the XML Element is found, set its value to attribute

            // FreqEZ Console
            ConsoleNetName = Environment.MachineName;

            // IndexOf > 0 only shows that the name occurs somewhere in the serialized document.
            // The element must then exist under FreqEZConsole, because the chained Element calls
            // are dereferenced without a null check.
            if (LocalXDocument.ToString().IndexOf("CLocation") > 0)
                CLocation = LocalXDocument.Root.Element("FreqEZConsole").Element("CLocation").Value;

            // Convert.ToBoolean accepts true or false in any letter case; any other text throws a
            // FormatException.
            if (LocalXDocument.ToString().IndexOf("IsTopMost") > 0)
                IsTopMost = Convert.ToBoolean(LocalXDocument.Root.Element("FreqEZConsole").Element("IsTopMost").Value);

            if (LocalXDocument.ToString().IndexOf("CSize") > 0)
                CSize = LocalXDocument.Root.Element("FreqEZConsole").Element("CSize").Value;

            // FreqEZ Setup
            if (LocalXDocument.ToString().IndexOf("SLocation") > 0)
                SLocation = LocalXDocument.Root.Element("FreqEZSetup").Element("SLocation").Value;

            if (LocalXDocument.ToString().IndexOf("SSize") > 0)
                SSize = LocalXDocument.Root.Element("FreqEZSetup").Element("SSize").Value;

            if (LocalXDocument.ToString().IndexOf("EZIPPort") > 0)
                IPPort = LocalXDocument.Root.Element("FreqEZSetup").Element("EZIPPort").Value;

            if (LocalXDocument.ToString().IndexOf("OnConsoleClose") > 0)
                OnConsoleClose = LocalXDocument.Root.Element("FreqEZSetup").Element("OnConsoleClose").Value;

            if (LocalXDocument.ToString().IndexOf("ConsoleDisconnect") > 0)
                ConsoleDisconnect = LocalXDocument.Root.Element("FreqEZSetup").Element("ConsoleDisconnect").Value;

            if (LocalXDocument.ToString().IndexOf("EZSource") > 0)
                Source = LocalXDocument.Root.Element("FreqEZSetup").Element("EZSource").Value;

            if (LocalXDocument.ToString().IndexOf("EZShowPackets") > 0)
                EZShowPackets = Convert.ToBoolean(LocalXDocument.Root.Element("FreqEZSetup").Element("EZShowPackets").Value);

            if (LocalXDocument.ToString().IndexOf("SingleOpProfile") > 0)
                SingleOpProfile = LocalXDocument.Root.Element("FreqEZSetup").Element("SingleOpProfile").Value;

            if (LocalXDocument.ToString().IndexOf("EZIsSlave") > 0)
                IsSlave = Convert.ToBoolean(LocalXDocument.Root.Element("FreqEZSetup").Element("EZIsSlave").Value);

            if (LocalXDocument.ToString().IndexOf("SingleOpProfile") > 0)
                SingleOpProfile = LocalXDocument.Root.Element("FreqEZSetup").Element("SingleOpProfile").Value;

            // This changes the caller's document as well as this object: the stored version is
            // replaced by the fixed value, so saving the document afterwards records it. Without
            // an existing WinVersion entry, nothing is written.
            if (LocalXDocument.ToString().IndexOf("WinVersion") > 0)
            {
                WinVersion = "2.1.2";
                LocalXDocument.Root.Element("FreqEZConsole").Element("WinVersion").Value = WinVersion;

            }

        }
        public void SetConfigObjectAttributes(System.Xml.Linq.XDocument LocalXDocument)
        {
            // Radios - 4 applications
            const int NUMBERF = 256;
            const int NUMBERN = 64;
            const int NUMBERB = 16;
            const int NUMBERM = 65;

            // Entries start at 1, so a FREQ0 element in the file is ignored.
            for (int i = 1; i < NUMBERF; i++)
            {
                // FREQ List
                if (Convert.ToString(LocalXDocument).IndexOf("<FREQSource>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<FREQ" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("FREQSource").Element("FREQ" + Convert.ToString(i)) != null)
                {
                    FREQ[i] = LocalXDocument.Root.Element("FREQSource").Element("FREQ" + Convert.ToString(i)).Value;

                    // Spaces are removed first, then each ",," pair. For example, "3500 - 4000,
                    // 1,2" becomes "3500-4000,1,2", which gives FREQLow 3500, FREQHigh 4000 and
                    // FREQOuts "1,2".
                    FREQ[i] = FREQ[i].Replace(" ", "");
                    FREQ[i] = FREQ[i].Replace(",,", "");
                    // Bounds are parsed only when a dash appears after the first character and a
                    // comma is present. Otherwise FREQ keeps the text, while the bound and output
                    // arrays keep their previous values. Bounds that are not numeric make
                    // Convert.ToUInt32 throw.
                    if (FREQ[i].IndexOf("-") > 0 & FREQ[i].IndexOf(",") > 0)
                    {
                        FREQLow[i] = Convert.ToUInt32(FREQ[i].Substring(0, FREQ[i].IndexOf("-")));
                        FREQHigh[i] = Convert.ToUInt32
                            ((FREQ[i].Substring(1 + FREQ[i].IndexOf("-"), (FREQ[i].IndexOf(",") - (FREQ[i].IndexOf("-") + 1)))));
                        FREQOuts[i] = FREQ[i].Substring(FREQ[i].IndexOf(",") + 1);
                    }
                }
                else
                    FREQ[i] = "";
                // FREQ2 List
                if (Convert.ToString(LocalXDocument).IndexOf("<FREQ2Source>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<FREQ" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("FREQ2Source").Element("FREQ" + Convert.ToString(i)) != null)
                {
                    // FREQ2Source entries use the same FREQn element names as FREQSource, and get
                    // the same cleaning and range parsing.
                    FREQ2[i] = LocalXDocument.Root.Element("FREQ2Source").Element("FREQ" + Convert.ToString(i)).Value;
                    FREQ2[i] = FREQ2[i].Replace(" ", "");
                    FREQ2[i] = FREQ2[i].Replace(",,", "");
                    if (FREQ2[i].IndexOf("-") > 0 & FREQ2[i].IndexOf(",") > 0)
                    {
                        FREQ2Low[i] = Convert.ToUInt32(FREQ2[i].Substring(0, FREQ2[i].IndexOf("-")));

                        FREQ2High[i] = Convert.ToUInt32
                            ((FREQ2[i].Substring(1 + FREQ2[i].IndexOf("-"), (FREQ2[i].IndexOf(",") - (FREQ2[i].IndexOf("-") + 1)))));
                        FREQ2Outs[i] = FREQ2[i].Substring(FREQ2[i].IndexOf(",") + 1);
                    }
                }
                else
                    FREQ2[i] = "";
            }
            // N1MM and BCD entries are only stripped of spaces and ",," pairs; they carry no
            // range, and a missing entry becomes an empty string.
            for (int i = 0; i < NUMBERN; i++)
            {
                // N1MM List
                if (Convert.ToString(LocalXDocument).IndexOf("<N1MMSource>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<N1MM" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("N1MMSource").Element("N1MM" + Convert.ToString(i)) != null)
                {
                    N1MMOuts[i] = LocalXDocument.Root.Element("N1MMSource").Element("N1MM" + Convert.ToString(i)).Value;
                    N1MMOuts[i] = N1MMOuts[i].Replace(" ", "");
                    N1MMOuts[i] = N1MMOuts[i].Replace(",,", "");
                }
                else
                    N1MMOuts[i] = "";
                if (Convert.ToString(LocalXDocument).IndexOf("<N1MM2Source>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<N1MM" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("N1MM2Source").Element("N1MM" + Convert.ToString(i)) != null)
                {
                    N1MM2Outs[i] = LocalXDocument.Root.Element("N1MM2Source").Element("N1MM" + Convert.ToString(i)).Value;
                    N1MM2Outs[i] = N1MM2Outs[i].Replace(" ", "");
                    N1MM2Outs[i] = N1MM2Outs[i].Replace(",,", "");
                }
                else
                    N1MM2Outs[i] = "";
            }
            // BCD List
            for (int i = 0; i < NUMBERB; i++)
            {
                // BCD entries are indexed from 0, and the BCD2Source table reuses the BCDn element
                // names.
                if (Convert.ToString(LocalXDocument).IndexOf("<BCDSource>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<BCD" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("BCDSource").Element("BCD" + Convert.ToString(i)) != null)
                {
                    BCDOuts[i] = LocalXDocument.Root.Element("BCDSource").Element("BCD" + Convert.ToString(i)).Value;
                    BCDOuts[i] = BCDOuts[i].Replace(" ", "");
                    BCDOuts[i] = BCDOuts[i].Replace(",,", "");
                }
                else
                    BCDOuts[i] = "";
                if (Convert.ToString(LocalXDocument).IndexOf("<BCD2Source>") > 0 &&
                    Convert.ToString(LocalXDocument).IndexOf("<BCD" + Convert.ToString(i) + ">") > 0 &&
                    LocalXDocument.Root.Element("BCD2Source").Element("BCD" + Convert.ToString(i)) != null)
                {
                    BCD2Outs[i] = LocalXDocument.Root.Element("BCD2Source").Element("BCD" + Convert.ToString(i)).Value;
                    BCD2Outs[i] = BCD2Outs[i].Replace(" ", "");
                    BCD2Outs[i] = BCD2Outs[i].Replace(",,", "");
                }
                else
                    BCD2Outs[i] = "";
            }
            for (int i = 0; i < NUMBERM; i++)
            { ManualModeList[i] = i.ToString(); }

            // Runtime state is reset last, so calling this method again to reload the
            // configuration also clears the transmit flag, the antenna lists and the packet and
            // error counters.
            IsTx = false;
            AntennaListR1 = "";
            AntennaListR2 = "";
            ShowConstraintMsgBox = true;
            LogPacketCount = 0;
            ErrorCount = 0;
        }
        /// <summary>
        /// A form counts as visible when, on any screen, either its top-left area of at most 100 by
        /// 100 pixels fits inside the working area, or its single center pixel does.
        /// </summary>
        public bool IsOnScreen(Form form)
        {
            Screen[] screens = Screen.AllScreens;
            foreach (Screen screen in screens)
            {
                Rectangle formRectangle = new Rectangle(form.Left, form.Top,
                                                        Math.Min(form.Width, 100), Math.Min(form.Height, 100));

                // This is the 1x1 rectangle at the form's center. For example, a form at (-50, 10)
                // sized 800x600 fails the corner test on a screen whose working area starts at
                // 0,0, but its center (350, 310) passes.
                Rectangle screenRectangle = new Rectangle(form.Left + form.Width / 2,
                                                          form.Top + form.Height / 2,
                                                          1, 1);

                // WorkingArea leaves out taskbars and docked toolbars, so a corner hidden under
                // one does not count.
                if (screen.WorkingArea.Contains(formRectangle))
                    return true;

                if (screen.WorkingArea.Contains(screenRectangle))
                    return true;
            }
            // Reached only when no screen contains either the corner area or the center pixel.
            return false;
        }
    }

}
