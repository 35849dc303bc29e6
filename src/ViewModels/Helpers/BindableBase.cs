namespace Belbeza.ViewModels.Helpers
{
    /// <summary>
    /// Base of the classes bound to views.
    /// </summary>
    public class BindableBase
    {
    }
}
