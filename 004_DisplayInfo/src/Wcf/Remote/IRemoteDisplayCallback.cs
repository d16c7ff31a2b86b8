using System.ServiceModel;

namespace DisplayInfo.Wcf.Remote
{
    /// <summary>
    /// What the machine that holds the displays tells the callers that connected to them.
    /// </summary>
    public interface IRemoteDisplayCallback
    {
        [OperationContract(IsOneWay = true)]
        void DisplayConnectionLost(int displayId);

        [OperationContract(IsOneWay = true)]
        void DisplayPropertyChanged(int displayId, string property);
    }
}
