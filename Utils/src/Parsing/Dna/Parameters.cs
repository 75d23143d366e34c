namespace Utils.Parsing.Dna
{
	/// <summary>
	/// An alphabet: B2C gives the symbol of a code, C2B the code of a symbol. Characters not in the
	/// alphabet get the default code.
	/// </summary>
	public class Parameters
	{
		public char[] B2C { get; }
		public byte[] C2B { get; }

		public Parameters(char[] symbols, int defaultCode)
		{
			B2C = symbols;
			C2B = new byte[char.MaxValue + 1];
			for (int i = 0; i < C2B.Length; i++)
			{
				C2B[i] = (byte) defaultCode;
			}
			for (int i = 0; i < symbols.Length; i++)
			{
				C2B[symbols[i]] = (byte) i;
			}
		}
	}
}
