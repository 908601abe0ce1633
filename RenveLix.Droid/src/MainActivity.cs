using System;
using System.IO;
using System.Threading.Tasks;
using FormsHost;
using RenveLix.Resources;
using VelvaTra;
using Xamarin.Forms;

namespace RenveLix.Droid
{
    /// <summary>
    /// The Android head's start, on the stand-in screen: registers this platform's implementations,
    /// sets the screen metrics the app lays out with, and starts the app reading commands from stdin.
    /// </summary>
    public static class MainActivity
    {
        public static void Main()
        {
            using (var host = Start(Console.Out))
                host.RunConsole(Console.In, Console.IsInputRedirected);
        }

        public static Host Start(TextWriter output)
        {
            var host = new Host(output);
            DependencyService.RegisterSingleton<IDevice>(new DeviceIdentifier());
            DependencyService.RegisterSingleton<IPostNotificationPermissionService>(new PostNotificationPermissionService(host));

            App.screenWidth = 411;
            App.screenHeight = 891;
            App.safeAreaTop = 24;
            App.safeAreaBottom = 0;
            App.safeAreaLeft = 0;
            App.safeAreaRight = 0;

            host.Start(() => new App());
            return host;
        }
    }

    /// <summary>This device's identifier: made once and kept in the user's app data, as the phone keeps its id.</summary>
    public class DeviceIdentifier : IDevice
    {
        public string GetIdentifier()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RenveLix", "device-id");
            if (File.Exists(file))
                return File.ReadAllText(file).Trim();
            string id = Guid.NewGuid().ToString("N").Substring(0, 16);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, id);
            return id;
        }
    }

    public class PostNotificationPermissionService : IPostNotificationPermissionService
    {
        readonly Host host;

        public PostNotificationPermissionService(Host host)
        {
            this.host = host;
        }

        public Task<bool> CheckAndRequestPermissions()
        {
            host.Print("(the app asked for permission to post notifications: allowed)");
            return Task.FromResult(true);
        }
    }
}
