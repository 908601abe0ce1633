/*
 * Configuration and reference-data types: connection settings, device and app information, the
 * IDevice interface, the content server's app.json, per-venue settings, key/value content
 * documents, timed messages and promotions. Apart from IDevice they are plain property bags with
 * no logic. DeviceIdentifier in MainActivity.cs implements IDevice.
 */
using System.Collections.Generic;

namespace VelvaTra
{
    public class MaximSettings
    {
        public string AutoconfUrl { get; set; }
        public string ContentServer { get; set; }
        public string Endpoint { get; set; }
        public string AuthKey { get; set; }
        public string CustomerCredentials { get; set; }
    }

    public class DeviceInformation
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public string UniqueIdentifier { get; set; }
    }

    public class AppInformation
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// The platform's stable identifier of this device, registered with DependencyService.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// In MainActivity.cs, DeviceIdentifier makes a 16-character id once, stores it in a file
        /// under local app data, and returns that file's trimmed text on later calls. Callers
        /// therefore get the same value across runs.
        /// </summary>
        string GetIdentifier();
    }

    /// <summary>
    /// app.json on the content server: {"ConfigSettings":[{...}]}.
    /// </summary>
    public class AppConfigSettings
    {
        /// <summary>
        /// A list, though the app.json shape above has one object in it.
        /// </summary>
        public List<ConfigSettings> ConfigSettings { get; set; }
    }

    public class ConfigSettings
    {
        /// <summary>
        /// MinVersion is a string, so comparing it with a version needs parsing, not plain string
        /// order.
        /// </summary>
        public string MinVersion { get; set; }
        public string Motd { get; set; }
        public string FacebookURL { get; set; }
        public string FacebookID { get; set; }
        public string TwitterURL { get; set; }
        public string GambleAwareURL { get; set; }
        public string PrivacyURL { get; set; }
        public bool PlayForPoints { get; set; }
        public string Pick6universe { get; set; }
        public string Pick6prizes { get; set; }
        public List<VenueConfigSettings> VenueSettings { get; set; }
    }

    public class VenueConfigSettings
    {
        public string VenueID { get; set; }
        public string TimesAndPrices { get; set; }
        public string FoodMenu { get; set; }
        public string Booking { get; set; }
    }

    /// <summary>
    /// A content document: {"document":[{"key":..,"value":..}]}.
    /// </summary>
    public class JsonDocument
    {
        /// <summary>
        /// The lower-case names match the document's keys as written, document, key and value.
        /// </summary>
        public List<JsonDocumentItem> document { get; set; }
    }

    public class JsonDocumentItem
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    public class TimedMessages
    {
        public List<TimedMessage> TimedMessageList { get; set; }
    }

    public class TimedMessage
    {
        /// <summary>
        /// Each message has a DateTime window; nothing in this type checks that EndTime comes after
        /// StartTime.
        /// </summary>
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
        public string Message { get; set; }
    }

    public class PromotionList
    {
        public List<Promotion> Promotions { get; set; }
    }

    public class Promotion
    {
        public bool IsPromotion { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public string ImageURL { get; set; }
    }
}
