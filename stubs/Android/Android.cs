// Stand-in for the Android API that the app calls (Mono.Android on a phone): activities, the application
// context, broadcasts, intents, the main thread, toasts and the device's Android id. Only the members the app uses.
using System.Collections.Concurrent;
using Android.Content;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>The phone's main (UI) thread: one thread that runs posted work in order.</summary>
    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action) => queue.Add(action);

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception here is printed and the loop goes on with the next posted
                    // action, where on Android an uncaught exception on the main thread ends the
                    // app.
                    Console.Error.WriteLine("Uncaught exception on the main thread: " + e);
                }
            }
        }

        private class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper l) { looper = l; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 1, ScreenLayout = 2, UiMode = 4, ScreenSize = 8, SmallestScreenSize = 16, Density = 32 }

    public enum ScreenOrientation { Unspecified, Portrait, Landscape }
}

namespace Android.Content
{
    public class ContentResolver
    {
    }

    public class Context
    {
        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.receiver == receiver);
            }
        }

        /// <summary>Hands the intent, on the main thread, to each receiver registered for its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            Android.OS.Looper.MainLooper.Post(() =>
            {
                List<BroadcastReceiver> targets;
                lock (receivers)
                {
                    targets = receivers.Where(r => r.filter.HasAction(intent.Action)).Select(r => r.receiver).ToList();
                }
                foreach (BroadcastReceiver receiver in targets)
                {
                    receiver.OnReceive(this, intent);
                }
            });
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        private readonly List<string> actions = new List<string>();

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    public class Intent
    {
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out object v) ? v as string : null;

        /// <summary>
        /// Any convertible value is converted, so a stored string "5" gives 5; Android returns
        /// defaultValue when the extra has another type.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out object v) ? Convert.ToInt32(v) : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => extras.TryGetValue(name, out object v) ? Convert.ToDouble(v) : defaultValue;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool UsesCleartextTraffic { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The application's context, set when the system creates the application.</summary>
        public static Context Context { get; private set; }

        protected Application(IntPtr handle, JniHandleOwnership ownership)
        {
            Context = this;
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>What the system does to start the activity (call on the main thread).</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>What the system does to end the activity (call on the main thread).</summary>
        public void PerformDestroy() => OnDestroy();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The Android id is this install's own: generated once and kept in the app's data folder.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                string file = Path.Combine(Microsoft.Maui.PlatformServices.DataFolder, name);
                if (!File.Exists(file))
                {
                    // Unlike Android, which reads the name from the system settings, every name
                    // here is a file in the data folder, and a missing one is created with a
                    // random value. So this answers for any name, not only android_id.
                    File.WriteAllText(file, Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant());
                }
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    /// <summary>A short message to the user; the stand-in writes it to the console.</summary>
    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine(text);
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public abstract class ResourceConstant
    {
    }
}
