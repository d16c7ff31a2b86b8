/*
 * Loads two XML documents when constructed: a hardware description model and a monitor range
 * configuration. If reading or parsing either one throws, it falls back to a default-constructed
 * model, so construction only fails on null paths. The FindParameterRange overloads pick one
 * device list by parameter kind, then match a device by name and a parameter by node name, and
 * return null at the first level that is missing. The card and backplane lookups return the first
 * entry whose identifiers match. The Determine methods turn hardware information into type labels
 * and use the flag from HardwareScanComplete only as a fallback, so they should run after the scan
 * has been reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Diagnostics.Resources;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Model.HardwareParameters;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Utilities;
using SDK.HWMonitorManaged;

namespace Diagnostics.Services.Implementations
{
    public sealed class EmbeddedXmlHardwareInformationService : IHardwareInformationService
    {
        /// <summary>
        /// Card and backplane descriptions; never null after construction, because a failed load
        /// leaves a default-constructed model instead.
        /// </summary>
        private readonly HardwareInformationModel _hardwareInfo;

        /// <summary>
        /// Range configuration; never null after construction, but its device lists can be, which
        /// is why every FindParameterRange overload checks them.
        /// </summary>
        private readonly HardwareMonitorConfig _hardwareMonitorConfig;

        /// <summary>
        /// Stays false until HardwareScanComplete is called, so labels worked out before that never
        /// take the fallback branch for this flag.
        /// </summary>
        private bool _foundDGC190;

        /// <summary>
        /// Only null paths throw; a missing file or malformed XML is swallowed by the catch blocks,
        /// and the lookups then simply find nothing.
        /// </summary>
        public EmbeddedXmlHardwareInformationService(string infoFileName, string rangesFileName)
        {
            if (infoFileName == null)
            {
                throw new ArgumentNullException("infoFileName");
            }
            if (rangesFileName == null)
            {
                throw new ArgumentNullException("rangesFileName");
            }
            try
            {
                _hardwareInfo = XmlSerializationUtilities.FromFile<HardwareInformationModel>(infoFileName);
            }
            catch
            {
                _hardwareInfo = new HardwareInformationModel();
            }
            try
            {
                _hardwareMonitorConfig = XmlSerializationUtilities.FromFile<HardwareMonitorConfig>(rangesFileName);
            }
            catch
            {
                _hardwareMonitorConfig = new HardwareMonitorConfig();
            }
        }

        /// <summary>
        /// The hardware descriptions always come from the embedded resource, written to a fresh
        /// temp file because the constructor loads by path; the temp files are deleted once loaded.
        /// </summary>
        public static EmbeddedXmlHardwareInformationService Create()
        {
            // GetTempFileName creates an empty file with a unique name, which WriteAllText then
            // overwrites with the bundled description text.
            var infoFileName = Path.GetTempFileName();
            File.WriteAllText(infoFileName, Files.HardwareInfo);

            // A ranges file already present at FilePaths.HardwareParamsFile takes precedence; the
            // bundled Files.HardwareParams text is written to a temp file only when that file is
            // absent.
            var rangesFileName = FilePaths.HardwareParamsFile;
            if (!File.Exists(rangesFileName))
            {
                rangesFileName = Path.GetTempFileName();
                File.WriteAllText(rangesFileName, Files.HardwareParams);
            }

            // The constructor reads both files completely, so deleting them straight afterwards
            // does not affect the service.
            var service = new EmbeddedXmlHardwareInformationService(infoFileName, rangesFileName);
            File.Delete(infoFileName);
            // Only a temp copy is removed; the file found at FilePaths.HardwareParamsFile is left
            // in place.
            if (rangesFileName != FilePaths.HardwareParamsFile)
            {
                File.Delete(rangesFileName);
            }
            return service;
        }

        /// <summary>
        /// Affects only later calls to the Determine methods, which read the stored value each
        /// time.
        /// </summary>
        public void HardwareScanComplete(bool foundDgc190)
        {
            _foundDGC190 = foundDgc190;
        }

        /// <summary>
        /// An empty name throws ArgumentNullException just as null does. Device names are compared
        /// with ==, which is ordinal and case-sensitive, and the first device with that name wins
        /// if there are duplicates.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(ChassisParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Chassis parameters are split in two: those IsSbcParameter accepts are looked up
            // under SbcDevices, and every other one goes to BackplaneDevices.
            if (HardwareMonitorConfig.IsSbcParameter(param))
            {
                var allDevices = _hardwareMonitorConfig.SbcDevices;
                if (allDevices == null) return null;

                var device = allDevices.FirstOrDefault(dev => dev.Name == name);
                if (device == null) return null;

                List<HardwareMonitorRangeConfig> parameters = device.Parameters;
                if (parameters == null) return null;

                // GetNodeName(param) is called again for each parameter compared, and the first
                // parameter whose NodeName equals it is returned, or null if none does.
                return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
            }

            var backplaneDevices = _hardwareMonitorConfig.BackplaneDevices;
            if (backplaneDevices == null) return null;

            var backplaneDevice = backplaneDevices.FirstOrDefault(dev => dev.Name == name);
            if (backplaneDevice == null) return null;

            List<HardwareMonitorRangeConfig> backplaneParameters = backplaneDevice.Parameters;
            if (backplaneParameters == null) return null;

            return backplaneParameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        /// <summary>
        /// Same lookup chain as the chassis overload, but with the single ChassisPsuDevices list.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(ChassisPsuParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var allDevices = _hardwareMonitorConfig.ChassisPsuDevices;
            if (allDevices == null) return null;

            var device = allDevices.FirstOrDefault(dev => dev.Name == name);
            if (device == null) return null;

            List<HardwareMonitorRangeConfig> parameters = device.Parameters;
            if (parameters == null) return null;

            return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        /// <summary>
        /// CPU parameters are looked up under CpuDevices with the same name and node-name matching.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(CpuParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var allDevices = _hardwareMonitorConfig.CpuDevices;
            if (allDevices == null) return null;

            var device = allDevices.FirstOrDefault(dev => dev.Name == name);
            if (device == null) return null;

            List<HardwareMonitorRangeConfig> parameters = device.Parameters;
            if (parameters == null) return null;

            return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        /// <summary>
        /// GPU parameters are looked up under GraphicsCardDevices.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(GpuParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var allDevices = _hardwareMonitorConfig.GraphicsCardDevices;
            if (allDevices == null) return null;

            var device = allDevices.FirstOrDefault(dev => dev.Name == name);
            if (device == null) return null;

            List<HardwareMonitorRangeConfig> parameters = device.Parameters;
            if (parameters == null) return null;

            return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        /// <summary>
        /// Vision parameters are looked up under CaptureCardDevices.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(VisionParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var allDevices = _hardwareMonitorConfig.CaptureCardDevices;
            if (allDevices == null) return null;

            var device = allDevices.FirstOrDefault(dev => dev.Name == name);
            if (device == null) return null;

            List<HardwareMonitorRangeConfig> parameters = device.Parameters;
            if (parameters == null) return null;

            return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        /// <summary>
        /// SQX parameters are looked up under SqxCardDevices.
        /// </summary>
        public HardwareMonitorRangeConfig FindParameterRange(SqxParameter param, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var allDevices = _hardwareMonitorConfig.SqxCardDevices;
            if (allDevices == null) return null;

            var device = allDevices.FirstOrDefault(dev => dev.Name == name);
            if (device == null) return null;

            List<HardwareMonitorRangeConfig> parameters = device.Parameters;
            if (parameters == null) return null;

            return parameters.FirstOrDefault(p => p.NodeName == HardwareMonitorConfig.GetNodeName(param));
        }

        public Shared.Model.HardwareInformation.BackplaneInformationModel GetBackplaneByDeviceId(int deviceId, int slotCount)
        {
            // Both the chip identifier and the slot count must match. An entry with the right chip
            // but a different slot count is skipped, and List.Find returns null when nothing
            // matches.
            return _hardwareInfo.Backplanes.Find(info => info.ChipIdentifier == deviceId && info.BusSlotCount == slotCount);
        }

        /// <summary>
        /// Cards are checked in document order, and the first card that shares any device code with
        /// deviceIds is returned. For example, with deviceIds {5, 9}, card A with codes {7} and
        /// card B with codes {9, 11}, card B is returned. The inner Any enumerates deviceIds again
        /// for each expected code, so a lazy sequence is evaluated several times.
        /// </summary>
        public CaptureCardInformationModel GetCaptureCardByDeviceIds(IEnumerable<int> deviceIds)
        {
            if (deviceIds == null)
            {
                throw new ArgumentNullException("deviceIds");
            }

            foreach (var cardInfo in _hardwareInfo.CaptureCards)
            {
                if (cardInfo.Devices.Select(dev => dev.DeviceCode).Any(expId => deviceIds.Any(actId => actId == expId)))
                {
                    return cardInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches display cards the same way as capture cards: the first card with any shared
        /// device code wins, or null if none matches.
        /// </summary>
        public DisplayCardInformationModel GetDisplayCardByDeviceIds(IEnumerable<int> deviceIds)
        {
            if (deviceIds == null)
            {
                throw new ArgumentNullException("deviceIds");
            }

            foreach (var cardInfo in _hardwareInfo.DisplayCards)
            {
                if (cardInfo.Devices.Select(dev => dev.DeviceCode).Any(expId => deviceIds.Any(actId => actId == expId)))
                {
                    return cardInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches SQX cards by comparing their device codes with the given subsystem device ids,
        /// and returns the first card that overlaps.
        /// </summary>
        public SQXCardInformationModel GetSQXCardBySubsystemDeviceIds(IEnumerable<int> subSystemDeviceIds)
        {
            if (subSystemDeviceIds == null)
            {
                throw new ArgumentNullException("subSystemDeviceIds");
            }

            foreach (var cardInfo in _hardwareInfo.SQXCards)
            {
                if (cardInfo.Devices.Select(dev => dev.DeviceCode).Any(expId => subSystemDeviceIds.Any(actId => actId == expId)))
                {
                    return cardInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a product marker takes
        /// precedence over the manufacturer check. Contains is case-sensitive. A null argument
        /// returns "default" even when the scan flag is set. For example, a null Product with a
        /// matching Manufacturer yields the second label.
        /// </summary>
        public string DetermineMotherboardType(MotherboardInformation motherboardInfo)
        {
            if (motherboardInfo == null)
            {
                return "default";
            }

            if (motherboardInfo.Product != null && motherboardInfo.Product.Contains("IMB-194-D"))
            {
                return "Asrock";
            }

            if (motherboardInfo.Manufacturer != null && motherboardInfo.Manufacturer.Contains("Advantech"))
            {
                return "Advantech";
            }

            if (motherboardInfo.Product != null && motherboardInfo.Product.Contains("ROBO-8113"))
            {
                return "Portwell8113";
            }

            // Reached only when none of the product or manufacturer markers matched.
            if (_foundDGC190)
            {
                return "DGC190";
            }

            return "default";
        }

        /// <summary>
        /// The motherboard argument is not used; the result depends only on the scan flag.
        /// </summary>
        public string DeterminePsuType(MotherboardInformation motherboardInfo)
        {
            if (_foundDGC190)
            {
                return "DGC190";
            }
            return "default";
        }

        /// <summary>
        /// A null backplane returns "default" even when the flag is set, and a slot count of
        /// exactly 6 takes precedence over the flag.
        /// </summary>
        public string DetermineBackpanelName(BackplaneInformationModel backpanelInformation)
        {
            if (backpanelInformation == null)
            {
                return "default";
            }

            if (backpanelInformation.SlotCount == 6)
            {
                return "EX6";
            }

            if (_foundDGC190)
            {
                return "DGC190";
            }

            return "default";
        }
    }
}
