using System;

namespace DisplayInfo.Wcf.Remote
{
    /// <summary>
    /// Raises the <see cref="IRemoteDisplayCallback"/> calls it receives as events, for the
    /// <see cref="RemoteDisplay"/>s on this side.
    /// </summary>
    public interface IRemoteDisplayCallbackHandler
    {
        event EventHandler<int> ConnectionLost;

        event EventHandler<Tuple<int, string>> PropertyChanged;
    }
}
