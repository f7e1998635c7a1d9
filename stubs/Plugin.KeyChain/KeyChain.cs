// Stand-in for the Plugin.KeyChain package (not served here): the device's secure key store, kept in
// memory for the life of the process.
using System.Collections.Concurrent;

namespace Plugin.KeyChain.Abstractions
{
    public interface IKeyChain
    {
        string GetKey(string key);
        bool SetKey(string key, string value);
        bool DeleteKey(string key);
    }
}

namespace Plugin.KeyChain
{
    public class KeyChainImplementation : Abstractions.IKeyChain
    {
        static readonly ConcurrentDictionary<string, string> keys = new ConcurrentDictionary<string, string>();

        public string GetKey(string key) => keys.TryGetValue(key, out var value) ? value : null;

        public bool SetKey(string key, string value)
        {
            keys[key] = value;
            return true;
        }

        public bool DeleteKey(string key) => keys.TryRemove(key, out _);
    }
}
