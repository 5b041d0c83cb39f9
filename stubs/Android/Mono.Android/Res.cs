// Stand-in for Mono.Android's Android.Content.Res and Android.Util: resource values read from the
// app's embedded Resources/values/*.xml, themes, logging. Not served here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static readonly Resources System = new Resources();
        private Dictionary<string, XElement> values;

        /// <summary>The name of resource <paramref name="id"/> of a kind ("string", "color", "array"...), from the app's Resource class.</summary>
        public static string NameOf(int id, string kind)
        {
            Type resource = PM.PackageManager.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
            Type nested = resource?.GetNestedTypes().FirstOrDefault(t => t.Name.Equals(kind, StringComparison.OrdinalIgnoreCase));
            FieldInfo field = nested?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
            if (field == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return field.Name;
        }

        private XElement Value(int id, string kind)
        {
            string name = NameOf(id, kind);
            if (values == null)
            {
                var all = new Dictionary<string, XElement>();
                Assembly app = PM.PackageManager.App;
                foreach (string res in app.GetManifestResourceNames())
                    if (res.StartsWith("Resources/values") && res.EndsWith(".xml"))
                        using (Stream s = app.GetManifestResourceStream(res))
                            foreach (XElement e in XDocument.Load(s).Root.Elements())
                                all[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e;
                values = all;
            }
            if (values.TryGetValue(kind + "/" + name, out XElement v) || values.TryGetValue("string-array/" + name, out v) && kind == "array")
                return v;
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id) => Value(id, "string").Value;
        public string[] GetStringArray(int id) => Value(id, "array").Elements("item").Select(e => e.Value).ToArray();
        public Color GetColor(int id) => Color.ParseColor(Value(id, "color").Value.Trim());

        public Theme NewTheme() => new Theme();

        public class Theme : Java.Lang.Object
        {
            /// <summary>Resolves a theme attribute to the resource it names: the stand-in's themes give each attribute's own id.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = resid;
                return true;
            }
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public sealed class TypedArray : Java.Lang.Object
    {
        private readonly int[] attrs;

        public TypedArray(int[] attrs)
        {
            this.attrs = attrs;
        }

        public Drawable GetDrawable(int index) => new Drawable { ResourceId = attrs[index] };
        /// <summary>
        /// Recycle does nothing in this stub, so the array stays usable afterwards. On Android, any
        /// call on a recycled TypedArray throws a RuntimeException.
        /// </summary>
        public void Recycle()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>A view's attributes as its layout XML gives them.</summary>
    public interface IAttributeSet : Runtime.IJavaObject
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }

    public static class Log
    {
        private static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            // Here every call returns 0, whereas Android's Log methods return the number of bytes
            // written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}
