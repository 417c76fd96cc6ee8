/*
 * Contract for a source that loads a whole database into one DataSet.
 */
using System.Data;

namespace MdbConverter
{
    interface IDbReader
    {
        DataSet GetDataset();
    }
}
