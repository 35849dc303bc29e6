/*
 * Picks the valid-tag template for a BaleData marked valid, and the invalid-tag template for
 * anything else, including null or any other type.
 */
using Belbeza.Utils;

namespace Belbeza.Views;

public class RfidTagListCellSelector : DataTemplateSelector
{
    public DataTemplate ValidTag { get; set; }
    public DataTemplate InvalidTag { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        BaleData bale = item as BaleData;

        if (bale != null && bale.isValid)
        {
            return ValidTag;
        }

        return InvalidTag;
    }

}
