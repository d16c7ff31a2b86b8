using System;

namespace DisplayInfo
{
    /// <summary>
    /// Displays the aspect ratio.
    /// </summary>
    [Serializable]
    public enum AspectRatio : int
    {
        /// <summary>
        /// Four_Three
        /// </summary>
        Four_Three = 0,
        /// <summary>
        /// Sixteen_Nine
        /// </summary>
        Sixteen_Nine = 1,
        /// <summary>
        /// Fill
        /// </summary>
        Fill = 2,
        /// <summary>
        /// AutoRatio
        /// </summary>
        AutoRatio = 3,
        /// <summary>
        /// Original
        /// </summary>
        Original = 4,
        /// <summary>
        /// Cinemascope1
        /// </summary>
        Cinemascope1 = 5,
        /// <summary>
        /// Cinemascope2
        /// </summary>
        Cinemascope2 = 6,
        /// <summary>
        /// Cinemascope3
        /// </summary>
        Cinemascope3 = 7,
        /// <summary>
        /// Cinemascope4
        /// </summary>
        Cinemascope4 = 8,
        /// <summary>
        /// Cinemascope5
        /// </summary>
        Cinemascope5 = 9,
        /// <summary>
        /// Cinemascope6
        /// </summary>
        Cinemascope6 = 10,
        /// <summary>
        /// Cinemascope7
        /// </summary>
        Cinemascope7 = 11,
        /// <summary>
        /// Cinemascope8
        /// </summary>
        Cinemascope8 = 12,
        /// <summary>
        /// Cinemascope9
        /// </summary>
        Cinemascope9 = 13,
        /// <summary>
        /// Cinemascope10
        /// </summary>
        Cinemascope10 = 14,
        /// <summary>
        /// Cinemascope11
        /// </summary>
        Cinemascope11 = 15,
        /// <summary>
        /// Cinemascope12
        /// </summary>
        Cinemascope12 = 16,
        /// <summary>
        /// Cinemascope13
        /// </summary>
        Cinemascope13 = 17,
        /// <summary>
        /// Cinemascope14
        /// </summary>
        Cinemascope14 = 18,
        /// <summary>
        /// Cinemascope15
        /// </summary>
        Cinemascope15 = 19,
        /// <summary>
        /// Cinemascope16
        /// </summary>
        Cinemascope16 = 20,

    }
}
