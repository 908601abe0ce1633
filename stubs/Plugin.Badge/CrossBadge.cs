// Stand-in for Plugin.Badge (the app icon's badge): CrossBadge.Current keeps the count and prints it.
using System;

namespace Plugin.Badge
{
    public class CrossBadge
    {
        public static CrossBadge Current { get; } = new CrossBadge();

        public int Count { get; private set; }

        public void SetBadge(int badgeNumber)
        {
            Count = badgeNumber;
            Console.WriteLine("[badge] " + badgeNumber);
        }

        public void ClearBadge()
        {
            Count = 0;
            Console.WriteLine("[badge] cleared");
        }
    }
}
