using System.Collections.Generic;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Model.HardwareParameters;
using SDK.HWMonitorManaged;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Identifies hardware from its device ids and gives the limits of its readings.
    /// </summary>
    public interface IHardwareInformationService
    {
        /// <summary>
        /// Tells the service what the device scan found.
        /// </summary>
        void HardwareScanComplete(bool foundDgc190);

        HardwareMonitorRangeConfig FindParameterRange(ChassisParameter param, string name);

        HardwareMonitorRangeConfig FindParameterRange(ChassisPsuParameter param, string name);

        HardwareMonitorRangeConfig FindParameterRange(CpuParameter param, string name);

        HardwareMonitorRangeConfig FindParameterRange(GpuParameter param, string name);

        HardwareMonitorRangeConfig FindParameterRange(VisionParameter param, string name);

        HardwareMonitorRangeConfig FindParameterRange(SqxParameter param, string name);

        BackplaneInformationModel GetBackplaneByDeviceId(int deviceId, int slotCount);

        CaptureCardInformationModel GetCaptureCardByDeviceIds(IEnumerable<int> deviceIds);

        DisplayCardInformationModel GetDisplayCardByDeviceIds(IEnumerable<int> deviceIds);

        SQXCardInformationModel GetSQXCardBySubsystemDeviceIds(IEnumerable<int> subSystemDeviceIds);

        string DetermineMotherboardType(MotherboardInformation motherboardInfo);

        string DeterminePsuType(MotherboardInformation motherboardInfo);

        string DetermineBackpanelName(BackplaneInformationModel backpanelInformation);
    }
}
