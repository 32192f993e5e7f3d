// Stand-in for the Parse SDK's ParseCloud: calls a cloud function on the server by name.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static async Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return (T) await ParseTransport.Call("functions/" + name, parameters);
        }
    }
}
