namespace BaseLibS.Mol
{
    public static class AminoAcids
    {
        /// <summary>
        /// The one-letter codes of the 20 standard amino acids.
        /// </summary>
        public const string SingleLetterAas = "ACDEFGHIKLMNPQRSTVWY";
    }
}
