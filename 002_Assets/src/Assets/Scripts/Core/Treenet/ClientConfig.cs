namespace Cynelor.Treenet
{
    // Where and how the Treenet client connects.
    public class ClientConfig
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public int BufferSize { get; set; }
    }
}
