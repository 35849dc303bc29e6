namespace Belbeza.Models
{
    /// <summary>
    /// Base of the stored models.
    /// </summary>
    public class DbObject
    {
    }
}
