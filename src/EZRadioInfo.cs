/*
 * Parses a RadioInfo XML packet into a radio snapshot, or builds one directly from values through
 * the public constructor. FromXml walks the root's child elements with a forward-only XmlReader,
 * copies each known element into the matching property and steps past all other nodes. While
 * reading RadioNr it normalizes the radio number, and for some apps ActiveRadioNr too, according
 * to the app value already read, so the order of elements in the packet changes the result. All
 * setters are private, so an object does not change after it is built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace FreqEZ_Band_Decoder
{
    /// <summary>
    /// In the debugger each instance is summarized by RadioNr and TXFreq instead of the type name.
    /// </summary>
    [DebuggerDisplay("RadioNr = '{RadioNr}', TXFreq= '{TXFreq}'")]
    internal sealed class EZRadioInfo
    {

        /// <summary>
        /// Name of the sending program; FromXml uses it to choose how RadioNr is normalized, and
        /// sets it to "unknown" when an unrecognized element comes before any app element.
        /// </summary>
        public string app { get; private set; }
        public string StationName { get; private set; }
        public string WinNetName { get; private set; }
        /// <summary>
        /// When the packet contains a RadioNr element, FromXml leaves this at 1 or 2; without that
        /// element it stays 0.
        /// </summary>
        public byte RadioNr { get; private set; }
        /// <summary>
        /// Freq and TXFreq are read with ReadElementContentAsInt and then cast, so text that does
        /// not fit an int throws instead of filling the upper uint range.
        /// </summary>
        public uint Freq { get; private set; }
        public uint TXFreq { get; private set; }
        public string Mode { get; private set; }
        public string OpCall { get; private set; }
        public bool IsRunning { get; private set; }
        public UInt32 FocusEntry { get; private set; }
        public UInt32 EntryWindowHwnd { get; private set; }
        public byte Antenna { get; private set; }
        public string Rotors { get; private set; }
        public byte FocusRadioNr { get; private set; }
        public bool IsStereo { get; private set; }
        public bool IsSplit { get; private set; }
        /// <summary>
        /// Kept in 1..2 when read from its own element; for some apps the RadioNr branch also sets
        /// it, and whichever of the two elements comes later wins.
        /// </summary>
        public byte ActiveRadioNr { get; private set; }
        public bool IsTransmitting { get; private set; }
        public string FunctionKeyCaption { get; private set; }
        public string RadioName { get; private set; }
        /// <summary>
        /// Never read from an element of its own; FromXml sets it to true only when AuxAntSelected
        /// parses to a number from 0 to 64.
        /// </summary>
        public bool IsAuxAntActivated { get; private set; }
        public string AuxAntSelected { get; private set; }
        public string AuxAntSelectedName { get; private set; }

        // Constructor for making a radio object directly
        public EZRadioInfo(string app, string StationName, string WinNetName, byte RadioNr, UInt32 Freq, UInt32 TXFreq, string Mode, string OpCall, bool IsRunning, UInt32 FocusEntry,
            byte Antenna, string Rotors, byte FocusRadioNr, UInt32 EntryWindowHwnd, bool IsStereo, bool IsSplit, byte ActiveRadioNr, bool IsTransmitting,
            string FunctionKeyCaption, string RadioName, string AuxAntSelected, string AuxAntSelectedName)
        {
            // Arguments are copied straight into the properties with none of the range checks
            // FromXml applies. IsAuxAntActivated is not set here, so it stays false for objects
            // built this way.
            this.app = app;
            this.StationName = StationName;
            this.WinNetName = WinNetName;
            this.RadioNr = RadioNr;
            this.Freq = Freq;
            this.TXFreq = TXFreq;
            this.Mode = Mode;
            this.OpCall = OpCall;
            this.IsRunning = IsRunning;
            this.FocusEntry = FocusEntry;
            this.EntryWindowHwnd = EntryWindowHwnd;
            this.Antenna = Antenna;
            this.Rotors = Rotors;
            this.FocusRadioNr = FocusRadioNr;
            this.IsStereo = IsStereo;
            this.IsSplit = IsSplit;
            this.ActiveRadioNr = ActiveRadioNr;
            this.IsTransmitting = IsTransmitting;
            this.FunctionKeyCaption = FunctionKeyCaption;
            this.RadioName = RadioName;
            this.AuxAntSelected = AuxAntSelected;
            this.AuxAntSelectedName = AuxAntSelectedName;

        }

        // these are private to preclude accessing this class object from outside of this class
        private EZRadioInfo() { }

        // This static method can convert xml into a radio object
        // Its a private constructor because it only uses this
        public static EZRadioInfo FromXml(string xml)
        {
            // Stays null unless the root element is RadioInfo, so any other root gives the caller
            // null.
            EZRadioInfo newRadio = null;

            // First things first: Make sure that this document doesn't have a DTD! Otherwise its not secure!!!
            XmlReaderSettings settings = new XmlReaderSettings();
            // With Prohibit, a packet that carries a DOCTYPE makes the reader throw an
            // XmlException, which is not caught here and reaches the caller.
            settings.DtdProcessing = DtdProcessing.Prohibit;   // "Prohibit" throws an exception, which is what we want
            using (StringReader s = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(s, settings))
            {
                // Move directly to RadioInfo
                reader.MoveToContent();

                // MoveToContent skips the XML declaration, comments and whitespace, so Name here
                // is the root element's name.
                if (reader.Name == "RadioInfo")
                {
                    // The private constructor leaves every property at its default: null strings,
                    // zero numbers and false flags.
                    newRadio = new EZRadioInfo();

                    // ReadElementContentAs... moves on to the next node, which may be the next element
                    reader.Read();
                    // Each pass must advance the reader. ReadElementContentAs* consumes the whole
                    // element including its end tag, and every other path calls Read, so the loop
                    // reaches EOF.
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "app":
                                    newRadio.app = reader.ReadElementContentAsString();
                                    break;
                                case "StationName":
                                    newRadio.StationName = reader.ReadElementContentAsString();
                                    break;
                                case "WinNetName":
                                    newRadio.WinNetName = reader.ReadElementContentAsString();
                                    break;
                                case "RadioNr":
                                    newRadio.RadioNr = (byte)reader.ReadElementContentAsInt();
                                    // The switch is on app, so the app element must come before
                                    // RadioNr. If it has not been read yet, app is null, the
                                    // default branch runs and RadioNr becomes 1 whatever the
                                    // packet said.
                                    switch (newRadio.app)
                                    {
                                        case "N1MM":
                                            // Values outside 1..2 become 1, for example 3 → 1,
                                            // while 2 stays 2; ActiveRadioNr is not touched for
                                            // this app.
                                            if (newRadio.RadioNr <= 0 | newRadio.RadioNr >= 3)
                                            { newRadio.RadioNr = 1; }
                                            break;
                                        case "DXLab":
                                            // Any value other than 2, for example 0 or 5, becomes
                                            // radio 1, and ActiveRadioNr follows the radio number.
                                            if (newRadio.RadioNr == 2)
                                            { newRadio.ActiveRadioNr = 2; }
                                            else
                                            {
                                                newRadio.RadioNr = 1;
                                                newRadio.ActiveRadioNr = 1;
                                            }
                                            break;
                                        case "DXLog":
                                            // Only out-of-range values reset both numbers to 1. A
                                            // valid 1 or 2 leaves ActiveRadioNr as it was, so it
                                            // keeps any value from an earlier ActiveRadioNr
                                            // element.
                                            if (newRadio.RadioNr < 1 | newRadio.RadioNr > 2)
                                            {
                                                newRadio.RadioNr = 1;
                                                newRadio.ActiveRadioNr = 1;
                                            }
                                            break;
                                        case "FRStack":
                                            // Returning null here discards the whole packet,
                                            // including fields already read; the using blocks
                                            // still dispose the reader and the string reader.
                                            if (newRadio.RadioNr < 1 | newRadio.RadioNr > 2)
                                            {
                                                newRadio.RadioNr = 0;
                                                newRadio.ActiveRadioNr = 0;
                                                return null;
                                            }
                                            break;
                                        case "UcxLog":
                                            // Same rule as DXLab: only 2 is kept, and everything
                                            // else becomes radio 1.
                                            if (newRadio.RadioNr == 2)
                                            { newRadio.ActiveRadioNr = 2; }
                                            else
                                            {
                                                newRadio.RadioNr = 1;
                                                newRadio.ActiveRadioNr = 1;
                                            }
                                            break;

                                        // Logger32 and any unlisted app always get radio 1,
                                        // regardless of the value sent.
                                        case "Logger32":
                                            newRadio.RadioNr = 1;
                                            newRadio.ActiveRadioNr = 1;
                                            break;
                                        default:
                                            newRadio.RadioNr = 1;
                                            newRadio.ActiveRadioNr = 1;
                                            break;
                                    }
                                    break;
                                case "Freq":
                                    newRadio.Freq = (UInt32)reader.ReadElementContentAsInt();
                                    break;
                                case "TXFreq":
                                    newRadio.TXFreq = (UInt32)reader.ReadElementContentAsInt();
                                    break;

                                case "Mode":
                                    newRadio.Mode = reader.ReadElementContentAsString();
                                    break;
                                case "OpCall":
                                    newRadio.OpCall = reader.ReadElementContentAsString();
                                    break;
                                case "IsRunning":
                                    // bool.Parse accepts True or False in any letter case,
                                    // ignoring surrounding whitespace. Any other text, including
                                    // an empty element, throws a FormatException out of FromXml.
                                    newRadio.IsRunning = bool.Parse(reader.ReadElementContentAsString().ToLowerInvariant());
                                    break;
                                case "FocusEntry":
                                    newRadio.FocusEntry = (UInt32)reader.ReadElementContentAsInt();
                                    break;
                                case "EntryWindowHwnd":
                                    newRadio.EntryWindowHwnd = (UInt32)reader.ReadElementContentAsInt();
                                    break;
                                case "Antenna":
                                    newRadio.Antenna = (byte)reader.ReadElementContentAsInt();
                                    break;
                                case "Rotors":
                                    newRadio.Rotors = reader.ReadElementContentAsString();
                                    break;
                                case "FocusRadioNr":
                                    newRadio.FocusRadioNr = (byte)reader.ReadElementContentAsInt();
                                    break;
                                case "IsStereo":
                                    newRadio.IsStereo = bool.Parse(reader.ReadElementContentAsString().ToLowerInvariant());
                                    break;
                                case "IsSplit":
                                    newRadio.IsSplit = bool.Parse(reader.ReadElementContentAsString().ToLowerInvariant());
                                    break;
                                case "ActiveRadioNr":
                                    newRadio.ActiveRadioNr = (byte)reader.ReadElementContentAsInt();
                                    // Values outside 1..2 fall back to 1, for example 0 → 1 and 3
                                    // → 1. If this element comes after RadioNr, it overrides what
                                    // the RadioNr branch set.
                                    if (newRadio.ActiveRadioNr < 1 | newRadio.ActiveRadioNr > 2)
                                    {
                                        {
                                            newRadio.ActiveRadioNr = 1;
                                        }
                                    }
                                    break;

                                case "IsTransmitting":
                                    newRadio.IsTransmitting = bool.Parse(reader.ReadElementContentAsString().ToLowerInvariant());
                                    break;
                                case "FunctionKeyCaption":
                                    newRadio.FunctionKeyCaption = reader.ReadElementContentAsString();
                                    break;
                                case "RadioName":
                                    newRadio.RadioName = reader.ReadElementContentAsString();
                                    break;
                                case "AuxAntSelected":
                                    newRadio.AuxAntSelected = reader.ReadElementContentAsString();
                                    // "-1" means no aux antenna is selected. Any other text goes
                                    // through Convert.ToInt32, so a non-numeric value throws a
                                    // FormatException. Values 0 through 64 turn IsAuxAntActivated
                                    // on, for example "5" → true, while "70" leaves it false.
                                    if (newRadio.AuxAntSelected != null && newRadio.AuxAntSelected != "-1" &&
                                        Convert.ToInt32(newRadio.AuxAntSelected) >= 0 && Convert.ToInt32(newRadio.AuxAntSelected) <= 64)
                                    {
                                        newRadio.IsAuxAntActivated = true;
                                    }
                                    break;
                                case "AuxAntSelectedName":
                                    newRadio.AuxAntSelectedName = reader.ReadElementContentAsString();
                                    break;
                                default:
                                    // An unrecognized element that comes before any app element
                                    // labels the source "unknown". Read then steps into that
                                    // element, so its content is walked node by node, and known
                                    // element names nested inside it are still read.
                                    if (newRadio.app == null)
                                        newRadio.app = "unknown";
                                    reader.Read();
                                    break;

                            }
                        }
                        else reader.Read();
                    }
                }
            }
            // A RadioInfo root with no recognized children still returns an object, with all
            // properties at their defaults.
            return newRadio;
        }
    }

}
