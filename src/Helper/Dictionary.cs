/*
 * Declares an empty one-parameter generic class; uses of the two-parameter Dictionary still
 * resolve to System.Collections.Generic.
 */
namespace Belbeza.Helper
{
    public class Dictionary<T>
    {

    }
}
