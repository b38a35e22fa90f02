/*
 * Process-wide store of failed items, each with an optional response text, and of skipped item
 * names, filled from any thread. Each add locks the list it changes; nothing here locks reads of
 * the public lists or clears them.
 */
using System.Collections.Generic;

namespace ToolsHelper.ResultData
{
    /// <summary>
    /// Collects the names of items that failed or were skipped during a transfer, for the result view.
    /// </summary>
    public class ResultDataManager
    {
        private static readonly ResultDataManager _instence = new ResultDataManager();

        public List<KeyValuePair<string, string>> FailedCollection { get; } = new List<KeyValuePair<string, string>>();
        public List<string> SkipCollection { get; } = new List<string>();

        public static ResultDataManager getInstence()
        {
            return _instence;
        }

        public void AddFailedToCollection(string name, string response = null)
        {
            lock (FailedCollection)
            {
                // The response stays null when the caller gives none.
                FailedCollection.Add(new KeyValuePair<string, string>(name, response));
            }
        }

        public void AddSkipToCollection(string name)
        {
            lock (SkipCollection)
            {
                SkipCollection.Add(name);
            }
        }
    }
}
