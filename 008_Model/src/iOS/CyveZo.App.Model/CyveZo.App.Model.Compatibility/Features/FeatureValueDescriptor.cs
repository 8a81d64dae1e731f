/*
 * Pairs a feature value name with its one-byte command id, both set only in the constructor. A
 * null or empty name is rejected with ArgumentException, while any byte, including 0xFF, is
 * accepted as the command id.
 */
using System;

namespace Model
{
    public class FeatureValueDescriptor
    {
        public string Name { get; private set; }
        public byte CommandId { get; private set; }

        public FeatureValueDescriptor(string name, byte commandId)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Feature value must have a name");
            }

            Name = name;
            CommandId = commandId;
        }

        public override string ToString()
        {
            return "(Name: '" + Name + "', CommandId: " + CommandId + ")";
        }
    }
}
