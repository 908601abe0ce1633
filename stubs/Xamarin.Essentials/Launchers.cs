// Stand-in for Xamarin.Essentials Browser, Launcher, Email, PhoneDialer and Map: each prints one line
// saying what the phone would open. No app is installed, so app schemes such as fb:// can't be opened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored and the result is always true, unlike Xamarin.Essentials,
        /// where the mode chooses between an in-app and an external browser.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        static bool IsWeb(Uri uri) => uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;

        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(IsWeb(new Uri(uri)));

        public static Task<bool> OpenAsync(string uri)
        {
            if (!IsWeb(new Uri(uri)))
            {
                throw new FeatureNotSupportedException("No app can open " + uri);
            }
            Console.WriteLine("[launcher] " + uri);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("[email] to " + string.Join(", ", message.To ?? new List<string>()) + ": " + message.Subject);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.WriteLine("[phone] " + number);
        }
    }

    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(FormattableString.Invariant($"[map] {location.Latitude},{location.Longitude} ({options?.NavigationMode ?? NavigationMode.None})"));
            return Task.CompletedTask;
        }
    }
}
