/*
 * Declares string translation, either synchronously or as a task.
 */
using System.Threading.Tasks;

namespace LanvaTro.Common.I18N
{
    public interface ITranslationService
    {
        string Translate(string inStr);
        Task<string> TranslateAsync(string inStr);
    }
}
