/*
 * Converts a Guid, or its text form, into 32 lowercase hex digits taken from Guid.ToByteArray.
 */
using System.Text;

namespace Belbeza.Repository;
public class SqliteDatabaseExtensions
{
    #region GUID To Binary or Text Conversions
    public static string FromGuidToString(Guid Id)
    {
        return ByteArrayToString(Id.ToByteArray());
    }

    public static string FromGuidToString(string Id)
    {
        return ByteArrayToString(new Guid(Id).ToByteArray());
    }

    /// <summary>
    /// Example: 00112233-4455-6677-8899-aabbccddeeff gives 33221100554477668899aabbccddeeff,
    /// because ToByteArray reverses the first three groups.
    /// </summary>
    private static string ByteArrayToString(byte[] ba)
    {
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
        {
            hex.AppendFormat("{0:x2}", b);
        }
        return hex.ToString();
    }
    #endregion

}
