// Stands in for the support library's FragmentStatePagerAdapter: a PagerAdapter whose pages are fragments (GetItem).
namespace Android.Support.V4.App
{
	public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		protected FragmentStatePagerAdapter(FragmentManager fm)
		{
			FragmentManager = fm;
		}

		internal FragmentManager FragmentManager { get; }

		public abstract Fragment GetItem(int position);
	}
}
