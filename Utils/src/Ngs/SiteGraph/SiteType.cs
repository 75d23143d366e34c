namespace Utils.Ngs.SiteGraph
{
	/// <summary>
	/// The value is the index into Site's type characters "(){}*".
	/// </summary>
	public enum SiteType
	{
		ExonStart = 0,
		ExonEnd = 1,
		Root = 2,
		Leaf = 3,
		Unknown = 4
	}
}
