using System;
using System.Collections.Generic;
using PerseusLibS.Api;
using PerseusLibS.Data;
namespace PerseusCmdLib.Api
{
    /// <summary>
    /// This interface provides read access to the data objects of a run, keyed by data id and type.
    /// </summary>
    public interface IDataRepository : IReadOnlyDictionary<Tuple<int, DataType2>, IData2>
    {
    }
}
