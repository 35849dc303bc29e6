/*
 * Holds the same three fields as GridListEnvelope but is declared separately, not derived from it.
 */
namespace Belbeza.Models
{
    public class GridListEnvelopeTo
    {
        public int totalCount { get; set; }
        public bool success { get; set; }
        public string ServerDateTime { get; set; }

    }
}
