// Stands in for Android.Speech: the speech recogniser's intent constants (AndroidHost answers its requests), and the
// TextToSpeech init listener the app implements (the app never creates a TextToSpeech, so nothing more is declared).
using Android.Runtime;

namespace Android.Speech
{
	public class RecognizerIntent : Java.Lang.Object
	{
		public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
		public const string ExtraResults = "android.speech.extra.RESULTS";
	}
}

namespace Android.Speech.Tts
{
	public enum OperationResult
	{
		Error = -1,
		Success = 0
	}

	public class TextToSpeech : Java.Lang.Object
	{
		public interface IOnInitListener : IJavaObject
		{
			void OnInit(OperationResult status);
		}
	}
}
