using System.ServiceModel;
using Diagnostics.Sdk.Alarms;

namespace Diagnostics.Shared.Alarms.Sinks
{
    /// <summary>
    /// The contract of applications that listen for the problems of this system; they serve it
    /// where <see cref="WcfAlarmSink"/> sends.
    /// </summary>
    [ServiceContract]
    public interface IAlarmListener
    {
        /// <summary>
        /// The alarms that are now active; sent after each validation pass.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Publish(Alarm[] alarms);
    }
}
