// Stands in for the support ConstraintLayout: a container whose children carry ConstraintLayout.LayoutParams
// (sizes and margins; constraints are not solved, nothing is drawn).
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.Constraints
{
	public class ConstraintLayout : ViewGroup
	{
		public ConstraintLayout(Context context) : base(context)
		{
		}

		public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}
}
