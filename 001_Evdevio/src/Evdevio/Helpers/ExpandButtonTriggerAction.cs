/*
 * Gives a button a brief press pulse by shrinking it to 95% and then restoring its full size.
 */
using System;
using Xamarin.Forms;

namespace Evdevio.Helpers
{
    public class ExpandButtonTriggerAction : TriggerAction<Button>
    {
        protected async override void Invoke(Button button)
        {
            // The two 50 ms steps are awaited in turn, so the shrink finishes before the regrow
            // starts.
            await button.ScaleTo(0.95, 50, Easing.CubicOut);
            await button.ScaleTo(1, 50, Easing.CubicIn);
        }
    }
}
