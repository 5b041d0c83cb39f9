// Stand-in device (not part of Android): what aapt's compiled resources give a device at run time. The app's
// embedded layout and menu XML become stand-in views and menu items; resource ids get their names back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// Turns the app's embedded layout and menu XML into views and menu items through reflection,
    /// and maps view ids to and from names taken from the framework's and the app's Resource.Id
    /// classes; the id tables and the table of view types are built on first use and cached in
    /// static fields.
    /// </summary>
    public static class Inflater
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly XNamespace auto = "http://schemas.android.com/apk/res-auto";
        private static readonly Dictionary<string, InputTypes> inputTypes = new Dictionary<string, InputTypes>
        {
            ["text"] = InputTypes.ClassText,
            ["number"] = InputTypes.ClassNumber,
            ["phone"] = InputTypes.ClassPhone,
            ["textPassword"] = InputTypes.ClassText | InputTypes.TextVariationPassword,
            ["textVisiblePassword"] = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword,
            ["numberPassword"] = InputTypes.ClassNumber | InputTypes.NumberVariationPassword
        };
        private static Dictionary<string, Type> views;
        private static Dictionary<int, string> names;
        private static Dictionary<string, int> ids;

        /// <summary>The name of view id <paramref name="id"/> ("-" for none), from the app's Resource.Id and the framework's ids.</summary>
        public static string IdName(int id)
        {
            Ids();
            return names.TryGetValue(id, out string name) ? name : id == -1 ? "-" : "0x" + id.ToString("x");
        }

        /// <summary>The id of a view id name, 0 for a name neither the app nor the framework has.</summary>
        public static int Id(string name)
        {
            Ids();
            return ids.TryGetValue(name, out int id) ? id : 0;
        }

        private static void Ids()
        {
            if (names != null)
                return;
            var n = new Dictionary<int, string>();
            var i = new Dictionary<string, int>();
            foreach (Type type in new[] { typeof(Resource.Id), AppResource("Id") })
                foreach (FieldInfo f in type?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                {
                    string name = type == typeof(Resource.Id) ? char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1) : f.Name;
                    n[(int)f.GetValue(null)] = name;
                    i[name] = (int)f.GetValue(null);
                }
            ids = i;
            names = n;
        }

        private static Type AppResource(string kind) =>
            PackageManager.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null)?.GetNestedType(kind);

        /// <summary>The name of resource <paramref name="id"/> of a kind, null if the app has none.</summary>
        public static string Name(int id, string kind)
        {
            try
            {
                return Resources.NameOf(id, kind);
            }
            catch (Resources.NotFoundException)
            {
                return null;
            }
        }

        private static XElement Load(string dir, int id)
        {
            string name = Resources.NameOf(id, dir);
            using (Stream s = PackageManager.App.GetManifestResourceStream("Resources/" + dir + "/" + name + ".xml"))
                return XDocument.Load(s).Root;
        }

        /// <summary>The views of layout <paramref name="resource"/>: the app's XML, or the framework's simple list items.</summary>
        public static View Inflate(LayoutInflater inflater, int resource, ViewGroup root)
        {
            // The root argument is ignored and the view is never attached to it, unlike Android's
            // inflate with a non-null root. Any framework layout other than simple_list_item_2
            // gives a lone TextView with id text1, where Android inflates that layout itself.
            if (resource == Resource.Layout.SimpleListItem2)
            {
                var two = new TwoLineListItem(inflater.Context);
                two.AddView(new TextView(inflater.Context) { Id = Resource.Id.Text1 });
                two.AddView(new TextView(inflater.Context) { Id = Resource.Id.Text2 });
                return two;
            }
            if (resource >> 24 == 1)
                return new TextView(inflater.Context) { Id = Resource.Id.Text1 };
            return Make(Load("layout", resource), inflater.Context);
        }

        /// <summary>
        /// Only id, visibility, enabled, text, hint, inputType and checked are applied here, while
        /// Android applies every attribute, layout parameters included; a view's own (Context,
        /// IAttributeSet) constructor still receives all of them.
        /// </summary>
        private static View Make(XElement e, Context context)
        {
            View view = Create(e.Name.LocalName, context, new Attributes(e));
            string v;
            if ((v = (string)e.Attribute(android + "id")) != null)
                view.Id = Id(v.Substring(v.IndexOf('/') + 1));
            if ((v = (string)e.Attribute(android + "visibility")) != null)
                view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if ((string)e.Attribute(android + "enabled") == "false")
                view.Enabled = false;
            if (view is TextView text)
            {
                text.Text = String((string)e.Attribute(android + "text"));
                text.Hint = String((string)e.Attribute(android + "hint"));
                if ((v = (string)e.Attribute(android + "inputType")) != null)
                    text.InputType = v.Split('|').Aggregate(InputTypes.Null, (all, t) => all | inputTypes[t]);
            }
            if (view is CompoundButton button && (string)e.Attribute(android + "checked") == "true")
                button.Checked = true;
            foreach (XElement child in e.Elements())
                ((ViewGroup)view).AddView(Make(child, context));
            return view;
        }

        private static string String(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            return Resources.System.GetString((int)AppResource("String").GetField(value.Substring(8)).GetValue(null));
        }

        /// <summary>Makes the view an element names: framework widgets by short name, the others by Java name.</summary>
        public static View Create(string name, Context context, IAttributeSet attrs)
        {
            if (views == null)
            {
                var all = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (Assembly a in new[] { typeof(View).Assembly, PackageManager.App }.Distinct())
                    foreach (Type t in a?.GetTypes() ?? new Type[0])
                        if (typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsNested && t.Namespace != null)
                        {
                            all[t.Namespace.ToLowerInvariant() + "." + t.Name] = t;
                            if (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")
                                all[t.Name] = t;
                            if (t.GetCustomAttribute<RegisterAttribute>() is RegisterAttribute r)
                                all[r.Name.Replace('/', '.')] = t;
                        }
                views = all;
            }
            if (!views.TryGetValue(name, out Type type))
                throw new Java.Lang.RuntimeException("android.view.InflateException: Binary XML file: Error inflating class " + name);
            ConstructorInfo withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                return (View)(withAttrs != null ? withAttrs.Invoke(new object[] { context, attrs }) : Activator.CreateInstance(type, context));
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }

        /// <summary>Adds the items of menu XML <paramref name="menuRes"/>; an actionViewClass becomes the item's action view.</summary>
        public static void ReadMenu(int menuRes, IMenu menu)
        {
            // Only top-level item elements are read, each added with group and order 0; Android's
            // MenuInflater also reads groups, submenus, orderInCategory, icons and showAsAction.
            foreach (XElement e in Load("menu", menuRes).Elements("item"))
            {
                string id = (string)e.Attribute(android + "id");
                IMenuItem item = menu.Add(0, id == null ? 0 : Id(id.Substring(id.IndexOf('/') + 1)), 0, String((string)e.Attribute(android + "title")));
                item.SetVisible((string)e.Attribute(android + "visible") != "false");
                item.SetEnabled((string)e.Attribute(android + "enabled") != "false");
                string view = (string)(e.Attribute(auto + "actionViewClass") ?? e.Attribute(android + "actionViewClass"));
                if (view != null)
                    item.ActionView = Create(view, (Context)Emulator.Current?.Activity ?? App.Application.Context, null);
            }
        }

        /// <summary>The framework's two-line list item (simple_list_item_2).</summary>
        private class TwoLineListItem : LinearLayout
        {
            public TwoLineListItem(Context context) : base(context)
            {
            }
        }

        private sealed class Attributes : Java.Lang.Object, IAttributeSet
        {
            private readonly XAttribute[] list;

            public Attributes(XElement e)
            {
                list = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
            }

            public int AttributeCount => list.Length;
            public string GetAttributeName(int index) => list[index].Name.LocalName;
            public string GetAttributeValue(int index) => list[index].Value;
            public string GetAttributeValue(string namespaceUri, string name) => (string)list.FirstOrDefault(a => a.Name == XName.Get(name, namespaceUri ?? ""));
        }
    }
}
