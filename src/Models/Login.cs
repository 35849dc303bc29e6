/*
 * Models a login reply: token, user record number, entity type and feature flags.
 * LoginGridListEnvelope wraps a list of these with a total count.
 */
namespace Belbeza.Models;

public class Login
{
    public bool success { get; set; }
    public string? Message { get; set; } = null;
    public string? userName { get; set; } = null;
    public string? authToken { get; set; } = null;
    /// <summary>
    /// RestApiClient.Login saves this as the loginRecNo preference and saves authToken under
    /// authToken.
    /// </summary>
    public string? recNo { get; set; } = null;
    public string? password { get; set; } = null;
    public string? entityType { get; set; } = null;
    public string? firstPageUrl { get; set; } = null;
    public int enableSplitPickPackInMobileApp { get; set; }
    public string? isWavePicking { get; set; } = null;
    public string? warehouseRecNo { get; set; } = null;
    
    
}
public class LoginGridListEnvelope : GridListEnvelope
{
    public LoginGridListEnvelope(int _totalCount, List<Login> _results)
    {
        this.totalCount = _totalCount;
        this.results = _results;
    }
    public List<Login> results { get; set; }
}
