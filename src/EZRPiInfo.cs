/*
 * Parses one UDP text packet from an RPi controller into an object whose properties only FromXml
 * can set. FromXml returns null when the text cannot be read as XML or its root element is not
 * EZRPiInfo. Otherwise it fills each known child element it meets, leaving absent ones at their
 * defaults, and stamps the receive times. BindableRPiInfo.Update later copies RPiNr, RPiVersion
 * and NetworkBytes from the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace FreqEZ_Band_Decoder
{
    [DebuggerDisplay("RPiNr = '{RPiNr}', AssignedBytes= '{AssignedBytes}'")]
    internal sealed class EZRPiInfo
    {
        public string RPiNetName { get; private set; }
        public byte RPiNr { get; private set; }
        public byte RadioNr { get; private set; }
        public string RPiVersion { get; private set; }
        public string PacketType { get; private set; }
        public string AssignedBits { get; private set; }
        public string AssignedBytes { get; private set; }
        public string NetworkBytes { get; private set; }
        public int RcvdBCDValue { get; private set; }
        public bool IsTx { get; private set; }
        public string CheckSumMD5 { get; private set; }
        public DateTime RcvdPacketUTCR1 { get; private set; }
        public DateTime RcvdPacketUTCR2 { get; private set; }

        private EZRPiInfo() { }

        // Converts an RPi controller's status packet into an RPi info object; any other packet gives null
        public static EZRPiInfo FromXml(string xml)
        {
            EZRPiInfo newInfo = null;

            // No DTD allowed: "Prohibit" throws an exception
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            // A DOCTYPE ahead of the root makes MoveToContent throw under Prohibit, so such a
            // packet also lands in the catch below and gives null.
            using (StringReader s = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(s, settings))
            {
                // Other packets arrive on the same port, the console's own requests among them where the RPi address is local
                try { reader.MoveToContent(); }
                catch (XmlException) { return null; }

                // After MoveToContent, Name is the root element's name; a packet with any other
                // root skips this block and returns null.
                if (reader.Name == "EZRPiInfo")
                {
                    newInfo = new EZRPiInfo();
                    // Both times are the moment of parsing, not a time carried in the packet. R2
                    // copies R1, so the two are exactly equal.
                    newInfo.RcvdPacketUTCR1 = DateTime.UtcNow;
                    newInfo.RcvdPacketUTCR2 = newInfo.RcvdPacketUTCR1;

                    // ReadElementContentAs... moves on to the next node, which may be the next element
                    reader.Read();
                    // The loop calls Read itself only where nothing else advanced the reader. A
                    // ReadElementContentAs call already leaves the reader on the node after the
                    // end tag. In a compact packet, such as <RPiNr>1</RPiNr><RadioNr>1</RadioNr>,
                    // that node is <RadioNr>, and an extra Read would step into its text and never
                    // match RadioNr. Only MoveToContent is guarded, so an element that does not
                    // parse throws out of FromXml.
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "RPiNetName":
                                    newInfo.RPiNetName = reader.ReadElementContentAsString();
                                    break;
                                case "RPiNr":
                                    // The cast keeps only the low byte when overflow is not
                                    // checked, so 257 becomes 1; a value that is not an integer
                                    // throws.
                                    newInfo.RPiNr = (byte)reader.ReadElementContentAsInt();
                                    break;
                                case "RadioNr":
                                    newInfo.RadioNr = (byte)reader.ReadElementContentAsInt();
                                    break;
                                case "RPiVersion":
                                    newInfo.RPiVersion = reader.ReadElementContentAsString();
                                    break;
                                case "PacketType":
                                    newInfo.PacketType = reader.ReadElementContentAsString();
                                    break;
                                case "AssignedBits":
                                    newInfo.AssignedBits = reader.ReadElementContentAsString();
                                    break;
                                case "AssignedBytes":
                                    newInfo.AssignedBytes = reader.ReadElementContentAsString();
                                    break;
                                case "NetworkBytes":
                                    newInfo.NetworkBytes = reader.ReadElementContentAsString();
                                    break;
                                case "BCDValue":
                                    // BCDValue is stored without a range check; text that is not
                                    // an integer throws FormatException out of FromXml.
                                    newInfo.RcvdBCDValue = reader.ReadElementContentAsInt();
                                    break;
                                case "IsTx":
                                    // bool.Parse accepts only true or false, so a packet with 1 or
                                    // 0 here throws FormatException, and nothing in FromXml
                                    // catches it.
                                    newInfo.IsTx = bool.Parse(reader.ReadElementContentAsString().ToLowerInvariant());
                                    break;
                                case "CheckSumMD5":
                                    newInfo.CheckSumMD5 = reader.ReadElementContentAsString();
                                    break;
                                default:
                                    // An unknown element is stepped into rather than skipped, so a
                                    // known element name nested inside it is still read.
                                    reader.Read();
                                    break;
                            }
                        }
                        else reader.Read();
                    }
                }
            }
            return newInfo;
        }
    }
}
