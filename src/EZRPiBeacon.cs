using System.IO;
using System.Xml;

namespace FreqEZ_Band_Decoder
{
    internal sealed class EZRPiBeacon
    {
        public string RPiNetName { get; private set; }
        public string RPiIPAddress { get; private set; }
        public string RPiVersion { get; private set; }

        private EZRPiBeacon() { }

        // Converts an RPi controller's beacon packet into a beacon object; any other packet gives null
        public static EZRPiBeacon FromXml(string xml)
        {
            EZRPiBeacon newBeacon = null;

            // No DTD allowed: "Prohibit" throws an exception
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (StringReader s = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(s, settings))
            {
                // Other packets arrive on the same port, the console's own requests among them where the RPi address is local
                try { reader.MoveToContent(); }
                catch (XmlException) { return null; }

                if (reader.Name == "EZRPiBeacon")
                {
                    newBeacon = new EZRPiBeacon();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "RPiNetName":
                                    newBeacon.RPiNetName = reader.ReadElementContentAsString();
                                    break;
                                case "RPiIPAddress":
                                    newBeacon.RPiIPAddress = reader.ReadElementContentAsString();
                                    break;
                                case "RPiVersion":
                                    newBeacon.RPiVersion = reader.ReadElementContentAsString();
                                    break;
                            }
                        }
                    }
                }
            }
            return newBeacon;
        }
    }
}
