/*
 * Contract for view models: a title, a busy manager and three asynchronous lifecycle hooks for
 * initializing resources, preparing before first display and reacting after dismissal.
 */
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Models
{
    /// <summary>
    /// Stages of a tracked activity: still running, finished successfully or failed.
    /// </summary>
    public enum ActivityState
    {
        Running,
        Success,
        Fail
    }

    /// <summary>
    /// ViewModelBase that gives the implementer access to busy tracking and assitance with enableing and disabling a controls
    /// </summary>
    public interface IViewModelBase
    {
        BusyManager BusyManager { get; set; }
        
        string Title { get; set; }

        /// <summary>
        /// Called after the view has been removed from the observed area.
        /// </summary>
        /// <returns>The event task.</returns>
        Task AfterDismissed();
        /// <summary>
        /// Called before the view becomes visible.
        /// </summary>
        /// <returns>The event task.</returns>
        Task BeforeFirstShown();
        /// <summary>
        /// Intializes any needed resources 
        /// </summary>
        /// <returns>The event task.</returns>
        Task Initialize();
    }
}
