// Stands in for Android.Speech: the speech recogniser's intent constants (the host answers its requests), and
// TextToSpeech, which records what it is asked to say.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Speech
{
	public class RecognizerIntent : Java.Lang.Object
	{
		public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
		public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
		public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
		public const string ExtraPrompt = "android.speech.extra.PROMPT";
		public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
		public const string ExtraResults = "android.speech.extra.RESULTS";
		public const string LanguageModelFreeForm = "free_form";
	}
}

namespace Android.Speech.Tts
{
	public enum OperationResult
	{
		Error = -1,
		Success = 0
	}

	public enum QueueMode
	{
		Flush = 0,
		Add = 1
	}

	// Ready at once (OnInit(Success) is posted to the UI thread); Speak records the text with the host.
	public class TextToSpeech : Java.Lang.Object
	{
		public TextToSpeech(Context context, IOnInitListener listener)
		{
			AndroidHost.Post(() => listener?.OnInit(OperationResult.Success));
		}

		public List<string> SpokenTexts { get; } = new List<string>();

		public virtual OperationResult Speak(string text, QueueMode queueMode, Bundle parameters, string utteranceId)
		{
			SpokenTexts.Add(text);
			AndroidHost.Speak(text);
			return OperationResult.Success;
		}

		public virtual OperationResult Stop()
		{
			return OperationResult.Success;
		}

		public virtual void Shutdown()
		{
		}

		public interface IOnInitListener : IJavaObject
		{
			void OnInit(OperationResult status);
		}
	}
}
