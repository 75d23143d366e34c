using PerseusApi.Generic;
using PerseusLibS.Data;

namespace PerseusLibS.Api
{
    /// <summary>
    /// A data object as the workflow stores it: an id from the global counter and its type.
    /// </summary>
    public interface IData2 : IData
    {
        int Id { get; }
        DataType2 DataType2 { get; }
    }
}
