using System;
using System.Collections.Generic;

namespace Model
{
    public class FeatureDescriptor
    {
        public string Name { get; private set; }
        public int IndexInStandardFeatures { get; private set; }
        public List<FeatureValueDescriptor> FeatureValueDescriptors { get; private set; }

        public FeatureDescriptor(string name, int indexInStandardFeatures, List<FeatureValueDescriptor> featureValueDescriptors)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Feature must have a name");
            }

            if (featureValueDescriptors == null || featureValueDescriptors.Count == 0)
            {
                throw new ArgumentException("A non-empty list of feature value descriptors must be provided");
            }

            Name = name;
            IndexInStandardFeatures = indexInStandardFeatures;
            FeatureValueDescriptors = featureValueDescriptors;
        }

        /// <summary>
        /// Removes a feature value. If the feature value does not exist is it ignored.
        /// </summary>
        /// <param name="name">Feature value name</param>
        internal void RemoveFeatureValueWithName(string name)
        {
            var index = GetIndexOfFeatureValueWithName(name);

            if (index != -1)
            {
                FeatureValueDescriptors.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns the index inside the feature value descriptors list for a descriptor with a specific name.
        /// </summary>
        /// <param name="name">The name to search for</param>
        /// <returns>The index if found or -1 if not</returns>
        public int GetIndexOfFeatureValueWithName(string name)
        {
            return FeatureValueDescriptors.FindIndex((fvd) => { return fvd.Name == name; });
        }

        /// <summary>
        /// Given an index in the feature values descriptors return it's name or null if index is -1
        /// </summary>
        /// <param name="index">Index to search for</param>
        /// <returns></returns>
        public string GetNameForFeatureValueWithIndex(int index)
        {
            // Sanity check of the index parameter
            if ((index != -1) && ((index < 0) || (index >= FeatureValueDescriptors.Count)))
            {
                throw new ArgumentException("A valid index must be provided");
            }

            if (index == -1)
            {
                // It is accepted from the application that a -1 index is provided
                // This means that a Feature Value does not exist
                return null;
            }

            return FeatureValueDescriptors[index].Name;
        }

        /// <summary>
        /// Returns the index inside the feature value descriptors list for a descriptor with a specific commandId.
        /// </summary>
        /// <param name="commandId">The commandId to search for</param>
        /// <returns>The index if found or -1 if not</returns>
        public int GetIndexOfFeatureValueWithCommandId(byte commandId)
        {
            return FeatureValueDescriptors.FindIndex((fvd) => { return fvd.CommandId == commandId; });
        }

        /// <summary>
        ///  Given an index in the feature values descriptors return it's commandId or StandardFeatures.StandardFeatureDisabled if index is -1
        /// </summary>
        /// <param name="index">Index to search for</param>
        /// <returns></returns>
        public byte GetCommandIdForFeatureValueWithIndex(int index)
        {
            // Sanity check of the index parameter
            if ((index != -1) && ((index < 0) || (index >= FeatureValueDescriptors.Count)))
            {
                throw new ArgumentException("A valid index must be provided");
            }

            if (index == -1)
            {
                // It is accepted from the application that a -1 index is provided
                // This means that a Feature Value does not exist

                return StandardFeatures.StandardFeatureDisabled; // Indicates that feature does not exist
            }

            return FeatureValueDescriptors[index].CommandId;
        }

        /// <summary>
        /// Returns the name of the corresponding featureValueDescriptor matching the provided commandId.
        /// </summary>
        /// <param name="commandId">Value to search for</param>
        /// <returns> Name corresponding to the featureValueDescriptor matching the commandId </returns>
        public string GetNameForFeatureValueWithCommandId(byte commandId)
        {
            var index = GetIndexOfFeatureValueWithCommandId(commandId);
            return GetNameForFeatureValueWithIndex(index);
        }

        /// <summary>
        /// Returns the command id (platform command ID) of the corresponding featureValueDescriptor matching the provided name
        /// </summary>
        /// <param name="name">Value to search for</param>
        /// <returns>Command ID corresponding to the featureValueDescriptor matching the name</returns>
        public byte GetCommandIdForFeatureValueWithName(string name)
        {
            var index = GetIndexOfFeatureValueWithName(name);
            return GetCommandIdForFeatureValueWithIndex(index);
        }

        public override string ToString()
        {
            return "(Name: '" + Name + "', IndexInStandardFeatures: " + IndexInStandardFeatures + ", FeatureValueDescriptors: " + string.Join(", ", FeatureValueDescriptors) + ")";
        }
    }
}
