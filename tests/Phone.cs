// Starts the app as the phone does (MainApplication, then MainActivity) with the server stand-in in-process on a
// free loopback port, and acts on it as a user would, on the app's main thread.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Belbeza.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belbeza.Tests
{
    public static class Phone
    {
        public static string ServerUrl { get; private set; }

        public static MainActivity Activity { get; private set; }

        private static readonly object startLock = new object();

        public static void Start()
        {
            lock (startLock)
            {
                if (Activity != null)
                {
                    return;
                }
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("belbeza-tests").FullName);
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                ServerUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                Belbeza.Server.ServerStub.Start(ServerUrl);
                Activity = Run(() =>
                {
                    MainApplication application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                    Preferences.Default.Set("serverUrl", ServerUrl);
                    application.OnCreate();
                    MainActivity activity = new MainActivity();
                    activity.PerformCreate(null);
                    return activity;
                });
                Until(() => Page is LoginPage);
            }
        }

        public static T Run<T>(Func<T> work)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                return work();
            }
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("the main thread is busy");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action work) => Run(() => { work(); return 0; });

        /// <summary>The page on top: the last modal page, else the innermost navigation page's current page.</summary>
        public static Page Page => Run(() =>
        {
            Window window = Application.Current.Windows[0];
            Page page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
            while (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            return page;
        });

        public static void Until(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                Assert.True(DateTime.Now < end, "condition not met in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        /// <summary>Invokes an event handler; missing arguments are null, or EventArgs.Empty where it fits.</summary>
        public static void Call(object target, string handler, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = parameters.Select((p, i) => i < args.Length ? args[i]
                : p.ParameterType.IsAssignableFrom(typeof(EventArgs)) ? EventArgs.Empty : null).ToArray();
            Run(() => method.Invoke(target, values));
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>The phone's back button: the page handles it, else the top page is popped.</summary>
        public static void Back()
        {
            Page page = Page;
            Run(async () =>
            {
                if (page.SendBackButtonPressed())
                {
                    return;
                }
                Window window = Application.Current.Windows[0];
                if (window.Navigation.ModalStack.Count > 0)
                {
                    await window.Navigation.PopModalAsync();
                    return;
                }
                NavigationPage popFrom = null;
                for (Page p = window.Page; p is NavigationPage navigation; p = navigation.CurrentPage)
                {
                    if (navigation.Navigation.NavigationStack.Count > 1)
                    {
                        popFrom = navigation;
                    }
                }
                await popFrom.PopAsync();
            });
            Until(() => Page != page);
        }

        /// <summary>Goes back to the Home page or logs out, then logs in as admin; returns the Home page.</summary>
        public static HomePage LoginHome()
        {
            Start();
            for (int i = 0; i < 10 && !(Page is HomePage || Page is LoginPage); i++)
            {
                Back();
            }
            if (Page is HomePage home)
            {
                Call(home, "btnLogout_Tapped");
                Until(() => Page is LoginPage);
            }
            LoginPage login = (LoginPage)Page;
            Run(() =>
            {
                Get<Entry>(login, "txtLoginId").Text = "admin";
                Get<Entry>(login, "txtPassword").Text = "admin123";
            });
            Call(login, "Button_Clicked");
            Until(() => Page is HomePage);
            return (HomePage)Page;
        }

        /// <summary>
        /// Goes back to Home while the page's fetch loop waits for the database in a round, taps the tile again and
        /// waits until that first loop has ended.
        /// </summary>
        public static T ReopenMidRound<T>(string homeHandler, object viewModel) where T : Page
        {
            Task loop = Get<Task>(Get<object>(viewModel, "dataFetcher"), "_backgroundTask");
            object dbLock = typeof(Belbeza.Utils.TagDatabase).GetField("dbLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (dbLock)
            {
                Thread.Sleep(3500);
                Back();
                Call(Page, homeHandler);
                Until(() => Page is T);
            }
            Until(() => loop.IsCompleted, 10);
            return (T)Page;
        }

        /// <summary>Logs in and taps a tile of the Home page; returns the page it opens.</summary>
        public static T Open<T>(string homeHandler) where T : Page
        {
            Call(LoginHome(), homeHandler);
            Until(() => Page is T);
            return (T)Page;
        }

        public static void Barcode(string code)
        {
            Broadcast(new Intent("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP").PutExtra("Decoder_Data", code));
        }

        public static void Rfid(string epc, double rssi)
        {
            Broadcast(new Intent("com.cipherlab.rfidservice.SERVICE_TAG_DATA").PutExtra("EPC", epc).PutExtra("rssi", rssi));
        }

        /// <summary>Sends a broadcast as the reader service does and waits until it is delivered.</summary>
        public static void Broadcast(Intent intent)
        {
            Android.App.Application.Context.SendBroadcast(intent);
            Run(() => { });
        }
    }
}
