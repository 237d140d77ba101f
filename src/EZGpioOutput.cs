/*
 * Holds the display state of one relay output: its texts, the requested and assigned status as
 * strings and as bools, its macro, constraint and in-use flags, and the colours its button and
 * label take. The state colours are static, so all outputs share one palette with separate
 * NormalOn colours for R1 and R2. Only the four instance colour properties at the end vary from
 * output to output.
 */
using System.Drawing;

namespace FreqEZ_Band_Decoder
{
    // One relay output: its label, the requested and assigned states, and the colours of each state
    class EZGpioOutput
    {
        /// <summary>
        /// SystemColors follow the desktop theme, so the off colour can change with it; every other
        /// colour here is fixed.
        /// </summary>
        public static Color NormalOffColor { get; } = SystemColors.InactiveBorder;
        public static Color NormalOnColorR1 { get; } = Color.LightGreen;
        public static Color NormalOnColorR2 { get; } = Color.LightSkyBlue;
        public static Color ManualOnColor { get; } = Color.Gold;
        public static Color ForcedOnColor { get; } = Color.Orange;
        public static Color ForcedOffColor { get; } = Color.DarkGray;
        public static Color MacroOnColor { get; } = Color.Plum;
        public static Color InUseColor { get; } = Color.LightCoral;
        public static Color ConstraintColor { get; } = Color.Tan;

        public string labelText { get; set; }
        public string buttonChar { get; set; }
        public string buttonText { get; set; }
        public bool IsRPiEnabled { get; set; }
        public bool IsActivated { get; set; }

        public string RequestedStatusByte { get; set; }
        public string RequestedStatusByteR1 { get; set; }
        public string RequestedStatusByteR2 { get; set; }
        /// <summary>
        /// RequestedStatusByteForced alone starts non-null, as "*"; every other string property
        /// starts null until it is set.
        /// </summary>
        public string RequestedStatusByteForced { get; set; } = "*";
        public string RequestedStatusByteMacro { get; set; }
        public bool RequestedRelayBit { get; set; }

        public string AssignedStatusByte { get; set; }
        public bool AssignedRelayBit { get; set; }
        public string AssignedNetworkByte { get; set; }
        public bool AssignedNetworkBit { get; set; }

        public bool IsAMacro { get; set; }
        public string IsAMacroChar { get; set; }
        public string Constraints { get; set; }
        public bool IsConstrained { get; set; }
        /// <summary>
        /// ConstrainedBy stays 0 until it is set.
        /// </summary>
        public int ConstrainedBy { get; set; }
        public bool IsInUse { get; set; }
        public string IsInUseChar { get; set; }

        public Color ButtonForeColor { get; set; }
        public Color ButtonBackColor { get; set; }
        public Color LabelForeColor { get; set; }
        public Color LabelBackColor { get; set; }
    }
}
