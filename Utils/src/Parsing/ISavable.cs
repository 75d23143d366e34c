using System.IO;

namespace Utils.Parsing
{
	/// <summary>
	/// An object that saves itself in binary form; a constructor taking a BinaryReader reads it back.
	/// </summary>
	public interface ISavable
	{
		void Write(BinaryWriter writer);
	}
}
