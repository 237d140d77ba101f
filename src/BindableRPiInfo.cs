/*
 * Holds the RPi number, version and network bytes for display; each Update replaces all three with
 * those of the given EZRPiInfo.
 */
namespace FreqEZ_Band_Decoder
{
    // The RPi status packet last received
    class BindableRPiInfo
    {
        public byte RPiNr { get; private set; }
        public string RPiVersion { get; private set; }
        public string NetworkBytes { get; private set; }

        public void Update(EZRPiInfo rpiInfo)
        {
            RPiNr = rpiInfo.RPiNr;
            RPiVersion = rpiInfo.RPiVersion;
            NetworkBytes = rpiInfo.NetworkBytes;
        }
    }
}
