// Stand-in for Android's Java.Lang.Reflect (Mono.Android), over .NET reflection: a member the stand-in does not have is not found.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        private readonly MethodInfo _method;

        private Method(MethodInfo method)
        {
            _method = method;
        }

        internal static Method Find(Type type, string name, Class[] parameterTypes)
        {
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name
                    && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes.Select(c => c.Type)));
            if (method == null)
            {
                // Unlike Android, which throws Java.Lang.NoSuchMethodException, this stub throws
                // .NET's MissingMethodException.
                throw new MissingMethodException(type.Name, name);
            }
            return new Method(method);
        }

        /// <summary>
        /// Private methods run here without SetAccessible, where Java would throw
        /// IllegalAccessException.
        /// </summary>
        public object Invoke(object receiver, params object[] args) => _method.Invoke(receiver, args);
    }

    public sealed class Field : Object
    {
        private readonly FieldInfo _field;

        private Field(FieldInfo field)
        {
            _field = field;
        }

        internal static Field Find(Type type, string name)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return field == null ? throw new MissingFieldException(type.Name, name) : new Field(field);
        }

        public int GetInt(object receiver) => Convert.ToInt32(_field.GetValue(receiver));
    }
}
