// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity), headless:
// one main thread that runs what is posted to it, the page lifecycle (Appearing and
// Disappearing as pages show and hide) and alerts waiting for an answer. The device stand-in
// drives it and shows it as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Unlike Xamarin.Forms, this Init ignores the activity and bundle and registers no
        /// renderers, only headless services.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
        }

        class HeadlessResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed phone metrics, where Xamarin.Forms reads the real display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class HeadlessTicker : Ticker
        {
            /// <summary>
            /// Both bodies are empty, so the ticker never fires and Xamarin.Forms animations do not
            /// advance in this stub.
            /// </summary>
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Headless.IsMainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Headless.Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, where a device returns the app's isolated store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in device");
            public void OpenUriAction(Uri uri) => Console.WriteLine("device opens: " + uri);
            public void QuitApplication() => Environment.Exit(0);
            /// <summary>
            /// Every view measures as zero size here, where a device measures it natively.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    default: return 18;
                }
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Headless.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application) => Headless.Load(application);
    }

    /// <summary>
    /// The stand-in device's screen: its main thread, the page on top and the alerts that wait
    /// for an answer.
    /// </summary>
    public static class Headless
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static Thread mainThread;

        /// <summary>Raised on the main thread when a page appears or an alert shows.</summary>
        public static event Action ScreenChanged;

        public static Application Application { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        /// <summary>The oldest alert still waiting for an answer, or null.</summary>
        public static AlertArguments Alert => alerts.FirstOrDefault();

        public static void Post(Action action) => queue.Add(action);

        /// <summary>Makes the calling thread the main thread and runs what is posted to it, start first.</summary>
        public static void Run(Action start)
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Post(start);

            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // As on a phone, an exception on the main thread ends the app.
                    Console.WriteLine("!! the app crashed: " + e);
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>The top modal, else the main page.</summary>
        public static Page VisiblePage => Application.NavigationProxy.ModalStack.LastOrDefault() ?? Application.MainPage;

        public static void Answer(AlertArguments alert, bool accepted)
        {
            alerts.Remove(alert);
            alert.SetResult(accepted);
        }

        internal static void Load(Application application)
        {
            Application = application;

            MessagingCenter.Subscribe<Page, AlertArguments>(application, Page.AlertSignalName, (page, alert) => Post(() =>
            {
                alerts.Add(alert);
                ScreenChanged?.Invoke();
            }));

            application.ModalPushing += (s, e) => VisiblePage.SendDisappearing();
            application.ModalPushed += (s, e) => Show(e.Modal);
            application.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                Show(VisiblePage);
            };

            // Only a NavigationPage that is the main page at load time gets push and pop handling.
            // A main page assigned later gets no Appearing from this stub, unlike Xamarin.Forms on
            // a device.
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    navigation.Navigation.NavigationStack.Reverse().Skip(1).First().SendDisappearing();
                    Show(e.Page);
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
            }

            application.MainPage.IsPlatformEnabled = true;
            Show(VisiblePage);
        }

        /// <summary>A page that shows has its renderer, so its pending alerts go out.</summary>
        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            ScreenChanged?.Invoke();
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Headless.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    Headless.Post(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    done.Wait();
                }
            }
        }
    }
}
