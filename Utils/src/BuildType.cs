namespace Utils
{
    public static class BuildType
    {
        /// <summary>
        /// False in this build: the non-public plug-ins and features are on.
        /// </summary>
        public static readonly bool publicVersion = false;

        /// <summary>
        /// False in this build: no debugging output.
        /// </summary>
        public static readonly bool debug = false;
    }
}
