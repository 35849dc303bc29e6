/*
 * Base for grid replies: a total count, a success flag and server time as text.
 */
namespace Belbeza.Models
{
    public class GridListEnvelope
    {
        public int totalCount { get; set; }
        public bool success { get; set; }
        public string ServerDateTime { get; set; }
    }
}
