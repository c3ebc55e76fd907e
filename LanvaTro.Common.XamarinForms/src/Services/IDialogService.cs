/*
 * Marker for dialog services; DialogService implements it.
 */
namespace LanvaTro.Common.XamarinForms.Services
{
    public interface IDialogService
    {
    }

    public interface IBreadCrumbsService
    {
    }
}
