// Stand-in display (stubs/DisplayStandIn): one display protocol's frames, answered from the
// display's state. Each protocol is one small class; StandInDisplay tries them in turn.
namespace DisplayStandIn
{
    public interface IProtocolFrames
    {
        /// <summary>
        /// True when a frame of this protocol can start with this byte.
        /// </summary>
        bool Recognises(byte first);

        /// <summary>
        /// The length of the frame at the start of the buffer, or 0 while it is incomplete.
        /// </summary>
        int FrameLength(byte[] buffer, int count);

        /// <summary>
        /// The reply to a frame, or null for none (a frame for a display that is not there).
        /// </summary>
        byte[] Answer(byte[] frame, StandInDisplay display);
    }
}
