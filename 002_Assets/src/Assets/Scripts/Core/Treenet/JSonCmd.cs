using System.Text;

namespace Cynelor.Treenet
{
    // A command whose body is a JSON text.
    public class JSonCmd : INetCmd
    {
        private string m_json;

        public JSonCmd(string json)
        {
            m_json = json;
        }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(m_json);
        }
    }
}
