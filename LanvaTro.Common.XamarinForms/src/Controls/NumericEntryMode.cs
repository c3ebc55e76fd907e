/*
 * Choices for how a numeric entry takes input: buttons, keyboard or both.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Controls
{
    public enum NumericEntryMode
    {
        Both,
        Buttons,
        Keyboard
    }
}
