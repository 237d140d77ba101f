/*
 * Keeps the radio fields of one EZRadioInfo so they can be read between packets. Update overwrites
 * every field with the packet's values, nulls included, so nothing from an earlier packet
 * survives.
 */
namespace FreqEZ_Band_Decoder
{
    // The console's current radio, taken from the last logger packet
    class BindableRadioInfo
    {
        public string app { get; private set; }
        public string StationName { get; private set; }
        /// <summary>
        /// RadioNr alone has a public setter, so other code can change it, but the next Update
        /// still replaces it with the packet's value.
        /// </summary>
        public byte RadioNr { get; set; }
        public byte ActiveRadioNr { get; private set; }
        public uint TXFreq { get; private set; }
        public byte Antenna { get; private set; }
        public bool IsAuxAntActivated { get; private set; }
        public string AuxAntSelected { get; private set; }
        public string AuxAntSelectedName { get; private set; }

        public void Update(EZRadioInfo radioInfo)
        {
            app = radioInfo.app;
            StationName = radioInfo.StationName;
            RadioNr = radioInfo.RadioNr;
            ActiveRadioNr = radioInfo.ActiveRadioNr;
            TXFreq = radioInfo.TXFreq;
            Antenna = radioInfo.Antenna;
            IsAuxAntActivated = radioInfo.IsAuxAntActivated;
            AuxAntSelected = radioInfo.AuxAntSelected;
            AuxAntSelectedName = radioInfo.AuxAntSelectedName;
        }
    }
}
