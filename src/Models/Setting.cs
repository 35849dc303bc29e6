/*
 * Holds per-device app settings as a stored entity: tab visibility flags, filter choices, picking
 * defaults, a device name and a role.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Belbeza.Models
{
    public class Setting : DbObject
    {
        /// <summary>
        /// NotMapped tells Entity Framework to leave isWavePicking out of table mapping, so its
        /// value lives only in memory while the other properties are mapped.
        /// </summary>
        [NotMapped]
        public string? isWavePicking { get; set; }
        public int HideToPickTab { get; set; }
        public int HidePackTab { get; set; }
        public int HidePTrayTab { get; set; }
        public int HideConsignmentTab { get; set; }
        public int HidePartiallyVisibleOnPack { get; set; }
        public int ManageToPackLocally { get; set; }
        public string? DeviceName { get; set; }
        public string? IsFilterShipMethod { get; set; }
        public string? IsFilterType { get; set; }
        public string? IsFilterOrder { get; set; }
        public string? IsPickingby { get; set; }
        public string? TempFolder { get; set; }
        public string? TargetOrderType { get; set; }
        public string? AddToPickBatchSize { get; set; }
        public string? pickInSteps { get; set; }
        public int Role { get; set; }
    }
}
