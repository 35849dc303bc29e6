using Android.Content;
using Android.Provider;
using Application = Android.App.Application;

namespace Belbeza
{
    public class DeviceInfo
    {
        public string GetDeviceID()
        {
            string android_id = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            return android_id;
        }
    }
}
