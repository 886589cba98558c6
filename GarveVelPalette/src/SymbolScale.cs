using System.Globalization;

namespace GarveVel.Palette
{
    /// <summary>
    /// How big a symbol comes out, from the palette's scale box, the host drawing and
    /// the pack's unit. A pack drawn in millimetres has to come out 1000 times smaller
    /// in a metre drawing, or it swamps everything around it.
    /// </summary>
    public static class SymbolScale
    {
        /// <summary>
        /// Value of the scale box that follows the drawing's dimension scale.
        /// </summary>
        public const string Auto = "auto";
        public static readonly string[] Presets = { "1", "2", "5", "10", "20", "25",
                                                    "50", "100", "200", "500", "1000" };

        /// <summary>
        /// Returns the final insert scale. For example, a schematic pack in mm with unitFactor
        /// 0.001 and a scale box of "50" gives 50 × 0.001 = 0.05.
        /// </summary>
        public static double Resolve(string choice, double dimScale, bool paperSpace,
                                     string scaleMode, double unitFactor)
        {
            // A symbol drawn to real size keeps its size: the palette's scale box, which is
            // for schematic symbols, does not multiply it.
            if (scaleMode == "real") return unitFactor;

            return Factor(choice, dimScale, paperSpace) * unitFactor;
        }

        /// <summary>The picture scale only, pack unit not included.</summary>
        public static double Factor(string choice, double dimScale, bool paperSpace)
        {
            // An empty box counts as Auto. In paper space the drawing scale is ignored and 1 is
            // used, as it is for a non-positive dimScale.
            if (string.IsNullOrWhiteSpace(choice) || choice.Trim().ToLowerInvariant() == Auto)
            {
                return paperSpace || dimScale <= 0 ? 1 : dimScale;
            }
            double value;
            // Accepts "50", "x50" and "×50". Parsing uses the invariant culture, so "2.5" works
            // under a comma-decimal locale. Values outside (0, 100000) or unparsable text fall
            // back to 1.
            if (double.TryParse(choice.Trim().TrimStart('x', 'X', '×'), NumberStyles.Float,
                                CultureInfo.InvariantCulture, out value)
                && value > 0 && value < 100000)
            {
                return value;
            }
            return 1;
        }
    }
}
