// Stand-in for Mono.Android's Java.Lang, Java.Util and Java.Interop bindings, which are not served here.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        private static long handles;
        private readonly IntPtr handle = new IntPtr(System.Threading.Interlocked.Increment(ref handles));

        public Object()
        {
        }

        public IntPtr Handle => handle;

        public virtual void Dispose()
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator int(Object value) => ((JavaValue<int>)value).Value;
        public static explicit operator string(Object value) => value?.ToString();
    }

    /// <summary>A C# value held as a Java object, as Xamarin wraps values put in Java containers.</summary>
    public class JavaValue<T> : Object
    {
        public readonly T Value;

        public JavaValue(T value)
        {
            Value = value;
        }

        public override string ToString() => Value?.ToString();
    }

    public interface ICharSequence : IJavaObject, IEnumerable<char>
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => value.GetEnumerator();
    }

    public sealed class Integer : JavaValue<int>
    {
        public Integer(int value) : base(value)
        {
        }

        public static int ParseInt(string s)
        {
            if (!int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out int value))
                throw new NumberFormatException("For input string: \"" + s + "\"");
            return value;
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class NumberFormatException : RuntimeException
    {
        public NumberFormatException(string message) : base(message)
        {
        }
    }

    public class NoSuchMethodError : Exception
    {
        public NoSuchMethodError(string message) : base(message)
        {
        }
    }

}

namespace Java.Lang
{
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    /// <summary>A Java class, mapped to its C# type; its methods are found by name without regard to case.</summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            Type[] types = Array.ConvertAll(parameterTypes, c => c.Type);
            foreach (System.Reflection.MethodInfo m in Type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly))
                if (m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && Array.ConvertAll(m.GetParameters(), p => p.ParameterType).AsSpan().SequenceEqual(types))
                    return new Reflect.Method(m);
            throw new NoSuchMethodException(name);
        }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            object result = method.Invoke(receiver, args);
            return result == null ? null : result as Java.Lang.Object ?? new Java.Lang.JavaValue<object>(result);
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Milliseconds
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
