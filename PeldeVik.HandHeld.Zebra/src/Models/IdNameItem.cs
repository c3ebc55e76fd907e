/*
 * An Id and display Name pair, used for company and ship station choices.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class IdNameItem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
