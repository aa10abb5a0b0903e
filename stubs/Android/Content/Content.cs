// Stands in for Android.Content: Context and its wrappers, Intent with its extras and flags, dialog interfaces, clip data.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public virtual Resources Resources => Resources.Current;

		/// <summary>
		/// With no application running, this stub returns the context itself, where a phone always
		/// returns the application's context.
		/// </summary>
		public virtual Context ApplicationContext => (Context)AndroidHost.Application ?? this;

		public virtual PackageManager PackageManager => PackageManager.Current;

		public virtual void StartActivity(Intent intent)
		{
			AndroidHost.StartActivity(intent, this as Activity, -1, null);
		}
	}

	public class ContextWrapper : Context
	{
		protected ContextWrapper()
		{
		}

		protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		/// <summary>
		/// The package context is ignored and only the class is kept, whereas Android builds a
		/// ComponentName from the context's package and the class.
		/// </summary>
		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; set; }

		// The activity class this intent names (null for an intent meant for another app).
		public Type Component { get; set; }

		public ActivityFlags Flags { get; set; }

		public Android.Net.Uri Data { get; private set; }

		public Bundle Extras { get; } = new Bundle();

		public virtual Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public virtual Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public virtual Intent PutExtra(string name, string value)
		{
			Extras.Put(name, value);
			return this;
		}

		public virtual Intent PutExtra(string name, int value)
		{
			Extras.Put(name, value);
			return this;
		}

		public virtual Intent PutExtra(string name, string[] value)
		{
			Extras.Put(name, value);
			return this;
		}

		public virtual Intent PutStringArrayListExtra(string name, IList<string> value)
		{
			Extras.Put(name, value == null ? null : new List<string>(value));
			return this;
		}

		public virtual string GetStringExtra(string name)
		{
			return Extras.GetString(name);
		}

		public virtual int GetIntExtra(string name, int defaultValue)
		{
			return Extras.GetInt(name, defaultValue);
		}

		public virtual IList<string> GetStringArrayListExtra(string name)
		{
			object value = Extras.Get(name);
			// This stub also turns a string[] extra into a list. Android's getStringArrayListExtra
			// returns null when the extra was stored as an array.
			return value as IList<string> ?? (value as string[])?.ToList();
		}

		// Every intent resolves: the stand-in phone has a mail client, a browser and a speech recogniser.
		public virtual ComponentName ResolveActivity(PackageManager pm)
		{
			return new ComponentName("android", Component?.FullName ?? Action ?? string.Empty);
		}

		public override string ToString()
		{
			string target = Component != null ? Component.Name : Action;
			string data = Data != null ? " " + Data : string.Empty;
			return "Intent { " + target + data + (Extras.Size() > 0 ? " " + Extras : string.Empty) + " }";
		}
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public string PackageName { get; }

		public string ClassName { get; }
	}

	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
		void Cancel();

		void Dismiss();
	}

	public enum DialogButtonType
	{
		Neutral = -3,
		Negative = -2,
		Positive = -1
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class ClipData : Java.Lang.Object
	{
		public ClipData(ClipDescription description, Item item)
		{
			Description = description;
			items.Add(item);
		}

		private readonly List<Item> items = new List<Item>();

		public ClipDescription Description { get; }

		public int ItemCount => items.Count;

		public static ClipData NewPlainText(string label, string text)
		{
			return new ClipData(new ClipDescription(label), new Item(text));
		}

		public virtual Item GetItemAt(int index)
		{
			return items[index];
		}

		public class Item : Java.Lang.Object
		{
			public Item(string text)
			{
				Text = text;
			}

			public virtual string Text { get; }
		}
	}

	public class ClipDescription : Java.Lang.Object
	{
		public ClipDescription(string label)
		{
			Label = label;
		}

		public virtual string Label { get; }
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}

	public class PackageManager : Java.Lang.Object
	{
		public static PackageManager Current { get; } = new PackageManager();
	}
}
