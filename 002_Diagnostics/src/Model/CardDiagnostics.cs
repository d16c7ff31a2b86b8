using System.Collections.Generic;
using System.Runtime.Serialization;
using Diagnostics.Inspectors.Pci;
using SDK.HWMonitorEasy;
using SDK.HWMonitorManaged;

namespace Diagnostics.Model
{
    /// <summary>
    /// A card in a slot of a chassis. Each kind reads its own sensors with a
    /// ReadHardwareInformation method that takes its kind of monitor.
    /// </summary>
    [KnownType(typeof(GraphicsCardDiagnostics))]
    [KnownType(typeof(CaptureCardDiagnostics))]
    [KnownType(typeof(SqxCardDiagnostics))]
    public abstract class CardDiagnostics
    {
        protected CardDiagnostics()
        {
            CardDevices = new List<CardDevice>();
        }

        public string CardName { get; set; }

        public ChassisDiagnostics Chassis { get; set; }

        public int SlotIndex { get; set; }

        /// <summary>
        /// The PCI functions of the card.
        /// </summary>
        public List<CardDevice> CardDevices { get; set; }

        /// <summary>
        /// The driver's configuration manager error code; 0 when the driver runs.
        /// </summary>
        public int? DriverStatusCode { get; set; }

        /// <summary>
        /// A reading in milli-units scaled down by <paramref name="divisor"/>; null when there is no
        /// sensor or the device fails to answer.
        /// </summary>
        internal static float? Read<TParam>(IHardwareMonitorParameter<TParam> parameter, float divisor = 1000f)
        {
            if (parameter == null)
                return null;

            try
            {
                return parameter.Current / divisor;
            }
            catch (HardwareMonitorException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// One PCI function of a card and its driver record, if any.
    /// </summary>
    public sealed class CardDevice
    {
        public PciEntry Entry { get; set; }

        public PciDeviceDriver DeviceDriver { get; set; }
    }
}
