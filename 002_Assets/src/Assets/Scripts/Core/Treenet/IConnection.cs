namespace Cynelor.Treenet.Interface
{
    // One connection to the game server, as handed to the observers.
    public interface IConnection
    {
    }
}
