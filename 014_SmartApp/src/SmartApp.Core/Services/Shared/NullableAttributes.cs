#nullable enable

using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies the syntactic type nullability of a value or construct.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
                     AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
                     AllowMultiple = false,
                     Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes an instance of the <see cref="NullableAttribute"/> class with a specified flag.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }

        /// <summary>
        /// Initializes an instance of the <see cref="NullableAttribute"/> class with a specified array of flags.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }

    /// <summary>
    /// Indicates that the nullability of symbols in a method signature is affected by the state of <see cref="NullableAttribute"/>
    /// at the specified index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct,
                     AllowMultiple = false,
                     Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// Initializes an instance of the <see cref="NullableContextAttribute"/>
        /// class with a specified flag.
        /// </summary>
        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}
