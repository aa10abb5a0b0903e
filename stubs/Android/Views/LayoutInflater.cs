// Stands in for Android.Views.LayoutInflater: builds the view tree from the app's Resources/layout/<name>.xml
// (tag to view class, attributes handed to View.OnInflate, <include> and <merge> handled as the framework does).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		private static readonly Dictionary<string, Type> typesByTag = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		private static readonly object typesGate = new object();
		private static Dictionary<string, Type> viewTypesByFullName;
		private static int indexedAssemblyCount;

		public LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public static LayoutInflater FromContext(Context context)
		{
			return From(context);
		}

		public virtual View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		// Returns the root of the inflated layout, or root itself when the layout was attached to it.
		public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			XElement element = XDocument.Load(ResourceCatalog.LayoutPath(resource)).Root;
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
				{
					throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				}
				InflateChildren(element, root);
				return root;
			}
			View view = CreateView(element, root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private View CreateView(XElement element, ViewGroup parent)
		{
			string tag = element.Name.LocalName;
			if (tag == "view")
			{
				tag = (string)element.Attribute("class") ?? tag;
			}
			Dictionary<string, string> attributes = ReadAttributes(element);
			// An unknown tag becomes a FrameLayout (when it has children) or a plain View in this
			// stub, whereas Android's LayoutInflater throws InflateException for a class it cannot
			// load.
			Type type = ResolveViewType(tag) ?? (element.HasElements ? typeof(Android.Widget.FrameLayout) : typeof(View));
			View view = Construct(type, Context, attributes);
			if (parent != null)
			{
				view.LayoutParameters = ReadLayoutParams(parent, attributes);
			}
			view.OnInflate(attributes);
			if (view is ViewGroup group)
			{
				InflateChildren(element, group);
			}
			view.OnFinishInflate();
			return view;
		}

		private void InflateChildren(XElement element, ViewGroup parent)
		{
			foreach (XElement child in element.Elements())
			{
				string tag = child.Name.LocalName;
				// This stub skips these two elements, whereas Android's inflater makes the parent
				// request focus for requestFocus and stores the value of a tag element on the
				// parent.
				if (tag == "requestFocus" || tag == "tag")
				{
					continue;
				}
				if (tag == "include")
				{
					Include(child, parent);
					continue;
				}
				parent.AddView(CreateView(child, parent));
			}
		}

		// <include layout="@layout/x" android:id="..."/>: the included root joins the parent, taking the include's id.
		private void Include(XElement include, ViewGroup parent)
		{
			int layout = ResourceCatalog.ResolveReference((string)include.Attribute("layout"));
			Dictionary<string, string> attributes = ReadAttributes(include);
			int before = parent.ChildCount;
			View added = Inflate(layout, parent, true);
			if (added == parent && parent.ChildCount == before + 1)
			{
				View included = parent.GetChildAt(before);
				if (attributes.TryGetValue("android:id", out string id))
				{
					included.Id = ResourceCatalog.ResolveReference(id);
				}
				if (attributes.TryGetValue("android:visibility", out string visibility))
				{
					included.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
				}
				if (attributes.ContainsKey("android:layout_width") && attributes.ContainsKey("android:layout_height"))
				{
					included.LayoutParameters = ReadLayoutParams(parent, attributes);
				}
			}
		}

		private static Dictionary<string, string> ReadAttributes(XElement element)
		{
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			foreach (XAttribute attribute in element.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
				{
					continue;
				}
				attributes[PrefixOf(element, attribute.Name.Namespace) + attribute.Name.LocalName] = attribute.Value;
			}
			return attributes;
		}

		private static string PrefixOf(XElement element, XNamespace ns)
		{
			if (ns == XNamespace.None)
			{
				return string.Empty;
			}
			switch (ns.NamespaceName)
			{
				case "http://schemas.android.com/apk/res/android": return "android:";
				case "http://schemas.android.com/apk/res-auto": return "app:";
				case "http://schemas.android.com/tools": return "tools:";
				default:
					string prefix = element.GetPrefixOfNamespace(ns);
					return prefix == null ? string.Empty : prefix + ":";
			}
		}

		private static ViewGroup.LayoutParams ReadLayoutParams(ViewGroup parent, IDictionary<string, string> attributes)
		{
			ViewGroup.LayoutParams layout = parent.GenerateLayoutParams(ReadSize(attributes, "android:layout_width"), ReadSize(attributes, "android:layout_height"));
			if (layout is ViewGroup.MarginLayoutParams margins)
			{
				int all = ReadPixels(attributes, "android:layout_margin", 0);
				int horizontal = ReadPixels(attributes, "android:layout_marginHorizontal", all);
				int vertical = ReadPixels(attributes, "android:layout_marginVertical", all);
				margins.SetMargins(
					ReadPixels(attributes, "android:layout_marginLeft", ReadPixels(attributes, "android:layout_marginStart", horizontal)),
					ReadPixels(attributes, "android:layout_marginTop", vertical),
					ReadPixels(attributes, "android:layout_marginRight", ReadPixels(attributes, "android:layout_marginEnd", horizontal)),
					ReadPixels(attributes, "android:layout_marginBottom", vertical));
			}
			return layout;
		}

		private static int ReadSize(IDictionary<string, string> attributes, string name)
		{
			if (!attributes.TryGetValue(name, out string value))
			{
				// A missing layout size becomes wrap_content in this stub, whereas Android throws
				// when layout_width or layout_height is absent.
				return ViewGroup.LayoutParams.WrapContent;
			}
			switch (value)
			{
				case "match_parent":
				case "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
				default:
					return (int)Math.Round(ResourceCatalog.ResolveDimension(value));
			}
		}

		private static int ReadPixels(IDictionary<string, string> attributes, string name, int defaultValue)
		{
			return attributes.TryGetValue(name, out string value) ? (int)Math.Round(ResourceCatalog.ResolveDimension(value)) : defaultValue;
		}

		// Creates a view from a class name as written in XML (menu actionViewClass, layout tags).
		public static View CreateViewOfClass(string className, Context context)
		{
			Type type = ResolveViewType(className) ?? throw new InvalidOperationException("No view class named " + className);
			View view = Construct(type, context, new Dictionary<string, string>());
			view.OnInflate(new Dictionary<string, string>());
			view.OnFinishInflate();
			return view;
		}

		private static View Construct(Type type, Context context, IDictionary<string, string> attributes)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			// This stub prefers the (Context) constructor, so the attributes reach such a view
			// only through OnInflate, whereas Android's inflater calls only the (Context,
			// IAttributeSet) constructor.
			ConstructorInfo withContext = type.GetConstructor(flags, null, new[] { typeof(Context) }, null);
			try
			{
				if (withContext != null)
				{
					return (View)withContext.Invoke(new object[] { context });
				}
				ConstructorInfo withAttributes = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
				if (withAttributes != null)
				{
					return (View)withAttributes.Invoke(new object[] { context, new AttributeSet(attributes) });
				}
			}
			catch (TargetInvocationException e)
			{
				throw new InflateException("Error inflating class " + type.FullName, e.InnerException);
			}
			throw new InflateException("Class " + type.FullName + " has no (Context) or (Context, IAttributeSet) constructor");
		}

		// A plain tag (TextView) is Android.Widget.X or Android.Views.X; a dotted tag names the class, matched ignoring case.
		public static Type ResolveViewType(string tag)
		{
			lock (typesGate)
			{
				if (typesByTag.TryGetValue(tag, out Type cached))
				{
					return cached;
				}
				Type found;
				if (tag.Contains('.'))
				{
					found = FindViewType(tag) ?? FindViewType(tag.Replace("android.support.constraint.", "Android.Support.Constraints."));
				}
				else
				{
					// This stub tries only these two namespaces for a plain tag and ignores case,
					// so differently cased tags still resolve, whereas Android also tries
					// android.webkit. and android.app. and matches class names case-sensitively.
					found = FindViewType("Android.Widget." + tag) ?? FindViewType("Android.Views." + tag);
				}
				if (found != null)
				{
					typesByTag[tag] = found;
				}
				return found;
			}
		}

		private static Type FindViewType(string fullName)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (viewTypesByFullName == null || assemblies.Length != indexedAssemblyCount)
			{
				viewTypesByFullName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
				indexedAssemblyCount = assemblies.Length;
				foreach (Assembly assembly in assemblies.Where(assembly => !assembly.IsDynamic))
				{
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types.Where(type => type != null).ToArray();
					}
					foreach (Type type in types.Where(type => typeof(View).IsAssignableFrom(type) && !type.IsAbstract))
					{
						viewTypesByFullName[type.FullName.Replace('+', '.')] = type;
					}
				}
			}
			return viewTypesByFullName.TryGetValue(fullName, out Type found) ? found : null;
		}

		private sealed class AttributeSet : Java.Lang.Object, IAttributeSet
		{
			public AttributeSet(IDictionary<string, string> attributes)
			{
				Attributes = attributes;
			}

			public IDictionary<string, string> Attributes { get; }

			public int AttributeCount => Attributes.Count;
		}
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message)
		{
		}

		public InflateException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
