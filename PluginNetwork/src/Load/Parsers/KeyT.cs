namespace PluginNetwork.Load.Parsers
{
    /// <summary>
    /// The key of a JSON object member.
    /// </summary>
    public class KeyT
    {
        public string Value { get; }

        public KeyT(string value) => Value = value;
    }
}
