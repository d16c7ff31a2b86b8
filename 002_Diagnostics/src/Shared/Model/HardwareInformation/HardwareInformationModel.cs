using System.Collections.Generic;
using System.Xml.Serialization;

namespace Diagnostics.Shared.Model.HardwareInformation
{
    /// <summary>
    /// The hardware catalogue (Files.HardwareInfo): the backplanes and cards the suite knows.
    /// </summary>
    public sealed class HardwareInformationModel
    {
        public HardwareInformationModel()
        {
            Backplanes = new List<BackplaneInformationModel>();
            CaptureCards = new List<CaptureCardInformationModel>();
            DisplayCards = new List<DisplayCardInformationModel>();
            SQXCards = new List<SQXCardInformationModel>();
        }

        public List<BackplaneInformationModel> Backplanes { get; set; }

        public List<CaptureCardInformationModel> CaptureCards { get; set; }

        public List<DisplayCardInformationModel> DisplayCards { get; set; }

        public List<SQXCardInformationModel> SQXCards { get; set; }
    }

    /// <summary>
    /// A backplane, known by the device id of its PCI switch chip and the number of slots that
    /// switch has on the bus.
    /// </summary>
    public sealed class BackplaneInformationModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int ChipIdentifier { get; set; }

        /// <summary>
        /// Slots as the PCI bus sees them.
        /// </summary>
        [XmlAttribute]
        public int BusSlotCount { get; set; }

        /// <summary>
        /// Slots a card can be put in.
        /// </summary>
        [XmlAttribute]
        public int SlotCount { get; set; }
    }

    /// <summary>
    /// A PCI device id one function of a card has.
    /// </summary>
    public sealed class CardDeviceInformationModel
    {
        [XmlAttribute]
        public int DeviceCode { get; set; }
    }

    public sealed class DisplayCardInformationModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The card's PCI subsystem id.
        /// </summary>
        [XmlAttribute]
        public int DeviceCode { get; set; }

        public List<CardDeviceInformationModel> Devices { get; set; }
    }

    public sealed class CaptureCardInformationModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Text found in the Plug and Play ids of the card's functions.
        /// </summary>
        [XmlAttribute]
        public string DeviceCodeString { get; set; }

        public List<CardDeviceInformationModel> Devices { get; set; }
    }

    public sealed class SQXCardInformationModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Text found in the Plug and Play ids of the card's functions.
        /// </summary>
        [XmlAttribute]
        public string DeviceCodeString { get; set; }

        /// <summary>
        /// The PCI subsystem ids of the card's functions.
        /// </summary>
        public List<CardDeviceInformationModel> Devices { get; set; }
    }
}
