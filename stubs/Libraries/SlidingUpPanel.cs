// Stand-in for the SlidingUpPanel binding (Com.Sothree.Slidinguppanel): a layout whose second child is a
// panel that slides up over the first; the app only listens to its state and turns dragging off.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Com.Sothree.Slidinguppanel
{
	public class SlidingUpPanelLayout : ViewGroup
	{
		public enum PanelState { Expanded, Collapsed, Anchored, Hidden, Dragging }

		public SlidingUpPanelLayout(Context context) : base(context) { }
		public SlidingUpPanelLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool TouchEnabled { get; set; } = true;
		public event EventHandler<PanelStateChangedEventArgs> PanelStateChanged;

		public class PanelStateChangedEventArgs : EventArgs
		{
			public PanelStateChangedEventArgs(View panel, PanelState previousState, PanelState newState) { Panel = panel; PreviousState = previousState; NewState = newState; }
			public View Panel { get; }
			public PanelState PreviousState { get; }
			public PanelState NewState { get; }
		}
	}
}
