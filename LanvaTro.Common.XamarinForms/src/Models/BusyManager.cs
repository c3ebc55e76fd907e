/*
 * Keeps one BusyModel per context key and creates it on the first indexer lookup. BusyHelper
 * instances attach to these models and detach from them.
 */
using System.Collections.Concurrent;

namespace LanvaTro.Common.XamarinForms.Models
{
    public class BusyManager
    {
        private ConcurrentDictionary<string, BusyModel> _models = new ConcurrentDictionary<string, BusyModel>();

        public BusyModel this[string key]
        {
            get
            {
                // Keys are never removed, so a model lasts as long as the manager.
                return _models.GetOrAdd(key, _ => new BusyModel());
            }
        }
    }
}
