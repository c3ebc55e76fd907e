using System.Threading.Tasks;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.Views
{
    /// <summary>A page whose binding-context change runs as a task (LockScreen awaits in it).</summary>
    public class AsyncContentPage : ContentPage
    {
        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            await OnBindingContextChangedAsync();
        }

        protected virtual Task OnBindingContextChangedAsync() => Task.CompletedTask;
    }
}
