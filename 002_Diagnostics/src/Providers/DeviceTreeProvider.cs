using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Inspectors.Pci;
using Diagnostics.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Services;
using DisplayInfo.Utilities;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Maps a PCI tree to chassis, slots and cards. A chassis is a PCI switch that the hardware
    /// catalogue knows as a backplane by its device id and its number of downstream ports; each
    /// downstream port is a slot, in tree order, and the functions behind it are the slot's card,
    /// identified by their device ids. A card the catalogue does not know is left out. The
    /// catalogue is then told whether a DGC190 backplane was found.
    /// </summary>
    public sealed class DeviceTreeProvider : BaseDisposable
    {
        private readonly IHardwareInformationService _hardwareInformationService;
        private readonly List<PciTreeNode> _pciTree;

        public DeviceTreeProvider(IHardwareInformationService hardwareInformationService, List<PciTreeNode> pciTree)
        {
            if (hardwareInformationService == null) throw new ArgumentNullException(nameof(hardwareInformationService));
            if (pciTree == null) throw new ArgumentNullException(nameof(pciTree));

            _hardwareInformationService = hardwareInformationService;
            _pciTree = pciTree;
        }

        public SystemDeviceTreeDiagnostics ProvideDiagnostics()
        {
            ThrowIfDisposed();

            var deviceTree = new SystemDeviceTreeDiagnostics();
            FindChassis(deviceTree, _pciTree);
            _hardwareInformationService.HardwareScanComplete(deviceTree.Chassis.Any(chassis => chassis.Information.Name == "DGC190 backplane"));
            return deviceTree;
        }

        /// <summary>
        /// Identifies a card by the device ids and subsystem device ids of its functions; null when
        /// the catalogue does not know it.
        /// </summary>
        internal static CardDiagnostics IdentifyCard(IEnumerable<int> deviceIds, IEnumerable<int> subsystemDeviceIds, IHardwareInformationService hardwareInformationService)
        {
            var displayCard = hardwareInformationService.GetDisplayCardByDeviceIds(deviceIds);
            if (displayCard != null)
                return new GraphicsCardDiagnostics { CardName = displayCard.Name, Information = displayCard, DeviceCode = displayCard.DeviceCode.ToString("X4") };

            var captureCard = hardwareInformationService.GetCaptureCardByDeviceIds(deviceIds);
            if (captureCard != null)
                return new CaptureCardDiagnostics { CardName = captureCard.Name, Information = captureCard };

            var sqxCard = hardwareInformationService.GetSQXCardBySubsystemDeviceIds(subsystemDeviceIds);
            if (sqxCard != null)
            {
                return new SqxCardDiagnostics
                {
                    CardName = sqxCard.Name,
                    Information = sqxCard,
                    DeviceCode = subsystemDeviceIds.First(id => sqxCard.Devices.Any(device => device.DeviceCode == id))
                };
            }

            return null;
        }

        private void FindChassis(SystemDeviceTreeDiagnostics deviceTree, IEnumerable<PciTreeNode> nodes)
        {
            foreach (var node in nodes ?? Enumerable.Empty<PciTreeNode>())
            {
                var backplane = GetBackplane(node);
                if (backplane == null)
                    FindChassis(deviceTree, node.Children);
                else
                    AddChassis(deviceTree, node, backplane);
            }
        }

        private void AddChassis(SystemDeviceTreeDiagnostics deviceTree, PciTreeNode backplaneNode, BackplaneInformationModel backplane)
        {
            var chassis = new ChassisDiagnostics { Index = deviceTree.Chassis.Count, Name = string.Format("Chassis {0}", deviceTree.Chassis.Count + 1), Information = backplane };
            deviceTree.Chassis.Add(chassis);

            for (int slotIndex = 0; slotIndex < backplaneNode.Children.Count; slotIndex++)
            {
                var devices = new List<CardDevice>();
                CollectCardDevices(deviceTree, backplaneNode.Children[slotIndex].Children, devices);
                if (devices.Count == 0)
                    continue;

                var card = IdentifyCard(devices.Select(device => device.Entry.DeviceId).ToList(), devices.Select(device => device.Entry.SubsystemDeviceId).ToList(), _hardwareInformationService);
                if (card == null)
                    continue;

                card.Chassis = chassis;
                card.SlotIndex = slotIndex;
                card.CardDevices = devices;
                deviceTree.Cards.Add(card);
            }
        }

        /// <summary>
        /// Collects the functions behind a slot; a backplane among them is a chassis of its own.
        /// </summary>
        private void CollectCardDevices(SystemDeviceTreeDiagnostics deviceTree, IEnumerable<PciTreeNode> nodes, List<CardDevice> devices)
        {
            foreach (var node in nodes ?? Enumerable.Empty<PciTreeNode>())
            {
                var backplane = GetBackplane(node);
                if (backplane != null)
                {
                    AddChassis(deviceTree, node, backplane);
                    continue;
                }

                devices.Add(new CardDevice { Entry = node.Entry, DeviceDriver = node.DeviceDriver });
                CollectCardDevices(deviceTree, node.Children, devices);
            }
        }

        private BackplaneInformationModel GetBackplane(PciTreeNode node)
        {
            if (node.Entry == null || node.Children == null || node.Children.Count == 0)
                return null;

            return _hardwareInformationService.GetBackplaneByDeviceId(node.Entry.DeviceId, node.Children.Count);
        }
    }
}
