/*
 * Passes text through unchanged, both synchronously and as an already completed task, so callers
 * asking for translation get their input back.
 */
using LanvaTro.Common.I18N;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.Services
{
    public class TranslationService : ITranslationService
    {
        public string Translate(string inStr)
        {
            return inStr;
        }

        public Task<string> TranslateAsync(string inStr)
        {
            return Task.FromResult(inStr);
        }
    }
}
