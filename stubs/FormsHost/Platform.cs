// Stand-in for the phone's Xamarin.Forms platform services: one UI thread, timers, a ticker, named sizes,
// the screen's metrics and the system styles, in place of Xamarin.Forms.Platform.Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>The UI thread: runs posted work in order, and is the SynchronizationContext awaits return to.</summary>
    sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(Action Work, bool Tick)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        int pending;
        long idleSince = Stopwatch.GetTimestamp();

        public Action AfterWork;
        public Action<Exception> Error;

        public UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool OnThread => Thread.CurrentThread == thread;

        /// <summary>No work queued or running, and none has run for <paramref name="quiet"/>; ticks of animations do not count.</summary>
        public bool Idle(TimeSpan quiet) => Volatile.Read(ref pending) == 0 && Stopwatch.GetElapsedTime(Volatile.Read(ref idleSince)) >= quiet;

        public void Post(Action work, bool tick = false)
        {
            if (!tick)
                Interlocked.Increment(ref pending);
            try
            {
                queue.Add((work, tick));
            }
            catch (InvalidOperationException)
            {
                // The host has ended: the work is dropped, as on a closed app.
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public T Invoke<T>(Func<T> func)
        {
            if (OnThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Stop() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (work, tick) in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                    if (!tick)
                        AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
                if (!tick)
                {
                    Volatile.Write(ref idleSince, Stopwatch.GetTimestamp());
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly UiLoop loop;
        readonly Host host;

        public PlatformServices(UiLoop loop, Host host)
        {
            this.loop = loop;
            this.host = host;
        }

        public bool IsInvokeRequired => !loop.OnThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas Android reports Dark when the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new HostTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// Only prints the address to the host, whereas Android opens it in another app with a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => host.Print("[browser] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => host.End("(the app quit)");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // The size is guessed at 8 per character of a Label's or Button's text, capped at the
            // width constraint, with a height that is always 20. Android measures the native view
            // instead. For example, "Sign in" (7 characters) gives min(constraint, 56) by 20.
            int length = ((view as Label)?.Text ?? (view as Button)?.Text ?? "").Length;
            return new SizeRequest(new Size(Math.Min(widthConstraint, length * 8), 20));
        }
    }

    /// <summary>The app's private storage (Xamarin.Forms keeps its image cache there): a folder of the user's app data.</summary>
    sealed class AppStore : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FormsHost");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Signals animations about 60 times a second on the UI thread, while any runs.</summary>
    sealed class HostTicker : Ticker
    {
        readonly UiLoop loop;
        Timer timer;
        int queued;

        public HostTicker(UiLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            // Ticks come from a 16 ms thread-pool timer, and a tick is dropped while the previous
            // one is still waiting on the UI thread. Android's ticker follows the display's
            // animator frames instead.
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref queued, 1) == 0)
                    loop.Post(() => { queued = 0; SendSignals(); }, true);
            }, null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class ScreenInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed metrics of one phone-sized screen, 411 by 891 at a factor of 2.625, so the pixel
        /// size comes to 1078.875 by 2338.875. Android reads these from the real display.
        /// </summary>
        public override Size ScaledScreenSize => new Size(411, 891);

        public override double ScalingFactor => 2.625;

        public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);
    }

    /// <summary>The styles Device.Styles names, as the Android platform provides them.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
            return resources;
        }

        static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }

    /// <summary>Counts HTTP requests in flight, so the screen waits for answers before it prints.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static IDisposable subscription;
        static int pending;

        public static int Pending => Volatile.Read(ref pending);

        public static void Start()
        {
            if (subscription == null)
                subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref pending);
            else if (e.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref pending);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
