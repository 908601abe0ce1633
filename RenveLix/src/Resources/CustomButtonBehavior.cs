/*
 * Gives a view a short press animation on every tap: it shrinks to 95% over 50 ms, then returns to
 * full size over 50 ms. Attaching hooks the TapGestureRecognizers already on the view and watches
 * the gesture collection, so recognizers added or removed later are hooked or unhooked too.
 * Detaching reverses both steps.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace RenveLix.Resources
{
    /// <summary>
    /// A press effect: when one of the view's taps fires, the view shrinks a little and springs back.
    /// </summary>
    public class CustomButtonBehavior : Behavior<View>
    {
        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            Hook(bindable.GestureRecognizers.ToList(), true);
            ((INotifyCollectionChanged)bindable.GestureRecognizers).CollectionChanged += GesturesChanged;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            ((INotifyCollectionChanged)bindable.GestureRecognizers).CollectionChanged -= GesturesChanged;
            Hook(bindable.GestureRecognizers.ToList(), false);
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// On a Reset notification OldItems and NewItems are null, and Hook ignores a null list, so
        /// a reset hooks and unhooks nothing.
        /// </summary>
        private void GesturesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Hook(e.OldItems, false);
            Hook(e.NewItems, true);
        }

        private void Hook(IList gestures, bool add)
        {
            foreach (var tap in gestures?.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>())
            {
                // Removing the handler first keeps it to one subscription when the same recognizer
                // is hooked twice, for example at attach time and again from a collection event.
                tap.Tapped -= Pressed;
                if (add)
                    tap.Tapped += Pressed;
            }
        }

        private async void Pressed(object sender, EventArgs e)
        {
            var view = (View)sender;
            await view.ScaleTo(0.95, 50, Easing.CubicOut);
            await view.ScaleTo(1, 50, Easing.CubicIn);
        }
    }
}
