using System;

namespace Diagnostics.Inspectors.Shared
{
    /// <summary>
    /// A firmware or ROM version with the date it was built.
    /// </summary>
    public sealed class DatedVersion
    {
        public Version Version { get; set; }

        public DateTime Date { get; set; }
    }
}
