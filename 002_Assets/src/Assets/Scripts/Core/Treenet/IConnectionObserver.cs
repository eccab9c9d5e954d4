namespace Cynelor.Treenet.Interface
{
    // Told on the main thread when the connection opens or closes and when an answer to a command has been handled.
    public interface IConnectionObserver
    {
        void GetConnectionEvent(IConnection connection, bool isConnected);
        void GetResponse();
    }
}
