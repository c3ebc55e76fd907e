/*
 * Identifies a processed target by its Id and TargetType.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class ProcessedTarget
    {
        public string Id { get; set; }

        public TargetType TargetType { get; set; }
    }
}
