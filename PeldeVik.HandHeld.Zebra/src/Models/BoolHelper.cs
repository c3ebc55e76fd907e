/*
 * Exposes a string-keyed indexer whose true or false answer comes from the function passed in.
 */
using System;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class BoolHelper
    {
        private readonly Func<string, bool> _logic;
        public BoolHelper(Func<string, bool> logic)
        {
            _logic = logic;
        }
        public bool this[string key] => _logic.Invoke(key);
    }
}
