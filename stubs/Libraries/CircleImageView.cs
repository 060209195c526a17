// Stand-in for the CircleImageView binding (DE.Hdodenhof.CircleImageView): an image view drawn as a circle;
// on the host it is an ImageView.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace DE.Hdodenhof.CircleImageView
{
	public class CircleImageView : ImageView
	{
		public CircleImageView(Context context) : base(context) { }
		public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}
