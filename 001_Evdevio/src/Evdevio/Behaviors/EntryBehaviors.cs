/*
 * Two Entry behaviors filter typed text by rewriting it inside the TextChanged handler: one
 * removes every digit and the other keeps only digits.
 */
using System.Linq;
using Xamarin.Forms;

namespace Evdevio.Behaviors
{
    // Entry del comune: le cifre digitate non entrano.
    public class NoNumbers : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable) { base.OnAttachedTo(bindable); bindable.TextChanged += TestoCambiato; }

        protected override void OnDetachingFrom(Entry bindable) { bindable.TextChanged -= TestoCambiato; base.OnDetachingFrom(bindable); }

        void TestoCambiato(object sender, TextChangedEventArgs e)
        {
            // Setting Text raises TextChanged again, but the second pass finds no digits and
            // stops, so the rewrite does not loop. For example, "Ro3ma" becomes "Roma".
            if (e.NewTextValue != null && e.NewTextValue.Any(char.IsDigit))
                ((Entry)sender).Text = new string(e.NewTextValue.Where(c => !char.IsDigit(c)).ToArray());
        }
    }

    // Entry del CAP: entrano solo le cifre.
    public class PlainNumericEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable) { base.OnAttachedTo(bindable); bindable.TextChanged += TestoCambiato; }

        protected override void OnDetachingFrom(Entry bindable) { bindable.TextChanged -= TestoCambiato; base.OnDetachingFrom(bindable); }

        void TestoCambiato(object sender, TextChangedEventArgs e)
        {
            // All returns true for an empty string, so clearing the field is left alone. For
            // example, "20 121" becomes "20121".
            if (e.NewTextValue != null && !e.NewTextValue.All(char.IsDigit))
                ((Entry)sender).Text = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
        }
    }
}
