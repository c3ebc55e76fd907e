/*
 * Declares a single handler that receives an exception.
 */
namespace System.Threading.Tasks
{
    public interface ITaskErrorHandler
    {
        void HandleError(Exception ex);
    }
}
