// Stand-in for MAUI's Android platform part: MauiApplication and MauiAppCompatActivity, and the platform services
// that MAUI installs on a phone and that the net10.0 MAUI package leaves unimplemented: preferences and secure
// storage (kept in files under the local application-data folder) and the main thread (Android.OS.Looper).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
            PlatformServices.Install();
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            MauiApp mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>Creates the app's window, as MAUI's activity does on a phone.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MauiApplication app = MauiApplication.Current;
            app.Application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
        }
    }

    public static class PlatformServices
    {
        private static readonly LooperDispatcher dispatcher = new LooperDispatcher();

        public static string DataFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belbeza");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void Install()
        {
            DispatcherProvider.SetCurrent(new LooperDispatcherProvider());
            typeof(Preferences).GetField("defaultImplementation", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new FilePreferences("preferences.json"));
            typeof(SecureStorage).GetField("defaultImplementation", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new FileSecureStorage());
            // MainThread is bridged to the dispatcher when the MauiApp is built.
        }

        private class LooperDispatcherProvider : IDispatcherProvider
        {
            /// <summary>
            /// Every thread gets the same main-thread dispatcher, where MAUI gives null for a
            /// thread that has none.
            /// </summary>
            public IDispatcher GetForCurrentThread() => dispatcher;
        }

        private class LooperDispatcher : IDispatcher
        {
            public bool IsDispatchRequired => !Looper.MainLooper.IsCurrentThread;

            public bool Dispatch(Action action)
            {
                Looper.MainLooper.Post(action);
                return true;
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                Task.Delay(delay).ContinueWith(_ => Looper.MainLooper.Post(action));
                return true;
            }

            /// <summary>
            /// Throws instead of returning a timer as MAUI's dispatcher does, so anything that
            /// creates a dispatcher timer fails here.
            /// </summary>
            public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        }

        /// <summary>Key/value pairs kept as JSON in one file of the data folder, one section per shared name.</summary>
        private class FilePreferences : IPreferences
        {
            private readonly string fileName;
            private readonly object fileLock = new object();

            public FilePreferences(string file)
            {
                fileName = file;
            }

            private Dictionary<string, Dictionary<string, string>> Load()
            {
                string path = Path.Combine(DataFolder, fileName);
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                    : new Dictionary<string, Dictionary<string, string>>();
            }

            private void Change(string sharedName, Action<Dictionary<string, string>> change)
            {
                lock (fileLock)
                {
                    var all = Load();
                    if (!all.TryGetValue(sharedName ?? "", out var section))
                    {
                        all[sharedName ?? ""] = section = new Dictionary<string, string>();
                    }
                    change(section);
                    File.WriteAllText(Path.Combine(DataFolder, fileName), JsonSerializer.Serialize(all));
                }
            }

            public string Read(string key, string sharedName)
            {
                lock (fileLock)
                {
                    return Load().TryGetValue(sharedName ?? "", out var section) && section.TryGetValue(key, out string value) ? value : null;
                }
            }

            public bool ContainsKey(string key, string sharedName = null) => Read(key, sharedName) != null;

            public void Remove(string key, string sharedName = null) => Change(sharedName, s => s.Remove(key));

            public void Clear(string sharedName = null) => Change(sharedName, s => s.Clear());

            public void Set<T>(string key, T value, string sharedName = null)
            {
                string text = value is DateTime time ? time.ToBinary().ToString(CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                Change(sharedName, s => { if (value == null) s.Remove(key); else s[key] = text; });
            }

            public T Get<T>(string key, T defaultValue, string sharedName = null)
            {
                string text = Read(key, sharedName);
                if (text == null)
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
                }
                return (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }
        }

        private class FileSecureStorage : ISecureStorage
        {
            private readonly FilePreferences store = new FilePreferences("securestorage.json");

            public Task<string> GetAsync(string key) => Task.FromResult(store.Read(key, null));

            public Task SetAsync(string key, string value)
            {
                store.Set(key, value);
                return Task.CompletedTask;
            }

            public bool Remove(string key)
            {
                bool had = store.ContainsKey(key);
                store.Remove(key);
                return had;
            }

            public void RemoveAll() => store.Clear();
        }
    }
}
