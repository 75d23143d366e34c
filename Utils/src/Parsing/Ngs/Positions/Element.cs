namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// An allele and how often it was seen.
	/// </summary>
	public class Element<T>
	{
		public T Value { get; }
		public ushort Count { get; set; }

		public Element(T value, ushort count)
		{
			Value = value;
			Count = count;
		}
	}
}
