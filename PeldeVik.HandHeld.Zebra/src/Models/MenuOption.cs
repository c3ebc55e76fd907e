/*
 * A menu entry: display text, key, and the async action run on selection.
 */
using System;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class MenuOption
    {
        public Func<Task> OnSelection { get; set; }

        public string DisplayText { get; set; }

        public string Key { get; set; }
    }
}
