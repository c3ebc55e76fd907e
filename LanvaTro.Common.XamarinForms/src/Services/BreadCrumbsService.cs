/*
 * Breadcrumb service base whose constructor is protected, so only subclasses can create it.
 */
namespace LanvaTro.Common.XamarinForms.Services
{
    public class BreadCrumbsService : IBreadCrumbsService
    {
        protected BreadCrumbsService()
        {

        }
    }
}
