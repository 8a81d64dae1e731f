namespace Model
{
    /// <summary>
    /// A row of the feature database: a feature value and the command id that selects it on the instrument.
    /// </summary>
    internal class Feature
    {
        internal readonly string name;
        internal readonly string value;
        internal readonly int id;

        internal Feature(string name, string value, int id, int unused)
        {
            this.name = name;
            this.value = value;
            this.id = id;
        }
    }
}
