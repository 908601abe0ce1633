/*
 * A plain settings object with no logic. It holds the app's version and minimum version, plus the
 * links, switches and per-venue list that ConfigSettings in Settings.cs also carries.
 * ConfigSettings has MinVersion and Motd where this class has AppVersionMin and MotdURL, and only
 * ConfigSettings has Pick6prizes.
 */
using System.Collections.Generic;
using VelvaTra;

namespace RenveLix.Controllers
{
    /// <summary>
    /// The app's settings: its version and what the content server's app.json gives.
    /// </summary>
    public class AppSettings
    {
        public string AppVersion { get; set; }
        public string AppVersionMin { get; set; }
        public string MotdURL { get; set; }
        public string FacebookURL { get; set; }
        public string FacebookID { get; set; }
        public string TwitterURL { get; set; }
        public string GambleAwareURL { get; set; }
        public string PrivacyURL { get; set; }
        public bool PlayForPoints { get; set; }
        public string Pick6universe { get; set; }
        public List<VenueConfigSettings> VenueSettings { get; set; }
    }
}
