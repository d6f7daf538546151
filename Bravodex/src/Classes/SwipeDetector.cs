/*
 * Turns Android gesture callbacks into C# events. Confirmed single taps are passed on with their
 * MotionEvent, and flings are sorted into left or right swipes by comparing start and end X.
 * Subscribers attach to the public delegate fields, and an instance only receives callbacks once
 * it is given to a GestureDetector.
 */
using Android.Views;
using System;

namespace Bravodex.Classes {
    public class SwipeDetector : GestureDetector.SimpleOnGestureListener {

        public EventHandler<MotionEvent> OnSingleTapEvent;

        public EventHandler OnSwipeLeft;
        public EventHandler OnSwipeRight;

        View parentView;

        public SwipeDetector(View view) : base() {
            parentView = view;
        }

        public override bool OnSingleTapConfirmed(MotionEvent e) {
            OnSingleTapEvent?.Invoke(this, e);

            return true;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) {
            if (e1 != null && e2 != null) {
                // Only horizontal position matters, so a mostly vertical fling still counts as a
                // swipe.
                if (e1.GetX() < e2.GetX()) {
                    OnSwipeRight?.Invoke(this, new EventArgs());
                    return true;
                }
                if (e1.GetX() > e2.GetX()) {
                    OnSwipeLeft?.Invoke(this, new EventArgs());
                    return true;
                }
            }
            // Reached when either event is null or both X values are equal; the base listener
            // returns false.
            return base.OnFling(e1, e2, velocityX, velocityY);
        }
    }
}
