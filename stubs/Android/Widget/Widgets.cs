// Stands in for Android.Widget: text views, buttons and check boxes that keep their text and state, image views
// that keep what was set on them, progress and seek bars, the layout containers with their LayoutParams,
// ArrayAdapter, Toast (shown as the host's message) and PopupWindow (shown as the host's popup window).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		private string text = string.Empty;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string Text
		{
			get => text;
			set
			{
				int lengthBefore = text.Length;
				text = value ?? string.Empty;
				OnTextChanged(new Java.Lang.String(text), 0, lengthBefore, text.Length);
			}
		}

		protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
		}

		public string Hint { get; set; }

		// The error shown on the field (SetError), null when none.
		public string Error { get; private set; }

		public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;

		public virtual IKeyListener KeyListener { get; set; }

		/// <summary>
		/// The default is fixed black in this stub, where Android takes the default text color from
		/// the theme.
		/// </summary>
		public Color TextColor { get; private set; } = Color.Black;

		public void SetText(string text)
		{
			Text = text;
		}

		/// <summary>
		/// The icon argument is ignored in this stub, unlike Android, which draws it beside the
		/// error text.
		/// </summary>
		public void SetError(string error, Drawable icon)
		{
			Error = error;
		}

		public virtual void SetTextColor(Color color)
		{
			TextColor = color;
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("android:text", out string value))
			{
				Text = ResourceCatalog.ResolveText(value);
			}
			if (attributes.TryGetValue("android:hint", out string hint))
			{
				Hint = ResourceCatalog.ResolveText(hint);
			}
			if (attributes.TryGetValue("android:inputType", out string inputType))
			{
				// Only "number" and "Password" are read, so other variations are dropped, and
				// "numberPassword" gets the text password flag rather than Android's number
				// password variation.
				InputType = inputType.Contains("number") ? InputTypes.ClassNumber : InputTypes.ClassText;
				if (inputType.Contains("Password"))
				{
					InputType |= InputTypes.TextVariationPassword;
				}
			}
		}

		protected override string DescribeState()
		{
			string state = "\"" + Text + "\"";
			if (Text.Length == 0 && !string.IsNullOrEmpty(Hint))
			{
				state += " hint=\"" + Hint + "\"";
			}
			if (Error != null)
			{
				state += " error=\"" + Error + "\"";
			}
			return state;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}
	}

	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context context) : base(context)
		{
		}

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool Checked { get; set; }

		public virtual void Toggle()
		{
			Checked = !Checked;
		}

		// As on a phone, a tap toggles the box before the click listeners run.
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("android:checked", out string value))
			{
				Checked = value == "true";
			}
		}

		protected override string DescribeState()
		{
			return (Checked ? "[x] " : "[ ] ") + base.DescribeState();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Drawable Drawable { get; private set; }

		// The resource last set with SetImageResource (0 when a drawable or bitmap was set).
		public int ImageResourceId { get; private set; }

		public virtual void SetImageResource(int resId)
		{
			ImageResourceId = resId;
			Drawable = resId == 0 ? null : Drawable.FromResource(resId);
		}

		public virtual void SetImageDrawable(Drawable drawable)
		{
			ImageResourceId = 0;
			Drawable = drawable;
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("android:src", out string source) || attributes.TryGetValue("app:srcCompat", out source))
			{
				int resource = ResourceCatalog.ResolveReference(source);
				if (resource != 0)
				{
					SetImageResource(resource);
				}
			}
		}

		protected override string DescribeState()
		{
			if (ImageResourceId != 0)
			{
				return "image=@" + (ResourceCatalog.GetName("Drawable", ImageResourceId) ?? ResourceCatalog.GetName("Mipmap", ImageResourceId) ?? ImageResourceId.ToString());
			}
			if (Drawable is BitmapDrawable bitmap)
			{
				return "image=" + (bitmap.Bitmap == null ? "none" : bitmap.Bitmap.Bytes.Length + " bytes");
			}
			return Drawable == null ? null : "image=" + Drawable.GetType().Name;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Clickable = true;
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}
	}

	public class ProgressBar : View
	{
		private int progress;

		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool Indeterminate { get; set; }

		/// <summary>
		/// Lowering Max here leaves a larger progress as it is, unlike Android's setMax, which
		/// pulls progress down to the new maximum.
		/// </summary>
		public virtual int Max { get; set; } = 100;

		public virtual int Progress
		{
			get => progress;
			set => SetProgressInternal(value, false);
		}

		internal void SetProgressInternal(int value, bool fromUser)
		{
			int clamped = Math.Max(0, Math.Min(Max, value));
			if (clamped != progress)
			{
				progress = clamped;
				OnProgressRefresh(fromUser);
			}
		}

		internal virtual void OnProgressRefresh(bool fromUser)
		{
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("android:max", out string max))
			{
				Max = int.Parse(max);
			}
			if (attributes.TryGetValue("android:progress", out string value))
			{
				// The layout value is stored without clamping to 0..Max and without a change
				// callback, unlike Android, which clamps it.
				progress = int.Parse(value);
			}
			if (attributes.TryGetValue("android:indeterminate", out string indeterminate))
			{
				Indeterminate = indeterminate == "true";
			}
		}

		protected override string DescribeState()
		{
			return Indeterminate ? null : Progress + "/" + Max;
		}
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context)
		{
		}

		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class SeekBar : AbsSeekBar
	{
		private IOnSeekBarChangeListener listener;

		public SeekBar(Context context) : base(context)
		{
		}

		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l)
		{
			listener = l;
		}

		// The user drags the thumb to a value: start tracking, progress changed (from user), stop tracking.
		public void SlideTo(int value)
		{
			AndroidHost.Dispatch(() =>
			{
				listener?.OnStartTrackingTouch(this);
				SetProgressInternal(value, true);
				listener?.OnStopTrackingTouch(this);
			});
		}

		internal override void OnProgressRefresh(bool fromUser)
		{
			listener?.OnProgressChanged(this, Progress, fromUser);
		}

		public interface IOnSeekBarChangeListener : IJavaObject
		{
			void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);

			void OnStartTrackingTouch(SeekBar seekBar);

			void OnStopTrackingTouch(SeekBar seekBar);
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Orientation Orientation { get; set; }

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("android:orientation", out string orientation))
			{
				Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			}
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public enum LayoutRules
	{
		CenterInParent = 13
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public IDictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

			public virtual void AddRule(LayoutRules verb)
			{
				Rules[verb] = -1;
			}
		}
	}

	public interface IListAdapter : IJavaObject
	{
		int Count { get; }

		Java.Lang.Object GetItem(int position);

		View GetView(int position, View convertView, ViewGroup parent);
	}

	public class ArrayAdapter : Java.Lang.Object, IListAdapter
	{
		private readonly Context context;
		private readonly IList objects;

		public ArrayAdapter(Context context, int textViewResourceId, IList objects)
		{
			this.context = context;
			this.objects = objects;
			TextViewResourceId = textViewResourceId;
		}

		public int TextViewResourceId { get; }

		public int Count => objects.Count;

		// Each item shows as its ToString(), as ArrayAdapter does.
		public Java.Lang.Object GetItem(int position)
		{
			return new Java.Lang.String(objects[position]?.ToString());
		}

		public View GetView(int position, View convertView, ViewGroup parent)
		{
			// The resource id is not inflated in this stub; a plain TextView is made, where
			// Android inflates that layout for each row.
			TextView view = convertView as TextView ?? new TextView(context);
			view.Text = objects[position]?.ToString();
			return view;
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		private HostMessage message;

		private Toast(string text, ToastLength duration)
		{
			Text = text;
			Duration = duration;
		}

		public string Text { get; }

		public ToastLength Duration { get; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(text, duration);
		}

		public virtual void Show()
		{
			// Duration is not passed to the host, so the toast does not hide itself after a short
			// or long time as it does on Android.
			message = AndroidHost.ShowMessage("toast", Text, null, null);
		}

		public virtual void Cancel()
		{
			if (message != null)
			{
				AndroidHost.DismissMessage(message);
			}
		}
	}

	public class PopupWindow : Java.Lang.Object
	{
		public PopupWindow(View contentView, int width, int height, bool focusable)
		{
			ContentView = contentView;
			Focusable = focusable;
			// The size is put on the content view's layout parameters and a null view throws here,
			// whereas Android keeps the size on the window and accepts a null content view.
			contentView.LayoutParameters = new ViewGroup.LayoutParams(width, height);
		}

		public View ContentView { get; }

		public bool Focusable { get; set; }

		public View Anchor { get; private set; }

		public bool IsShowing { get; private set; }

		/// <summary>
		/// Android returns at once when the window is already showing, but this stub records the
		/// new anchor and shows it again.
		/// </summary>
		public virtual void ShowAsDropDown(View anchor)
		{
			Anchor = anchor;
			IsShowing = true;
			AndroidHost.ShowPopupWindow(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
			{
				return;
			}
			IsShowing = false;
			AndroidHost.DismissPopupWindow(this);
		}
	}
}
