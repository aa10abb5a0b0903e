// Stands in for Android's resource table: maps the app's generated Resource constants to the XML files under
// Resources/ (layout, menu, values, drawable) and back, the way aapt and the framework do on a phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.App
{
	public static class ResourceCatalog
	{
		private static readonly object gate = new object();
		private static readonly Dictionary<string, Dictionary<string, int>> idsByKind = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, Dictionary<int, string>> namesByKind = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, string> values;
		private static Type resourceType;
		private static int nextGeneratedId = 0x7f7f0000;
		private static string directory;

		// Folder holding layout/, menu/, values/, drawable/ (default: Resources beside the running program).
		public static string Directory
		{
			get => directory ?? Path.Combine(AppContext.BaseDirectory, "Resources");
			set
			{
				lock (gate)
				{
					directory = value;
					values = null;
				}
			}
		}

		// The app's generated Resource class (found by reflection when not registered).
		public static Type ResourceType
		{
			get
			{
				lock (gate)
				{
					if (resourceType == null)
					{
						Register(FindResourceType());
					}
					return resourceType;
				}
			}
		}

		public static void Register(Type resource)
		{
			lock (gate)
			{
				if (resource == null || resource == resourceType)
				{
					return;
				}
				resourceType = resource;
				foreach (Type kind in resource.GetNestedTypes())
				{
					foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
					{
						if (field.FieldType == typeof(int))
						{
							Add(kind.Name, field.Name, (int)field.GetValue(null));
						}
					}
				}
			}
		}

		public static void RegisterAssembly(Assembly assembly)
		{
			Type found = ResourceTypeIn(assembly);
			if (found != null)
			{
				Register(found);
			}
		}

		private static Type FindResourceType()
		{
			List<Assembly> candidates = new List<Assembly>();
			if (Assembly.GetEntryAssembly() != null)
			{
				candidates.Add(Assembly.GetEntryAssembly());
			}
			candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
			foreach (Assembly assembly in candidates)
			{
				Type found = ResourceTypeIn(assembly);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static Type ResourceTypeIn(Assembly assembly)
		{
			if (assembly == typeof(ResourceCatalog).Assembly || assembly.IsDynamic)
			{
				return null;
			}
			string name = assembly.GetName().Name ?? string.Empty;
			if (name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(type => type != null).ToArray();
			}
			return types.FirstOrDefault(type => type.Name == "Resource" && type.GetNestedType("Layout") != null && type.GetNestedType("Id") != null);
		}

		private static void Add(string kind, string name, int id)
		{
			if (!idsByKind.TryGetValue(kind, out Dictionary<string, int> ids))
			{
				ids = idsByKind[kind] = new Dictionary<string, int>();
				namesByKind[kind] = new Dictionary<int, string>();
			}
			ids[name] = id;
			namesByKind[kind][id] = name;
		}

		// The constant for a resource name, e.g. ("Id", "login_button"); an @+id unknown to the Resource class gets a fresh id.
		public static int GetId(string kind, string name)
		{
			Type ensureLoaded = ResourceType;
			lock (gate)
			{
				if (idsByKind.TryGetValue(kind, out Dictionary<string, int> ids) && ids.TryGetValue(name, out int id))
				{
					return id;
				}
				id = nextGeneratedId++;
				Add(kind, name, id);
				return id;
			}
		}

		public static string GetName(string kind, int id)
		{
			Type ensureLoaded = ResourceType;
			lock (gate)
			{
				if (namesByKind.TryGetValue(kind, out Dictionary<int, string> names) && names.TryGetValue(id, out string name))
				{
					return name;
				}
			}
			if (kind == "Id" && id == Android.Resource.Id.Home)
			{
				return "home";
			}
			return null;
		}

		public static string IdName(int id)
		{
			return GetName("Id", id);
		}

		public static string LayoutPath(int layoutId)
		{
			return FilePath("layout", "Layout", layoutId);
		}

		public static string MenuPath(int menuId)
		{
			return FilePath("menu", "Menu", menuId);
		}

		private static string FilePath(string folder, string kind, int id)
		{
			string name = GetName(kind, id);
			if (name == null)
			{
				throw new Resources.NotFoundException(kind + " resource 0x" + id.ToString("x8") + " is not in the app's Resource class");
			}
			string path = Path.Combine(Directory, folder, name + ".xml");
			if (!File.Exists(path))
			{
				throw new Resources.NotFoundException(kind + " resource '" + name + "' has no file " + path);
			}
			return path;
		}

		// Reads Resources/values/*.xml: "string/app_name", "dimen/x", "integer/x", "color/x", "bool/x".
		public static string GetValue(string type, string name)
		{
			lock (gate)
			{
				if (values == null)
				{
					values = LoadValues();
				}
				return values.TryGetValue(type + "/" + name, out string value) ? value : null;
			}
		}

		private static Dictionary<string, string> LoadValues()
		{
			Dictionary<string, string> loaded = new Dictionary<string, string>();
			// Only the unqualified values folder is read, so every string has a single value;
			// Android also chooses among qualified folders such as values-fr by the device
			// configuration.
			string folder = Path.Combine(Directory, "values");
			if (!System.IO.Directory.Exists(folder))
			{
				return loaded;
			}
			foreach (string file in System.IO.Directory.GetFiles(folder, "*.xml"))
			{
				foreach (XElement element in XDocument.Load(file).Root.Elements())
				{
					string name = (string)element.Attribute("name");
					if (name == null)
					{
						continue;
					}
					string type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
					loaded[type + "/" + name] = element.Value.Trim();
				}
			}
			return loaded;
		}

		// Turns an attribute value into text: "@string/x" is looked up, a literal is unescaped.
		public static string ResolveText(string attribute)
		{
			if (attribute == null)
			{
				return null;
			}
			if (attribute.StartsWith("@string/", StringComparison.Ordinal))
			{
				return Unescape(GetValue("string", attribute.Substring(8)) ?? attribute);
			}
			if (attribute.StartsWith("@android:string/", StringComparison.Ordinal))
			{
				// This gives the bare name after the prefix: "@android:string/ok" yields "ok".
				// Android returns the framework's localized text for that string.
				return attribute.Substring(16);
			}
			return Unescape(attribute);
		}

		private static string Unescape(string text)
		{
			return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
		}

		// "@+id/x", "@id/x", "@layout/x", "@menu/x", "@drawable/x", "@android:id/home" to the int constant; 0 when not a reference.
		public static int ResolveReference(string attribute)
		{
			if (string.IsNullOrEmpty(attribute) || attribute[0] != '@')
			{
				return 0;
			}
			string body = attribute.Substring(1).TrimStart('+');
			int slash = body.IndexOf('/');
			if (slash < 0)
			{
				return 0;
			}
			string type = body.Substring(0, slash);
			string name = body.Substring(slash + 1);
			if (type == "android:id" && name == "home")
			{
				return Android.Resource.Id.Home;
			}
			if (type.StartsWith("android:", StringComparison.Ordinal))
			{
				return 0;
			}
			return GetId(KindOf(type), name);
		}

		private static string KindOf(string type)
		{
			switch (type)
			{
				case "id": return "Id";
				case "layout": return "Layout";
				case "menu": return "Menu";
				case "drawable": return "Drawable";
				case "mipmap": return "Mipmap";
				case "color": return "Color";
				case "dimen": return "Dimension";
				case "integer": return "Integer";
				case "string": return "String";
				case "style": return "Style";
				case "anim": return "Animation";
				case "animator": return "Animator";
				case "bool": return "Boolean";
				case "array": return "Array";
				default: return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(type);
			}
		}

		// A dimension ("16dp", "12sp", "3px", "@dimen/x") in pixels.
		public static float ResolveDimension(string attribute)
		{
			if (string.IsNullOrEmpty(attribute))
			{
				return 0;
			}
			if (attribute.StartsWith("@dimen/", StringComparison.Ordinal))
			{
				return ResolveDimension(GetValue("dimen", attribute.Substring(7)));
			}
			float density = Android.Util.DisplayMetrics.Screen.Density;
			// Here sp and pt are both scaled by density alone; at density 2, "12sp" gives 24. The
			// units in and mm are not recognized: they reach the plain-number parse and give 0.
			// Android scales sp by the font-scaled density and converts pt, in and mm by the
			// screen's dpi.
			string[] units = { "dip", "dp", "sp", "px", "pt" };
			foreach (string unit in units)
			{
				if (attribute.EndsWith(unit, StringComparison.Ordinal))
				{
					float number = float.Parse(attribute.Substring(0, attribute.Length - unit.Length), CultureInfo.InvariantCulture);
					return unit == "px" ? number : number * density;
				}
			}
			return float.TryParse(attribute, NumberStyles.Float, CultureInfo.InvariantCulture, out float plain) ? plain : 0;
		}
	}
}
