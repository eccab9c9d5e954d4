using System.Collections.Generic;

namespace Cynelor.Treenet
{
    // A "large" JSON command carrying a filler string of the given length (a transport check).
    public class LargeCmd : JSonCmd
    {
        public LargeCmd(int size)
            : base(RequestFactory.CreateRequestDictionary("large", new Dictionary<string, object> { { "data", new string('x', size) } }).ToJson())
        {
        }
    }
}
