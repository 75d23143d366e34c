using System;
using PerseusApi.Document;

namespace PerseusLibS.Data
{
    [Serializable]
    public class DocumentData : InternalData, IDocumentData
    {
        public override DataType2 DataType2 => DataType2.Document;
    }
}
