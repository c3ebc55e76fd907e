/*
 * Exposes the application's main page for reading and replacing.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public interface IApplication
    {
        Page MainPage { get; set; }
        bool AllowNavigateBack { get; }
    }
    
}
