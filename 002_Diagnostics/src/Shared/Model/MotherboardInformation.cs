namespace Diagnostics.Shared.Model
{
    /// <summary>
    /// Who made the motherboard and which product it is, as the firmware reports them.
    /// </summary>
    public sealed class MotherboardInformation
    {
        public string Manufacturer { get; set; }

        public string Product { get; set; }
    }
}
