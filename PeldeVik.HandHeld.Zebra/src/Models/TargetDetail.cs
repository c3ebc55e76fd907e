/*
 * Holds a target id and its string key/value details; the list starts empty, not null.
 */
using LanvaTro.Common.Models;
using System.Collections.Generic;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class TargetDetail
    {
        public string TargetId { get; set; }
        public List<SerializableKeyValuePair<string, string>> Details { get; set; } = new List<SerializableKeyValuePair<string, string>>();
    }
}
