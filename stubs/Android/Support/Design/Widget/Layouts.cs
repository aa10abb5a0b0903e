// Stands in for the design library's CoordinatorLayout (a plain container here) and TextInputLayout (a field's
// floating hint and error text).
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context)
		{
		}

		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context)
		{
		}

		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual string Error { get; set; }

		public virtual string Hint { get; set; }

		protected internal override void OnInflate(System.Collections.Generic.IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			// Only the layout's own android:hint is read here, while the design library would also
			// take over the hint of the child EditText.
			if (attributes.TryGetValue("android:hint", out string hint))
			{
				Hint = ResourceCatalog.ResolveText(hint);
			}
		}

		protected override string DescribeState()
		{
			return (Hint == null ? string.Empty : "hint \"" + Hint + "\"") + (string.IsNullOrEmpty(Error) ? string.Empty : " error \"" + Error + "\"");
		}
	}
}
