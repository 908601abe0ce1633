// Stand-in for Xamarin.Essentials SecureStorage: the values are kept in a JSON file of the user's
// (RENVELIX_STORAGE names another file), so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("RENVELIX_STORAGE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RenveLix", "securestorage.json");
                }
                return path;
            }
        }

        static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            string path = FilePath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            // The values are written as plain indented JSON, unlike Xamarin.Essentials, which
            // encrypts them with the platform's keystore.
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out string value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                bool removed = values.Remove(key);
                if (removed)
                {
                    Save(values);
                }
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (gate)
            {
                Save(new Dictionary<string, string>());
            }
        }
    }
}
