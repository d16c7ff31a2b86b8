/*
 * Lists the two transports a display link can use: TCP/IP or serial.
 */
namespace DisplayInfo
{
    public enum ConnectionInfoType
    {
        TcpIp,
        Serial
    }
}
