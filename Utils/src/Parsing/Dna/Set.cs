namespace Utils.Parsing.Dna
{
	public static class Set
	{
		/// <summary>
		/// A, C, G, T and N; lower case counts as upper case, anything else as N.
		/// </summary>
		public static readonly Parameters DnaN = MakeDnaN();

		private static Parameters MakeDnaN()
		{
			Parameters p = new Parameters("ACGTN".ToCharArray(), 4);
			foreach (char c in "acgt")
			{
				p.C2B[c] = p.C2B[char.ToUpper(c)];
			}
			return p;
		}
	}
}
