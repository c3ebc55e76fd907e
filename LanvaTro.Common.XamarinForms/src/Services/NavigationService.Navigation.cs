/*
 * Keeps the INavigation given at construction, read-only, plus a protected MainPage that
 * subclasses may set.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public partial class NavigationService : INavigationService
    {
        protected Page MainPage { get; set; }

        public NavigationService(INavigation navigation)
        {
            Navigation = navigation;
        }

        public INavigation Navigation { get; }
    }
}
