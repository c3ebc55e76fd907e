namespace PeldeVik.HandHeld.Zebra
{
    public static class ExtensionMethods
    {
        public static bool Reverse(this bool inBool)
        {
            return !inBool;
        }
    }
}
