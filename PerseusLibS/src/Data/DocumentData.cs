/*
 * Document data object: annotation rows and columns, reporting the Document data type.
 */
using System;
using PerseusApi.Document;

namespace PerseusLibS.Data
{
    [Serializable]
    public class DocumentData : DataWithAnnotationRows, IDocumentData
    {
        public override DataType2 DataType2 => DataType2.Document;
    }
}
