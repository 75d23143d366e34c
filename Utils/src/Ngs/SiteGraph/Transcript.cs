/*
 * Declares an empty Transcript class; elsewhere in this code, transcripts are bit positions in
 * BitArrayM sets.
 */
namespace Utils.Ngs.SiteGraph
{
	public class Transcript
	{
	}
}
