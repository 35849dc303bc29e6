/*
 * Carries an action's outcome: success and error flags, a level, an optional message and a data
 * string.
 */
namespace Belbeza.Models;
public class ActionResponse
{
    public bool success { get; set; }
    public bool errors { get; set; }
    public int level { get; set; }
    public string? errorMsg { get; set; } = null;
    public string? data { get; set; } = null;

}
