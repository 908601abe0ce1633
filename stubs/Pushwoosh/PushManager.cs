// Stand-in for Pushwoosh (the push notification service): PushManager registers this install and keeps its tags.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pushwoosh
{
    public class PushManager
    {
        public static PushManager Instance { get; } = new PushManager();

        public string PushToken { get; private set; }

        public Dictionary<string, object> Tags { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Here the token is a random local GUID; Pushwoosh gets one from the platform's push
        /// service.
        /// </summary>
        public void Register()
        {
            if (PushToken == null)
                PushToken = Guid.NewGuid().ToString("N");
            Console.WriteLine("[push] registered " + PushToken);
        }

        public Task SendTagsAsync(TagsBundle tags)
        {
            foreach (var tag in tags.Values)
                Tags[tag.Key] = tag.Value;
            Console.WriteLine("[push] tags " + string.Join(", ", tags.Values.Select(t => t.Key + "=" + t.Value)));
            return Task.CompletedTask;
        }
    }

    public class TagsBundle
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }
    }
}
