using System;

namespace driver.v2.Droid.CustomViews
{
    /// <summary>
    /// Swipe handling for a row; the trip screens keep a GestureListener to react to a swipe to
    /// the right.
    /// </summary>
    public class ListViewSwipeItem
    {
        public class GestureListener
        {
            public event Action RightEvent;
        }
    }
}
