/*
 * Bit flags of style tags, with one bit per style, so a piece can carry several styles at once.
 */
using System;

namespace ELLEDEX.CharacterCreation.Items
{
    [Flags]
    public enum CustomizationStyleTag
    {
        Stylish     = 1 << 0, //1,
        Sporty      = 1 << 1, //2,
        Villainous  = 1 << 2, //4,
        Fantastic   = 1 << 3, //8,
        Rebellious  = 1 << 4, //16,
        Quirky      = 1 << 5, //32,
        /// <summary>
        /// For example, Sporty | Casual gives 2 + 64 = 66.
        /// </summary>
        Casual      = 1 << 6, //64,
        Nerdy       = 1 << 7, //128,
        Formal      = 1 << 8, //256,
        Dark        = 1 << 9, //512,
    }
}
