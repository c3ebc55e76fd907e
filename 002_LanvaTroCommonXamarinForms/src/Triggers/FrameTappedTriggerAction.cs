/*
 * Trigger action that starts two unawaited two-second fades on the frame, first toward 0.1 opacity
 * and then back toward full opacity.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Triggers
{
    public class FrameTappedTriggerAction : TriggerAction<Frame>
    {
        protected override void Invoke(Frame frame)
        {
            frame.FadeTo(0.1, 2000);
            frame.FadeTo(1, 2000);
        }
    }
}
