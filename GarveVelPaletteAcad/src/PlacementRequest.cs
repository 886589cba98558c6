using System;
using System.Collections.Generic;

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// What the palette asks Placement to place: the symbol and the palette's boxes at the time
    /// of the click.
    /// </summary>
    internal sealed class PlacementRequest
    {
        public PackSymbol Symbol;

        /// <summary>The scale box text, as SymbolScale.Resolve reads it.</summary>
        public string ScaleChoice = SymbolScale.Auto;

        public bool Repeat;

        public bool AskAttributes;

        /// <summary>
        /// The answers given so far, by attribute tag, carried to the next placement of a repeat.
        /// </summary>
        public readonly Dictionary<string, string> Carry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>One attribute as the attribute dialog shows and edits it.</summary>
    internal sealed class AttRow
    {
        public string Tag = "", Prompt = "", Value = "";
        public bool Visible;
    }
}
