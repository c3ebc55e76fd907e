/*
 * Carries new spinner text, whether to show a cancel button, and a token to
 * ViewModelBase.HandleEvent; the cancel button stays hidden unless requested.
 */
using System.Threading;
namespace LanvaTro.Common.XamarinForms.Events
{
	public class UpdateSpinnerTextEvent
    {
        public CancellationToken Token { get; }
        public string SpinnerText { get;}
        public bool ShowCancelButton { get; }

        public UpdateSpinnerTextEvent(CancellationToken cToken, string spinnerText, bool showCancelButton = false)
        {
            Token = cToken;
            SpinnerText = spinnerText;
            ShowCancelButton = showCancelButton;
        }
    }
}
