using System;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2
{
    /// <summary>
    /// The LM55P2 series speaks the same messages as the LM55P3 series, so it shares its
    /// parameters and command strings, and adds the power save parameter.
    /// </summary>
    internal abstract class LM55P2Constants : LM55Constants
    {
        /// <summary>
        /// Power save mode; 0 turns it off.
        /// </summary>
        public static Tuple<int, int> PowerSaveParameter = Tuple.Create(0x00, 0xE1);
    }
}
