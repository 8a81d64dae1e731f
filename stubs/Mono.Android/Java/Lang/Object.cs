// Stand-in for Android's Java.Lang (Mono.Android): the base object and the reflection the app reaches through it.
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
        public static Class Type => Class.FromType(typeof(bool));
    }

    public sealed class Integer : Object
    {
        public static Class Type => Class.FromType(typeof(int));
    }
}
