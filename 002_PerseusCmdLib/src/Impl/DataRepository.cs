using System;
using System.Collections.Generic;
using PerseusLibS.Api;
using PerseusLibS.Data;
using PerseusCmdLib.Api;
namespace PerseusCmdLib.Impl
{
    /// <summary>
    /// This class implements methods to create, store and retrieve data objects.
    /// </summary>
    public class DataRepository : Dictionary<Tuple<int, DataType2>, IData2>, IDataRepository
    {
    }
}
