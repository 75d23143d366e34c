using System;
using System.Collections.Concurrent;
using PerseusLibS.Api;
using PerseusLibS.Data;
using PerseusCmdLib.Api;
namespace PerseusCmdLib.Impl
{
    /// <summary>
    /// This class implements methods to create, store and retrieve data objects.
    /// </summary>
    public class DataRepository : ConcurrentDictionary<Tuple<int, DataType2>, IData2>, IDataRepository
    {
    }
}
