/*
 * Reads the device's Android ID from secure settings through the application context's content
 * resolver.
 */
using Android.Content;
using Android.Provider;
using Application = Android.App.Application;

namespace Belbeza
{
    public class DeviceInfo
    {
        public string GetDeviceID()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
