// Stands in for Android.Text: input types and key listeners of an EditText.
using Android.Runtime;

namespace Android.Text
{
	[System.Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		TextVariationPassword = 128
	}
}

namespace Android.Text.Method
{
	public interface IKeyListener : IJavaObject
	{
	}

	public class DigitsKeyListener : Java.Lang.Object, IKeyListener
	{
		private DigitsKeyListener(string accepted)
		{
			Accepted = accepted;
		}

		public string Accepted { get; }

		public static DigitsKeyListener GetInstance(string accepted)
		{
			return new DigitsKeyListener(accepted);
		}
	}
}
