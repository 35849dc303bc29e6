/*
 * Defines an id-value record and a grid envelope that pairs a list of these records with a total
 * count, both set through the constructor.
 */
using System.Runtime.CompilerServices;

namespace Belbeza.Models
{
    public class Data: DbObject
    {
        public Int64 id { get; set; }
        public string value {  get; set; } = null;
    }

    public class DataGridListEnvelope : GridListEnvelope
    {
        public DataGridListEnvelope(int _totalCount, List<Data> _results)
        {
            this.totalCount = _totalCount;
            this.results = _results;
        }
        public List<Data> results { get; set; }
    }

}
