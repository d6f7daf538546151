/*
 * Reports touch-down and single-tap-up to the one delegate given at construction, wrapping each in
 * a TapEventArgs that carries the action.
 */
using Android.Views;
using System;

namespace Bravodex.Classes {
    public class TapEventArgs : EventArgs {

        public TapEventAction Action;
    }

    public class TapGestureDetector : GestureDetector.SimpleOnGestureListener {
        private TapEventDelegate _handler;

        public TapGestureDetector(TapEventDelegate handler) {
            _handler = handler;
        }

        /// <summary>
        /// Returning true from OnDown lets the GestureDetector keep tracking the gesture, so later
        /// callbacks such as OnSingleTapUp can fire.
        /// </summary>
        public override bool OnDown(MotionEvent e) {
            TapEventArgs args = new TapEventArgs();
            args.Action = TapEventAction.Down;
            // With a null handler the event is dropped.
            _handler?.Invoke(args);
            return true;
        }

        public override bool OnSingleTapUp(MotionEvent e) {
            TapEventArgs args = new TapEventArgs();
            args.Action = TapEventAction.SingleTapUp;
            _handler?.Invoke(args);
            return true;
        }
    }
}
