using System;
using System.Globalization;
using System.ServiceModel;
using Diagnostics.Model;
using DisplayInfo.Wcf.Remote;

namespace Diagnostics.Services
{
    /// <summary>
    /// What a diagnostics server offers its clients: the served machine's diagnostics, and its
    /// screens' displays through <see cref="IRemoteDisplayConnectionHandler"/>.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IRemoteDisplayCallback))]
    public interface IRemoteDiagnosticsService
        : IRemoteDisplayConnectionHandler
    {
        [OperationContract]
        Shared.Services.ServiceMode GetServiceMode();

        [OperationContract]
        void Initialise();

        [OperationContract]
        [ServiceKnownType(typeof(GregorianCalendar))]
        CultureInfo GetCulture();

        [OperationContract]
        SystemDiagnostics GetDiagnostics();

        [OperationContract]
        SystemDiagnosticsSnapshot GetDiagnosticsSnapshot();

        [OperationContract]
        SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps);

        [OperationContract]
        void HighlightOutput(int outputIndex, TimeSpan duration);
    }
}
