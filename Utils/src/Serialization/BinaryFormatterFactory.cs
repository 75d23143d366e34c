using System.Runtime.Serialization.Formatters.Binary;

namespace Utils.Serialization
{
    public static class BinaryFormatterFactory
    {
        /// <summary>
        /// The formatter that writes and reads sessions and copies data objects.
        /// </summary>
        public static BinaryFormatter Formatter => new BinaryFormatter();
    }
}
