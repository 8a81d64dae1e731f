// Stand-in for Android's Java.Lang (Mono.Android): the base object, the reflection the app reaches through it, and the
// SecurityException Android throws when the app uses what it holds no permission for.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => Class.FromType(GetType());

        /// <summary>A Java object read as a string (a Bundle's value): its text, as Java's toString gives it.</summary>
        public static explicit operator string(Object value) => value?.ToString();

        public virtual void Dispose()
        {
        }
    }

    public sealed class Class : Object
    {
        internal readonly Type Type;

        private Class(Type type)
        {
            Type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => Reflect.Method.Find(Type, name, parameterTypes);

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => Reflect.Method.Find(Type, name, parameterTypes);

        public Reflect.Field GetDeclaredField(string name) => Reflect.Field.Find(Type, name);
    }

    public sealed class Boolean : Object
    {
        private readonly bool _value;

        public Boolean(bool value)
        {
            _value = value;
        }

        public static Class Type => Class.FromType(typeof(bool));

        public bool BooleanValue() => _value;

        public override string ToString() => _value ? "true" : "false";
    }

    public sealed class Integer : Object
    {
        public static Class Type => Class.FromType(typeof(int));
    }

    /// <summary>Thrown by the system when the app lacks a permission the call needs (Java's java.lang.SecurityException).</summary>
    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}
