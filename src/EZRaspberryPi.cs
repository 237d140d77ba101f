/*
 * Keeps everything the console holds for one RPi controller: the Setup dialog's settings for it,
 * the identity its status packets report, counters and copies of the packets received, and what
 * was requested from and sent to it. It has no logic. The string settings keep the text as stored
 * in FreqEZSettings.xml, and the R1 and R2 pairs keep a separate value under each of the two
 * names.
 */
using System;

namespace FreqEZ_Band_Decoder
{
    // One RPi relay controller: its user settings and the state of the packets sent to and received from it
    class EZRaspberryPi
    {
        // Settings
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Source { get; set; }
        public bool IsEnabled { get; set; }
        public string IPAddress { get; set; }
        public string IPPort { get; set; }
        /// <summary>
        /// NrOfOutputs is text, such as "16" or "8" from the Setup list, and may hold anything
        /// typed into that combo box.
        /// </summary>
        public string NrOfOutputs { get; set; }
        public bool ShowPackets { get; set; }

        // Identity reported by the controller
        public string RPiNetName { get; set; }
        /// <summary>
        /// RPiNr and RadioNr are bytes because EZRPiInfo casts the parsed integers down to byte.
        /// </summary>
        public byte RPiNr { get; set; }
        public byte RadioNr { get; set; }
        public string RPiVersion { get; set; }

        // Received packets
        public uint RcvdPacketCount { get; set; }
        public uint ErrorCount { get; set; }
        public string RcvdPacketType { get; set; }
        public string AssignedBytes { get; set; }
        public string AssignedBits { get; set; }
        public string NetworkBytes { get; set; }
        public int RcvdBCDValue { get; set; }
        public bool RcvdIsTx { get; set; }
        public int RcvdCheckSum { get; set; }
        public string RcvdCheckSumMD5 { get; set; }
        public string RcvdPacketDataR1 { get; set; }
        public string RcvdPacketDataR2 { get; set; }
        /// <summary>
        /// EZRPiInfo gives its two receive times the one parse moment, so copying both from the
        /// same packet makes them equal.
        /// </summary>
        public DateTime RcvdPacketUTCR1 { get; set; }
        public DateTime RcvdPacketUTCR2 { get; set; }

        // Requested and sent packets
        public string RequestedStatusBytes { get; set; }
        public string RequestedRelayBits { get; set; }
        public string RequestedRelayBitsR1 { get; set; }
        public string RequestedRelayBitsR2 { get; set; }
        public string SentStatusBytes { get; set; }
        public string SentRelayBitsR1 { get; set; }
        public string SentRelayBitsR2 { get; set; }
        public int SentBCDValue { get; set; }
        public bool SentIsTransmitting { get; set; }
        public string SentPacketType { get; set; }
        public string CalculatedCheckSumMD5 { get; set; }
        public string SentCheckSumMD5 { get; set; }
        public string SentPacketDataR1 { get; set; }
        public string SentPacketDataR2 { get; set; }
        public DateTime SentPacketUTCR1 { get; set; }
        public DateTime SentPacketUTCR2 { get; set; }
        public DateTime LatePacketUTCR1 { get; set; }
        public DateTime LatePacketUTCR2 { get; set; }
        public uint SentPacketCountR1 { get; set; }
        public uint SentPacketCountR2 { get; set; }
    }
}
