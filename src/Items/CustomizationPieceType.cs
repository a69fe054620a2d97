/*
 * Bit flags that classify customization pieces by tier, so one value can hold several tiers.
 */
using System;

namespace ELLEDEX.CharacterCreation.Items
{
    [Flags]
    public enum CustomizationPieceType
    {
        Default  = 1 << 0, // 0b_0000_0000_0001 = 1,
        Basic    = 1 << 1, // 0b_0000_0000_0010 = 2,
        Special  = 1 << 2, // 0b_0000_0000_0100 = 4,
        Unique   = 1 << 3, // 0b_0000_0000_1000 = 8,
        Promotion = 1 << 4,

        /// <summary>
        /// As the zero value of a flags enum, HasFlag(DevOnly) is true for every value.
        /// </summary>
        DevOnly = 0,
    }
}
