// Stands in for Android.Net.Uri: a parsed URI string (mailto:, http:, ...).
namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString)
		{
			return new StringUri(uriString);
		}

		public abstract string Scheme { get; }

		private sealed class StringUri : Uri
		{
			private readonly string text;

			public StringUri(string text)
			{
				// A null string becomes empty here; Android's Uri.Parse throws on null.
				this.text = text ?? string.Empty;
			}

			public override string Scheme
			{
				get
				{
					int colon = text.IndexOf(':');
					return colon < 0 ? null : text.Substring(0, colon);
				}
			}

			public override string ToString()
			{
				return text;
			}
		}
	}
}
