/*
 * The font styles Font2 accepts: regular or bold.
 */
namespace BaseLibS.Graph
{
    public enum FontStyle2
    {
        Regular,
        Bold
    }
}
