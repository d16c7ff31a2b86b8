using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Diagnostics.Sdk.Alarms;

namespace Diagnostics.Shared.Alarms.Sinks
{
    /// <summary>
    /// Sends the alarms to the <see cref="IAlarmListener"/> served at an address. When no one
    /// listens there the alarms are dropped (and traced): the program goes on.
    /// </summary>
    public sealed class WcfAlarmSink : IAlarmSink
    {
        private readonly EndpointAddress _address;
        private readonly Binding _binding;
        private ChannelFactory<IAlarmListener> _channelFactory;

        public WcfAlarmSink(Uri address, Binding binding)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));

            _address = new EndpointAddress(address);
            _binding = binding;
        }

        public void Publish(IReadOnlyList<Alarm> alarms)
        {
            IAlarmListener listener = null;
            try
            {
                _channelFactory = _channelFactory ?? new ChannelFactory<IAlarmListener>(_binding, _address);
                listener = _channelFactory.CreateChannel();
                listener.Publish(alarms.ToArray());
                ((ICommunicationObject)listener).Close();
            }
            catch (Exception ex)
            {
                (listener as ICommunicationObject)?.Abort();
                Trace.WriteLine($"No alarm listener at {_address.Uri}: {ex.Message}");
            }
        }
    }
}
