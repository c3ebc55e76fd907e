using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra
{
    public static class ExtensionMethods
    {
        public static bool Reverse(this bool inBool)
        {
            return !inBool;
        }

        /// <summary>The page at the top of the element's parents: the window it is shown in.</summary>
        public static Page GetParentWindow(this Element element)
        {
            Page window = null;
            for (var parent = element; parent != null; parent = parent.Parent)
                if (parent is Page page)
                    window = page;
            return window;
        }

        /// <summary>Hides the navigation bar of the window's shown page.</summary>
        public static void HideTitleBar(this Page window)
        {
            var page = (window as NavigationPage)?.CurrentPage ?? window;
            NavigationPage.SetHasNavigationBar(page, false);
        }
    }
}
