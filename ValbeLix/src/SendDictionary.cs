/*
 * Keeps a process-wide map from an ID to a sender and recipient pair. Each pair can be read once,
 * because GetPair removes it and returns null for an unknown or already taken ID. AddPair throws
 * on a duplicate ID, since Dictionary.Add rejects existing keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValbeLix
{
    static class SendDictionary
    {
        static readonly object dictionaryLock = new object();
        static Dictionary<string, FromToPair> keyValuePairs = new Dictionary<string, FromToPair>();

        public static bool HasPairs { get { lock (dictionaryLock) { return keyValuePairs.Any(); } } }

        public static void AddPair(string id, string from, string to)
        {
            lock (dictionaryLock)
            {
                keyValuePairs.Add(id, new FromToPair
                {
                    from = from,
                    to = to
                });
            }
        }

        public static FromToPair GetPair(string id)
        {
            FromToPair contactPair = null;

            lock (dictionaryLock)
            {
                // The lookup and the removal share one lock, so two callers can never both receive
                // the same pair.
                if (keyValuePairs.TryGetValue(id, out contactPair))
                {
                    keyValuePairs.Remove(id);
                }
                return contactPair;
            }
        }
    }

    class FromToPair
    {
        public string from { get; set; }
        public string to { get; set; }
    }
}
