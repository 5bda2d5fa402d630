/*
 * Declares nullable annotation attributes and an embedded marker type in their standard
 * namespaces, each holding only the bytes passed to its constructor. The naming-style warning is
 * turned off here and restored after the last type.
 */
#pragma warning disable IDE1006 // Naming Styles
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// One flag byte that covers the whole annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte c) => Flag = c;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single-byte form wraps its value in a one-element array, so readers always see an
        /// array; for example, 1 becomes { 1 }.
        /// </summary>
        public NullableAttribute(byte c) => NullableFlags = new byte[] { c };

        public NullableAttribute(byte[] c) => NullableFlags = c;
    }
}

namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
#pragma warning restore
