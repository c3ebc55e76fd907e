/*
 * Trigger action that fades the frame over two seconds toward 0.1 opacity and, once that is done,
 * back toward full opacity.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Triggers
{
    public class FrameTappedTriggerAction : TriggerAction<Frame>
    {
        protected override async void Invoke(Frame frame)
        {
            await frame.FadeTo(0.1, 2000);
            await frame.FadeTo(1, 2000);
        }
    }
}
