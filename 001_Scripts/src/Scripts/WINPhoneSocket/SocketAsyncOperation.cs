/*
 * Mirrors System.Net.Sockets.SocketAsyncOperation with identical numbers, so LastOperation can
 * convert between them by casting.
 */
namespace WINPhoneSocket
{
    public enum SocketAsyncOperation
    {
        None = 0,
        Accept = 1,
        Connect = 2,
        Disconnect = 3,
        Receive = 4,
        ReceiveFrom = 5,
        ReceiveMessageFrom = 6,
        Send = 7,
        SendPackets = 8,
        SendTo = 9
    }
}
