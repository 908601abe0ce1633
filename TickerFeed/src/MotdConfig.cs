/*
 * Root of the feed JSON; the ticker reads only its first message.
 */
using System.Collections.Generic;

namespace TickerFeed
{
    public class MotdConfig
    {
        public List<Motd> motd { get; set; }
    }
}
