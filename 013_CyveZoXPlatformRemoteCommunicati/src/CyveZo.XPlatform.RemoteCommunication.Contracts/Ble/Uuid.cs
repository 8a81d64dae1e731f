/*
 * Wraps a Guid as a value type that names a BLE service, characteristic or descriptor; equality,
 * hashing and text all come from the wrapped Guid.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// The UUID of a BLE service, characteristic or descriptor.
    /// </summary>
    public struct Uuid : IEquatable<Uuid>
    {
        public Uuid(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        public bool Equals(Uuid other) => Value == other.Value;

        /// <summary>
        /// A boxed comparison matches only another Uuid, so comparing with a bare Guid gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is Uuid other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(Uuid left, Uuid right) => left.Equals(right);

        public static bool operator !=(Uuid left, Uuid right) => !left.Equals(right);

        public override string ToString() => Value.ToString();
    }
}
