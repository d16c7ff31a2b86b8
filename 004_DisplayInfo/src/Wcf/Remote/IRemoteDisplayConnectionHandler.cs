using System.ServiceModel;
using System.Threading.Tasks;

namespace DisplayInfo.Wcf.Remote
{
    /// <summary>
    /// Connects to displays on another machine and hands out the ids that
    /// <see cref="IRemoteDisplay"/> takes; the caller hears of the displays through
    /// <see cref="IRemoteDisplayCallback"/>.
    /// </summary>
    /// <remarks>
    /// The two <c>ConnectToDisplay</c> overloads are told apart by name. Where WCF pairs a method
    /// with its Task form (.NET Framework) <c>ConnectToDisplay(int)</c> is served by its Task form.
    /// </remarks>
    [ServiceContract(CallbackContract = typeof(IRemoteDisplayCallback))]
    public interface IRemoteDisplayConnectionHandler
        : IRemoteDisplay
    {
        [OperationContract]
        int ConnectToDisplay(int screenIndex);

        [OperationContract]
        Task<int> ConnectToDisplayAsync(int screenIndex);

        [OperationContract]
        bool IsScreenSupported(int screenIndex);

        [OperationContract]
        bool IsScreenConfigured(int screenIndex);

        [OperationContract(Name = "ConnectToDisplayByConnectionInfo")]
        int ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo);

        [OperationContract(Name = "ConnectToDisplayByConnectionInfoAsync")]
        Task<int> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo);
    }
}
