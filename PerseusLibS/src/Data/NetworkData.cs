using System;
using PerseusApi.Network;

namespace PerseusLibS.Data
{
    /// <summary>
    /// A collection of networks; its annotation columns describe one network per row.
    /// </summary>
    [Serializable]
    public class NetworkData : DataWithAnnotationColumns, INetworkData
    {
        public override DataType2 DataType2 => DataType2.Network;
    }
}
