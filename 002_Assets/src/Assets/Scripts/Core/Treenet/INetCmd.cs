namespace Cynelor.Treenet
{
    // One command for the game server; the service frames its bytes and writes them.
    public interface INetCmd
    {
        byte[] GetBytes();
    }
}
