using PerseusApi.Generic;
using PerseusLibS.Api;

namespace PerseusApi.Document
{
    /// <summary>
    /// A text document produced by a plug-in.
    /// </summary>
    public interface IDocumentData : IData2
    {
    }

    public interface IDocumentActivity : IActivity
    {
    }
}
