/*
 * Client-side service layer for a membership app: it calls a remote member web service over HTTP
 * GET, reads JSON files from a content server, and wraps device features such as alerts, secure
 * storage, email, browser, maps and the dialer. Member calls share one path: a method builds a
 * path and query with QueryValue and MaximSettings.CustomerCredentials, MakeMaximRequest resolves
 * the endpoint and key from the autoconf XML on first use and sends it, XmlStringToJson turns the
 * XML reply into JSON, and JsonArrayRemoveRoot and JsonArrayAddBrackets reshape it before
 * Newtonsoft reads the StatusID-bearing object. Customer_Login or Customer_Register has to succeed
 * first, because they write the credentials that later member requests append. DemoMode and
 * GuestMode, set by Customer_Login, make many methods return canned data without a request.
 * Failures are swallowed: methods return null, false, empty values or defaults, and some show
 * translated alerts.
 */
using System;
using VelvaTra.Messages;
using Xamarin.Forms;
using System.Net.Http;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using Xamarin.Essentials;
using System.Threading.Tasks;
using NaturalSort.Extension;
using System.Net;
using System.Threading;

namespace VelvaTra
{
    /// <summary>
    /// State lives in instance fields, so a second instance starts with no endpoint, no key, no
    /// credentials and empty caches, and its member requests go out without credentials.
    /// </summary>
    public class Maxim
    {
        /// <summary>
        /// Shared by MakeMaximRequest, GetApiUrl and MakeCMSRequest; the 10-second timeout set in
        /// the constructor is the only limit on how long any of those requests waits.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Filled in two steps: GetDeviceInformation creates it with platform details and a "?"
        /// identifier, then GetDeviceUniqueIdentifier overwrites the identifier; EmailSupport and
        /// the hardware-ID registration path read it.
        /// </summary>
        private DeviceInformation _deviceInformation;
        private AppInformation _appInformation;
        /// <summary>
        /// Set by Customer_Login and Customer_Refresh and cleared by Customer_Logout; the demo
        /// paths of reward redemption and balance adjustment change its Points in memory, and
        /// Customer_Anonymise compares the typed surname against it.
        /// </summary>
        private Customer CurrentUser;
        /// <summary>
        /// Carries the autoconf and content-server locations from the constructor, the Endpoint and
        /// AuthKey that GetApiUrl fills, and CustomerCredentials, the already-escaped query
        /// fragment that login and registration write and most member requests append.
        /// </summary>
        public MaximSettings MaximSettings;
        /// <summary>
        /// Cache returned by Customer_GetContactPrefs; it is replaced only when a fetch parses, and
        /// Customer_Logout resets it to a new empty object.
        /// </summary>
        private ContactPreferences ContactPrefs = new ContactPreferences();

        /// <summary>
        /// Customer_Login sets one of these for the two built-in accounts and clears both at its
        /// start, and Customer_Logout clears them; many methods check them first and return canned
        /// results without sending a request.
        /// </summary>
        public bool DemoMode;
        public bool GuestMode;
        /// <summary>
        /// Last list stored by Machines_GetCategories; Machines_SetCategories reads it to detect an
        /// unchanged flag and updates the matching entry after a successful save.
        /// </summary>
        public List<MachineCategories> MachineCategories;
        /// <summary>
        /// Country cache for GetCountries; while it is empty each call requests the list again, and
        /// once filled it is returned without a request.
        /// </summary>
        private List<CountryPO> countries = new List<CountryPO>();

        /// <summary>
        /// Builds the settings object, the HTTP client and the app and device details; any
        /// exception is swallowed, so the instance can be left with some of these unset.
        /// </summary>
        public Maxim(string autoconfUrl, string contentServer)

        {
            try
            {
                MaximSettings = new MaximSettings
                {
                    AutoconfUrl = autoconfUrl,
                    ContentServer = contentServer
                };

                // TimeSpan(0, 0, 10) is ten seconds; a slower request ends in
                // TaskCanceledException, which MakeMaximRequest and MakeCMSRequest turn into an
                // empty string.
                _client = new HttpClient { Timeout = new TimeSpan(0, 0, 10) };

                // GetDeviceUniqueIdentifier has to run after GetDeviceInformation because it
                // writes into the object that method creates; run first, its own catch block would
                // hit a null object and the exception would escape to the constructor's catch.
                GetAppInformation();
                GetDeviceInformation();
                GetDeviceUniqueIdentifier();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the app details object before reading AppInfo, so ReturnAppVersion and
        /// EmailSupport find an object even when reading the name or version throws; those fields
        /// are then left null.
        /// </summary>
        void GetAppInformation()
        {
            _appInformation = new AppInformation();

            try
            {
                _appInformation.Version = AppInfo.VersionString;
                _appInformation.Name = AppInfo.Name;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the device details object first so later writers never find it null; a failure
        /// midway leaves the remaining fields null.
        /// </summary>
        void GetDeviceInformation()
        {
            _deviceInformation = new DeviceInformation();

            try
            {
                _deviceInformation.Manufacturer = DeviceInfo.Manufacturer;
                _deviceInformation.Model = DeviceInfo.Model;
                _deviceInformation.Platform = DeviceInfo.Platform.ToString();
                _deviceInformation.Version = DeviceInfo.Version.ToString();
                // Placeholder that GetDeviceUniqueIdentifier replaces with the platform identifier
                // or with "unknown".
                _deviceInformation.UniqueIdentifier = "?";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the platform service registered for IDevice for an identifier;
        /// DependencyService.Get returns null when none is registered, and the resulting exception,
        /// like any thrown by GetIdentifier, leaves the value "unknown".
        /// </summary>
        void GetDeviceUniqueIdentifier()
        {
            try
            {
                var device = DependencyService.Get<IDevice>();
                _deviceInformation.UniqueIdentifier = device.GetIdentifier();
            }
            catch (Exception)
            {
                _deviceInformation.UniqueIdentifier = "unknown";
            }
        }

        /// <summary>
        /// Sends a GET to the member service and returns the body, or an empty string on a
        /// non-success status, a timeout or any exception; callers treat an empty result as no
        /// response, so they cannot tell a network failure from a server error.
        /// </summary>
        async Task<string> MakeMaximRequest(string request)
        {
            // The endpoint and key are fetched lazily, on the first request or on any request
            // after a failed lookup; if the lookup fails again the URL below starts with no
            // endpoint, its send throws, and the result is the empty string.
            if (string.IsNullOrEmpty(MaximSettings.Endpoint) || string.IsNullOrEmpty(MaximSettings.AuthKey))
            {
                await GetApiUrl(MaximSettings.AutoconfUrl);
            }

            // The path already holds its "?" and query, so the key is added with "&", once as
            // KeyID and once as authKey, without escaping; for request "/x.asmx/Y?A=1" and key k
            // the URL becomes Endpoint + "/x.asmx/Y?A=1&KeyID=k&authKey=k".
            request = MaximSettings.Endpoint + request + "&KeyID=" + MaximSettings.AuthKey + "&authKey=" + MaximSettings.AuthKey;

            string content = "";

            try
            {
                // This token source is never cancelled, so only the client's timeout can end a
                // slow request.
                var cts = new CancellationTokenSource();
                var result = await _client.GetAsync(request, cts.Token);

                // Any non-2xx status gives the same empty string as a failure, so the body of an
                // error response is discarded.
                if (result.IsSuccessStatusCode)
                {
                    content = await result.Content.ReadAsStringAsync();
                    return content;
                }
                else
                {
                    return content;
                }
            }
            catch (WebException)
            {
                return content;
            }
            catch (TaskCanceledException)
            {
                return content;
            }
            catch (Exception)
            {
                return content;
            }
        }

        /// <summary>
        /// Loads the autoconf XML and copies the endpoint and connector key into MaximSettings when
        /// either is still missing; errors are swallowed and true is returned in every case, so the
        /// caller learns the outcome only from whether the settings were filled.
        /// </summary>
        async Task<bool> GetApiUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(MaximSettings.Endpoint) || string.IsNullOrEmpty(MaximSettings.AuthKey))
                {
                    // The status code is not checked; the body is parsed whatever it is, and a
                    // body that is not XML throws into the catch.
                    var result = await _client.GetAsync(url);
                    var response = await result.Content.ReadAsStringAsync();

                    if (!string.IsNullOrEmpty(response))
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver the XmlDocument does not fetch DTDs or external
                        // entities named by the downloaded document.
                        doc.XmlResolver = null;
                        doc.LoadXml(response);

                        // Takes the first text child of the first MaximHTTP and APIConnector
                        // elements; a missing or empty element throws, and because both are read
                        // before either is stored, neither setting changes then.
                        string endpoint = doc.GetElementsByTagName("MaximHTTP")[0].ChildNodes[0].Value;
                        string apiconnector = doc.GetElementsByTagName("APIConnector")[0].ChildNodes[0].Value;

                        if (!endpoint.StartsWith("http"))
                        {
                            endpoint = "https://" + endpoint;
                        }

                        MaximSettings.Endpoint = endpoint;
                        MaximSettings.AuthKey = apiconnector;
                    }
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Turns any value into an escaped query value, with null and empty both becoming an empty
        /// string; for example "a b&amp;c" becomes "a%20b%26c", so an "&amp;" in user text stays
        /// inside its own parameter.
        /// </summary>
        private static string QueryValue(object value)
        {
            string text = value?.ToString();
            return string.IsNullOrEmpty(text) ? string.Empty : Uri.EscapeDataString(text);
        }

        /// <summary>
        /// Both supported types give the same "MBL:" plus code text, and any other type gives an
        /// empty string; for code "123" the result is "MBL:123". Loyalty_RedeemVoucher strips this
        /// prefix again before sending a code.
        /// </summary>
        string GenerateBarcode(string type, string code)
        {
            string barcode = string.Empty;

            try
            {
                if (type == "code128")
                {
                    return "MBL:" + code;
                }
                else if (type == "QRcode")
                {
                    return "MBL:" + code;
                }
            }
            catch (Exception)
            {
            }

            return barcode;
        }

        /// <summary>
        /// The service returns XML whose payload is a second XML document escaped inside an outer
        /// string element; this unescapes the inner document, strips the outer wrapper and
        /// namespace attributes, and converts the rest to JSON with Newtonsoft. If any step throws,
        /// the partly cleaned text is returned, which the caller's JObject.Parse then rejects into
        /// its own catch.
        /// </summary>
        string XmlStringToJson(string str)
        {
            try
            {
                // Entity decoding runs first because the inner document arrives escaped; only
                // after it do the wrapper texts below exist in literal form to be matched.
                str = str.Replace("&gt;", ">");
                str = str.Replace("&lt;", "<");
                // Line breaks are removed so the wrapper texts, matched as single lines, are found
                // even when the server breaks lines between tags.
                str = str.Replace("\r", "");
                str = str.Replace("\n", "");
                // Three outer wrapper forms are removed together with the inner declaration; the
                // replacements are exact text, so a wrapper with a different attribute order or
                // spacing stays in place and the XML load below fails.
                str = str.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\"><?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                str = str.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?><anyType xmlns:q1=\"http://www.w3.org/2001/XMLSchema\" d1p1:type=\"q1:string\" xmlns:d1p1=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://tempuri.org/\"><?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                str = str.Replace("<anyType xmlns:q1=\"http://www.w3.org/2001/XMLSchema\" xmlns:d1p1=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://tempuri.org/\" d1p1:type=\"q1:string\"><?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                // Both attribute orders of the standard schema namespaces are removed so the
                // converted JSON carries no namespace properties.
                str = str.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                str = str.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
                // Closing tags of both wrapper forms are dropped, leaving the inner document as
                // the only root.
                str = str.Replace("</string>", "");
                str = str.Replace("</anyType>", "");
                str = str.Trim();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(str);
                // SerializeXmlNode keeps the root element name as the outer JSON property, so a
                // document rooted at CustomerPO becomes {"CustomerPO":{...}}, which is why callers
                // index the parsed object by element name. Repeated elements become arrays while a
                // lone element becomes a plain object, which JsonArrayAddBrackets later adjusts.
                str = JsonConvert.SerializeXmlNode(doc);
            }
            catch (Exception)
            {
            }

            return str;
        }

        /// <summary>
        /// Deletes every occurrence of rootName and then the last character; for
        /// {"ArrayOfVenuesPO":{"VenuesPO":[...]}} this removes the outer property name and its
        /// closing brace, leaving {"VenuesPO":[...]}. When the text becomes empty, Substring throws
        /// and the text with the names removed is returned.
        /// </summary>
        string JsonArrayRemoveRoot(string str, string rootName)
        {
            try
            {
                str = str.Replace(rootName, "");
                str = str.Substring(0, str.Length - 1);
            }
            catch (Exception)
            {
            }

            return str;
        }

        /// <summary>
        /// Wraps a lone JSON object in an array so it deserialises as a list: "[" goes in at index,
        /// then "]" goes in lastIndex characters before the end, counted after the first insert.
        /// For {"CustomerVoucherPO":{...}} with index 21 and lastIndex 1, "[" lands right after the
        /// colon and "]" right before the final brace.
        /// </summary>
        string JsonArrayAddBrackets(string str, int index, int lastIndex = -1)
        {
            try
            {
                // A "[" anywhere in the text, even inside a string value, skips both inserts,
                // which leaves an already-plural response as it is.
                if (!str.Contains("["))
                {
                    str = str.Insert(index, "[");
                    // Every call in this class passes 1 or 2 for lastIndex: 1 keeps the root
                    // object's closing brace outside the array, 2 keeps two closing braces outside
                    // it.
                    str = str.Insert(str.Length - lastIndex, "]");
                }
            }
            catch (Exception)
            {
            }

            return str;
        }

        /// <summary>
        /// Rebuilds a comma-separated address without its blank parts and decodes &amp;amp;; for
        /// "A, ,B," the parts are "A", " ", "B" and "", the blanks are skipped, and the result is
        /// "A, B". A null address throws on Split and null is returned.
        /// </summary>
        string FormatAddress(string address)
        {
            try
            {
                string[] addressBits = address.Split(',');

                address = "";

                for (int i = 0; i < addressBits.Length; i++)
                {
                    if (!string.IsNullOrEmpty(addressBits[i].Trim()))
                    {
                        address += addressBits[i];
                    }

                    // The separator goes after every non-blank part except the last one, so a
                    // non-blank part followed only by blanks leaves a trailing ", " that the Trim
                    // and EndsWith steps below remove.
                    if (i < addressBits.Length - 1 && !string.IsNullOrEmpty(addressBits[i].Trim()))
                    {
                        address += ", ";
                    }
                }

                address = address.Trim();

                if (address.EndsWith(","))
                {
                    address = address.Substring(0, address.Length - 1);
                }

                if (address.Contains("&amp;"))
                {
                    address = address.Replace("&amp;", "&");
                }
            }
            catch (Exception)
            {
            }

            return address;
        }

        /// <summary>
        /// Converts text in month/day/year hours:minutes:seconds form to day/month/year
        /// hours:minutes; text in any other form, null included, comes back unchanged. The null
        /// provider means the current culture, where "/" in both formats stands for that culture's
        /// date separator.
        /// </summary>
        string FormatDateTime(string dateString)
        {
            try
            {
                DateTime date = DateTime.ParseExact(dateString, "MM/dd/yyyy HH:mm:ss", null);
                return date.ToString("dd/MM/yyyy HH:mm");
            }
            catch (Exception)
            {
            }

            return dateString;
        }

        /// <summary>
        /// Gives "0.0.0" only when the app details object was never created; if it exists but
        /// AppInfo failed, the result is null.
        /// </summary>
        public string ReturnAppVersion()
        {
            if (_appInformation != null)
            {
                return _appInformation.Version;
            }

            return "0.0.0";
        }

        /// <summary>
        /// Only CheckConnectionStatus and the connectivity handler set this; it stays false until
        /// CheckConnectionStatus runs.
        /// </summary>
        public bool DeviceConnected { get; private set; }

        /// <summary>
        /// Raised with the new connected state on each platform connectivity change after
        /// CheckConnectionStatus has subscribed; the sender passed is null.
        /// </summary>
        public event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// Reads the current network access and subscribes to later changes; each call adds one
        /// more subscription, after which a single change runs the handler, and raises
        /// ConnectionChanged, once per call made.
        /// </summary>
        void CheckConnectionStatus()
        {
            try
            {
                // Any value other than None, such as Local or Unknown, counts as connected.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    DeviceConnected = false;
                }
                else
                {
                    DeviceConnected = true;
                }

                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                if (e.NetworkAccess == NetworkAccess.None)
                {
                    DeviceConnected = false;
                }
                else
                {
                    DeviceConnected = true;
                }

                ConnectionChanged?.Invoke(null, DeviceConnected);
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
        }

        /// <summary>
        /// Only copies the stored username and password into the given object; it does not sign in.
        /// Both come back empty when nothing is stored and null when secure storage throws.
        /// </summary>
        public async Task<Login> Customer_AutoLogin(Login login)
        {
            login.Username = await SecureStorage_Get("username");
            login.Password = await SecureStorage_Get("password");

            return login;
        }

        /// <summary>
        /// Signs out after a Yes answer, or at once when force is true, and returns whether it did;
        /// a No answer or an exception returns false with nothing changed.
        /// </summary>
        public async Task<bool> Customer_Logout(bool force = false)
        {
            try
            {
                bool confirm = false;

                if (force)
                {
                    confirm = true;
                }
                else
                {
                    confirm = await ShowYesNoQuestion(string.Empty, Translations.SignOut);
                }

                if (confirm)
                {
                    // Only these four keys are removed; the cached venues, language, app config
                    // and pending UPick6 amount stay, and MaximSettings.CustomerCredentials keeps
                    // its value until the next login or registration replaces it.
                    SecureStorage_Remove("username");
                    SecureStorage_Remove("password");
                    SecureStorage_Remove("validated");
                    SecureStorage_Remove("contactprefs");

                    DemoMode = false;
                    GuestMode = false;
                    CurrentUser = null;
                    ContactPrefs = new ContactPreferences();

                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Validates the input, handles the two built-in accounts locally, and otherwise asks the
        /// service for the member; on StatusID "0" it stores the credentials for later requests and
        /// in secure storage. Every other outcome returns null, mostly after an alert, but a
        /// malformed response returns null silently.
        /// </summary>
        public async Task<Customer> Customer_Login(string username, string password)
        {
            // Both flags are cleared before any check, so even a failed attempt leaves the
            // instance out of demo and guest mode, and CurrentUser is replaced by an empty
            // Customer.
            DemoMode = false;
            GuestMode = false;

            string _type = "CustomerPO";

            CurrentUser = new Customer();

            if (!string.IsNullOrEmpty(username))
            {
                username = username.Trim();
            }
            if (!string.IsNullOrEmpty(password))
            {
                password = password.Trim();
            }

            if (string.IsNullOrEmpty(username))
            {
                ShowMessage(string.Empty, Translations.UsernameRequired);
                return null;
            }

            if (string.IsNullOrEmpty(password))
            {
                ShowMessage(string.Empty, Translations.PasswordRequired);
                return null;
            }

            // The guest account matches its username case-sensitively and builds a fixed Customer
            // locally with no request; GuestMode then makes many other calls return empty data or
            // refuse.
            if (username == "guest@membership.example" && password == "1234")
            {
                CurrentUser = new Customer
                {
                    FirstName = "Guest",
                    Surname = "Mode",
                    Address1 = "Sample Ltd",
                    Address2 = "Sample House",
                    Address3 = "Sample Park",
                    County = "Sample County",
                    Email = "guest@membership.example",
                    FavVenueID = "1",
                    FullName = "Guest User",
                    MembershipNo = "123456789",
                    MobilePhone = "07123456789",
                    PhoneNumber = "01632960000",
                    Points = 0,
                    PostCode = "AB12CD",
                    StatusID = "0",
                    Title = "Mr",
                    Town = "Sampletown",
                    IsValidated = true
                };

                CurrentUser.MembershipBarcode = GenerateBarcode("code128", CurrentUser.MembershipNo);
                CurrentUser.FullName = CurrentUser.FirstName + " " + CurrentUser.Surname;

                GuestMode = true;

                return CurrentUser;
            }

            // The demo account compares the username lower-cased, so any casing matches; its local
            // Customer starts with 5010 points, which the demo paths of
            // Loyalty_RedeemCashMatchOffer and Loyalty_AdjustBalance change in memory.
            if (username.ToLower() == "demo@membership.example" && password == "DEMO_PASSWORD")
            {
                CurrentUser = new Customer
                {
                    FirstName = "Demo",
                    Surname = "User",
                    Address1 = "Sample Ltd",
                    Address2 = "Sample House",
                    Address3 = "Sample Park",
                    County = "Sample County",
                    Email = "demo@membership.example",
                    FavVenueID = "1",
                    FullName = "Demo User",
                    MembershipNo = "123456789",
                    MobilePhone = "07123456789",
                    PhoneNumber = "01632960000",
                    Points = 5010,
                    PostCode = "AB12CD",
                    StatusID = "0",
                    Title = "Mr",
                    Town = "Sampletown",
                    IsValidated = true
                };
                CurrentUser.MembershipBarcode = GenerateBarcode("code128", CurrentUser.MembershipNo);
                CurrentUser.FullName = CurrentUser.FirstName + " " + CurrentUser.Surname;

                DemoMode = true;

                return CurrentUser;
            }

            string usernameFixed = username.Trim();

            string passwordFixed = password.Trim();

            try
            {
                //remove spaces, slashes and backslashes from DOB field and prevent crash when using wrong dob format
                passwordFixed = passwordFixed.Replace(" ", "");
                passwordFixed = passwordFixed.Replace("\\", "");
                passwordFixed = passwordFixed.Replace("/", "");

                // The password is a date of birth typed day first; eight digits are reordered to
                // year, month, day and four digits to month, day. Tracing "dd/MM/yyyy": the
                // removals give "ddMMyyyy", Substring(4,4) is "yyyy", Substring(2,2) is "MM",
                // Substring(0,2) is "dd", so "yyyyMMdd" is sent. Other lengths are sent as typed.
                if (passwordFixed.Length == 8)
                {
                    passwordFixed = passwordFixed.Substring(4, 4) + passwordFixed.Substring(2, 2) + passwordFixed.Substring(0, 2);
                }
                else if (passwordFixed.Length == 4)
                {
                    passwordFixed = passwordFixed.Substring(2, 2) + passwordFixed.Substring(0, 2);
                }

                // Both values pass through QueryValue, so characters such as "&" or spaces are
                // escaped rather than splitting the query.
                StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCustomer?MembershipNo=" + QueryValue(usernameFixed) + "&Password=" + QueryValue(passwordFixed));

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    // If the converted JSON has no CustomerPO property, indexing gives null and
                    // ToObject throws into the catch, so the method returns null without an alert.
                    CurrentUser = obj[_type].ToObject<Customer>();

                    if (CurrentUser.StatusID == "0")
                    {
                        // Later member requests authenticate with the membership number and
                        // password echoed back by the server, escaped once here, not with what the
                        // user typed.
                        MaximSettings.CustomerCredentials = "MembershipNo=" + QueryValue(CurrentUser.MembershipNo) + "&Password=" + QueryValue(CurrentUser.Password);
                        CurrentUser.MembershipBarcode = GenerateBarcode("code128", CurrentUser.MembershipNo);
                        CurrentUser.FullName = CurrentUser.FirstName + " " + CurrentUser.Surname;

                        // The stored values are the trimmed input before the date reordering, so
                        // replaying them through this method reorders them again the same way.
                        SecureStorage_Add("username", username);
                        SecureStorage_Add("password", password);

                        return CurrentUser;
                    }
                    else if (CurrentUser.StatusID == "-3000" || CurrentUser.StatusID == "-3010")
                    {
                        // These two status codes are treated as wrong details; every other
                        // non-zero status shows the generic request problem alert.
                        ShowMessage(string.Empty, Translations.InvalidLoginDetails);
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RequestProblem);
                    }
                }
                else
                {
                    ShowMessage(string.Empty, Translations.UnableToConnect);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Re-reads the member record with the stored credentials and returns it only on StatusID
        /// "0"; demo and guest sessions get the in-memory user back. It needs a prior successful
        /// login or registration, because MaximSettings.CustomerCredentials is the whole query it
        /// sends.
        /// </summary>
        public async Task<Customer> Customer_Refresh()
        {
            string _type = "CustomerPO";

            try
            {
                if (DemoMode || GuestMode)
                {
                    return CurrentUser;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCustomer?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    // CurrentUser is overwritten by whatever the server sent before its status is
                    // checked, so a non-zero status leaves that record in place while the method
                    // returns null.
                    CurrentUser = obj[_type].ToObject<Customer>();

                    if (CurrentUser.StatusID == "0")
                    {
                        CurrentUser.MembershipBarcode = GenerateBarcode("code128", CurrentUser.MembershipNo);
                        CurrentUser.FullName = CurrentUser.FirstName + " " + CurrentUser.Surname;

                        return CurrentUser;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Validates the form, registers through SignUp or SignUpWithHWID, and on StatusID "0"
        /// stores the new member's credentials and returns the record; CurrentUser and the demo and
        /// guest flags are not touched here. Every failure returns null, known status codes with a
        /// specific alert.
        /// </summary>
        public async Task<Customer> Customer_Register(Register register, bool hardwareID, string lang = "", bool onlineUsername = false, bool validatePostcode = true)
        {
            string _type = "CustomerPO";

            // Email, postcode and both phone numbers are checked only when filled in, so blanks
            // pass; the age check always runs, and the first failing check shows its alert and
            // ends the method.
            Customer customer = new Customer();

            //validation

            try
            {
                //email

                if (!string.IsNullOrEmpty(register.Email) && !Validators.IsValidEmail(register.Email))
                {
                    ShowMessage(string.Empty, Translations.InvalidEmail);
                    return null;
                }

                //postcode

                if (validatePostcode)
                {
                    if (!string.IsNullOrEmpty(register.Postcode) && !Validators.IsValidPostcode(register.Postcode))
                    {
                        ShowMessage(string.Empty, Translations.InvalidPostcode);
                        return null;
                    }
                }

                //mobile

                if (!string.IsNullOrEmpty(register.Mobile) && !Validators.IsValidPhoneNumber(register.Mobile))
                {
                    ShowMessage(string.Empty, Translations.InvalidMobilePhone);
                    return null;
                }

                //phone

                if (!string.IsNullOrEmpty(register.HomeTelephone) && !Validators.IsValidPhoneNumber(register.HomeTelephone))
                {
                    ShowMessage(string.Empty, Translations.InvalidHomePhone);
                    return null;
                }

                //over18

                if (!Validators.IsOver18(register.Dob))
                {
                    ShowMessage(string.Empty, Translations.RegisterAgeCheckFail);
                    return null;
                }

                // Two forms of the same birth date: the stored "ddMMyyyy" is what Customer_Login's
                // eight-digit branch turns back into "yyyyMMdd" at later sign-in, and the sent one
                // becomes "yyyy MM dd" through the Substring calls below, with spaces that
                // QueryValue escapes as %20.
                string dateOfBirthStore = register.Dob.ToString("ddMMyyyy");

                string dateOfBirthValue = register.Dob.ToString("yyyyMMdd");
                dateOfBirthValue = dateOfBirthValue.Substring(0, 4) + " " + dateOfBirthValue.Substring(4, 2) + " " + dateOfBirthValue.Substring(6, 2);

                string actionName = "SignUp";

                // A hardware-ID sign-up uses a different action and also appends the device
                // identifier below, which may be "unknown" when none could be read.
                if (hardwareID)
                {
                    actionName = "SignUpWithHWID";
                }

                // A null FavClub throws here and, like every other exception, ends the method with
                // null and no alert.
                StringBuilder customerRequest = new StringBuilder("/customers.asmx/" + actionName + "?title=" + QueryValue(register.Title) + "&firstname=" + QueryValue(register.Firstname) + "&surname=" + QueryValue(register.Surname) + "&address1=" + QueryValue(register.Address1) + "&address2=" + QueryValue(register.Address2) + "&address3=" + QueryValue(register.Address3) + "&town=" + QueryValue(register.Town) + "&county=" + QueryValue(register.County) + "&postcode=" + QueryValue(register.Postcode) + "&hometelephone=" + QueryValue(register.HomeTelephone) + "&mobiletelephone=" + QueryValue(register.Mobile) + "&email=" + QueryValue(register.Email) + "&birthdate=" + QueryValue(dateOfBirthValue) + "&VenueID=" + QueryValue(register.FavClub.VenueID));

                // The lang argument and register.NationalityID both write a NationalityID
                // parameter; when both are set the query carries it twice, the lang value first.
                if (!string.IsNullOrEmpty(lang))
                {
                    customerRequest = customerRequest.Insert(customerRequest.Length, "&NationalityID=" + QueryValue(lang));
                }

                if (!string.IsNullOrEmpty(register.NationalityID))
                {
                    customerRequest = customerRequest.Insert(customerRequest.Length, "&NationalityID=" + QueryValue(register.NationalityID));
                }

                if (!string.IsNullOrEmpty(register.Occupation))
                {
                    customerRequest = customerRequest.Insert(customerRequest.Length, "&Occupation=" + QueryValue(register.Occupation));
                }

                if (onlineUsername)
                {
                    // The OnlineUsername parameter is sent with an empty value; only its presence
                    // varies with the flag.
                    customerRequest.Append("&OnlineUsername=");
                }
                if (hardwareID)
                {
                    customerRequest = customerRequest.Insert(customerRequest.Length, "&HWID=" + QueryValue(_deviceInformation.UniqueIdentifier));
                }

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    customer = obj[_type].ToObject<Customer>();

                    if (customer.StatusID == "0")
                    {
                        MaximSettings.CustomerCredentials = "MembershipNo=" + QueryValue(customer.MembershipNo) + "&Password=" + QueryValue(customer.Password);
                        customer.MembershipBarcode = GenerateBarcode("code128", customer.MembershipNo);
                        customer.FullName = customer.FirstName + " " + customer.Surname;

                        // Secure storage gets the membership number and the ddMMyyyy birth date,
                        // so Customer_AutoLogin can later feed them back through Customer_Login.
                        SecureStorage_Add("username", customer.MembershipNo);
                        SecureStorage_Add("password", dateOfBirthStore);

                        return customer;
                    }
                    else if (customer.StatusID == "-13130")
                    {
                        // -13130 is reported as already registered on this device, and -13030 or
                        // -13060 as already registered with these details; any other non-zero
                        // status gets the generic alert.
                        ShowMessage(string.Empty, Translations.AlreadyRegisteredWithDevice);
                    }
                    else if (customer.StatusID == "-13030" || customer.StatusID == "-13060")
                    {
                        ShowMessage(string.Empty, Translations.AlreadyRegisteredWithDetails);
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RequestProblem);
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Checks the same optional fields as registration, then sends the whole profile with the
        /// stored credentials and returns true on StatusID "0". Demo and guest sessions get true
        /// after validation without a request, and the passed Customer is never changed here.
        /// </summary>
        public async Task<bool> Customer_UpdateAccount(Customer customer, bool onlineUsername = false, bool validatePostcode = true)
        {
            string _type = "CustomerDataChangePO";

            Status status = new Status();

            try
            {
                //email

                if (!string.IsNullOrEmpty(customer.Email) && !Validators.IsValidEmail(customer.Email))
                {
                    ShowMessage(string.Empty, Translations.InvalidEmail);
                    return false;
                }

                //postcode

                if (validatePostcode)
                {
                    if (!string.IsNullOrEmpty(customer.PostCode) && !Validators.IsValidPostcode(customer.PostCode))
                    {
                        ShowMessage(string.Empty, Translations.InvalidPostcode);
                        return false;
                    }
                }

                //mobile

                if (!string.IsNullOrEmpty(customer.MobilePhone) && !Validators.IsValidPhoneNumber(customer.MobilePhone))
                {
                    ShowMessage(string.Empty, Translations.InvalidMobilePhone);
                    return false;
                }

                //phone

                if (!string.IsNullOrEmpty(customer.PhoneNumber) && !Validators.IsValidPhoneNumber(customer.PhoneNumber))
                {
                    ShowMessage(string.Empty, Translations.InvalidHomePhone);
                    return false;
                }

                // The validation above still runs for demo and guest sessions, so they see the
                // same field alerts as members.
                if (DemoMode || GuestMode)
                {
                    return true;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/ChangeCustomerDetailsFull?" + "firstname=" + QueryValue(customer.FirstName) + "&surname=" + QueryValue(customer.Surname) + "&address1=" + QueryValue(customer.Address1) + "&address2=" + QueryValue(customer.Address2) + "&address3=" + QueryValue(customer.Address3) + "&town=" + QueryValue(customer.Town) + "&county=" + QueryValue(customer.County) + "&postcode=" + QueryValue(customer.PostCode) + "&hometelephone=" + QueryValue(customer.PhoneNumber) + "&mobilephone=" + QueryValue(customer.MobilePhone) + "&emailaddress=" + QueryValue(customer.Email) + "&facebookID=" + QueryValue(customer.FaceBookID) + "&favvenueid=" + QueryValue(customer.FavVenueID));

                // Unlike Occupation, NationalityID is only checked for null, so an empty value is
                // sent as an empty parameter.
                if (customer.NationalityID != null)
                {
                    customerRequest.Append("&NationalityID=" + QueryValue(customer.NationalityID));
                }
                if (!string.IsNullOrEmpty(customer.Occupation))
                {
                    customerRequest.Append("&occupation=" + QueryValue(customer.Occupation));
                }
                if (onlineUsername)
                {
                    customerRequest.Append("&OnlineUsername=");
                }

                // The credentials fragment, escaped when it was built, is appended as it is after
                // the profile fields.
                customerRequest.Append("&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        return true;
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RequestProblem);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns true when the service reports StatusID "0" for the stored credentials and false
        /// on any other status, an empty response or an exception; demo and guest sessions count as
        /// signed in without a request.
        /// </summary>
        public async Task<bool> Customer_IsSignedIn()
        {
            string _type = "IsSignedInPO";

            Status status = new Status();

            try
            {
                if (DemoMode || GuestMode)
                {
                    return true;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/IsSignedIn?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Records visit minutes for a venue; date and minutes go out as given, escaped but not
        /// checked, and demo and guest sessions get true without a request.
        /// </summary>
        public async Task<bool> Customer_UpdateAttendance(string venueSSID, string date, string minutes)
        {
            string _type = "AddVisitPO";

            Status status = new Status();

            try
            {
                if (DemoMode || GuestMode)
                {
                    return true;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/RegisterCustomerMinutes?" + "venueSSID=" + QueryValue(venueSSID) + "&VisitDate=" + QueryValue(date) + "&Minutes=" + QueryValue(minutes) + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the cached preferences object, refreshed from the service when the call parses;
        /// a failed call returns whatever was cached before, and demo and guest sessions get the
        /// cache without a request.
        /// </summary>
        public async Task<ContactPreferences> Customer_GetContactPrefs()
        {
            string _type = "ChannelPreferencesPO";

            try
            {
                if (DemoMode || GuestMode)
                {
                    return ContactPrefs;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCustomerChannelPreferences?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    ContactPrefs = obj[_type].ToObject<ContactPreferences>();
                }
            }
            catch (Exception)
            {
            }

            return ContactPrefs;
        }

        /// <summary>
        /// Sends all five channel flags and, on StatusID "0", shows the optional success alert and
        /// records in secure storage that preferences were set; the ContactPrefs cache is not
        /// updated, so Customer_GetContactPrefs has to run again to reflect the change.
        /// </summary>
        public async Task<bool> Customer_SetContactPrefs(ContactPreferences contactPreferences, bool showMessage = true)
        {
            string _type = "ChannelPreferencesPO";

            Status status = new Status();

            try
            {
                if (DemoMode || GuestMode)
                {
                    if (showMessage)
                    {
                        ShowMessage(string.Empty, Translations.AccountUpdated);
                    }

                    return true;
                }

                // The five flag values go out through ToString without QueryValue; the Other flag
                // travels as the Telephone parameter and PushBroadcast as Push.
                StringBuilder customerRequest = new StringBuilder("/customers.asmx/SetCustomerChannelPreferences?" + "Mail=" + contactPreferences.DirectMail.ToString() + "&Email=" + contactPreferences.Email.ToString() + "&SMS=" + contactPreferences.SMS.ToString() + "&Push=" + contactPreferences.PushBroadcast.ToString() + "&Telephone=" + contactPreferences.Other.ToString() + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        if (showMessage)
                        {
                            ShowMessage(string.Empty, Translations.AccountUpdated);
                        }

                        SecureStorage_Add("contactprefs", "true");

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the balance text exactly as the service sent it in Response, "0.00" for demo and
        /// guest sessions, and an empty string on any failure, so an empty result means no balance
        /// was read.
        /// </summary>
        public async Task<string> Customer_GetBeeCredit()
        {
            string _type = "DecimalPO";

            StatusInt status = new StatusInt();

            try
            {
                if (DemoMode || GuestMode)
                {
                    return "0.00";
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCustomerBalance?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<StatusInt>();

                    if (status.StatusID == "0")
                    {
                        return status.Response;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Saves the language tag for the member; the tag is sent escaped, and demo and guest
        /// sessions get true without a request.
        /// </summary>
        public async Task<bool> Customer_UpdateLanguage(string culture)
        {
            string _type = "StatusResponsePO";

            Status status = new Status();

            try
            {
                if (DemoMode || GuestMode)
                {
                    return true;
                }

                StringBuilder customerRequest = new StringBuilder("/customers.asmx/SetLanguagePreference?" + "Langtag=" + QueryValue(culture) + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Asks two Yes/No questions and then for the surname, and sends the request only when the
        /// typed surname matches CurrentUser's, ignoring case. Success returns true without an
        /// alert and without signing out; every failure returns false, most with an alert.
        /// </summary>
        public async Task<bool> Customer_Anonymise()
        {
            string _type = "BooleanPO";

            Status status = new Status();

            string surname = string.Empty;

            try
            {
                if (DemoMode || GuestMode)
                {
                    ShowMessage(string.Empty, Translations.AccountCannotBeDeleted);
                    return false;
                }

                bool confirm = await ShowYesNoQuestion("", Translations.AccountDeletion);

                if (confirm)
                {
                    bool confirm2 = await ShowYesNoQuestion("", Translations.AccountDeletionCheck);

                    if (confirm2)
                    {
                        // DisplayPromptAsync returns null when the prompt is cancelled, so the
                        // ToLower call below throws and the catch shows the cannot-delete alert.
                        surname = await ShowPrompt("", Translations.EnterSurnameDeletion);

                        if (surname.ToLower() == CurrentUser.Surname.ToLower())
                        {
                            StringBuilder customerRequest = new StringBuilder("/customers.asmx/AnonymiseCustomer?" + "Surname=" + QueryValue(surname) + "&" + MaximSettings.CustomerCredentials);

                            string response = await MakeMaximRequest(customerRequest.ToString());

                            if (!string.IsNullOrEmpty(response))
                            {
                                response = XmlStringToJson(response);
                                JObject obj = JObject.Parse(response);
                                status = obj[_type].ToObject<Status>();

                                if (status.StatusID == "0")
                                {
                                    return true;
                                }
                                else
                                {
                                    ShowMessage("", Translations.CannotDeleteAccount);
                                    return false;
                                }
                            }
                            else
                            {
                                ShowMessage("", Translations.CannotDeleteAccount);
                            }
                        }
                        else
                        {
                            ShowMessage("", Translations.IncorrectSurname);
                        }
                    }
                }
            }
            catch (Exception)
            {
                ShowMessage("", Translations.CannotDeleteAccount);
            }

            return false;
        }

        /// <summary>
        /// Fetches the venue list for a brand, falls back to the raw response cached in secure
        /// storage when the request gives nothing, and returns the venues with formatted addresses
        /// sorted by site name; an empty list comes back when neither source has data or the text
        /// does not parse.
        /// </summary>
        public async Task<List<Venue>> Venues_Get(string brand)
        {
            string _type = "VenuesPO";

            List<Venue> Venues = new List<Venue>();

            try
            {
                StringBuilder venueRequest = new StringBuilder("/venues.asmx/GetVenues?brand=" + QueryValue(brand));

                string response = await MakeMaximRequest(venueRequest.ToString());

                if (string.IsNullOrEmpty(response))
                {
                    response = await SecureStorage_Get("venues");
                }

                if (!string.IsNullOrEmpty(response))
                {
                    // The raw XML is written back before conversion, whether it came from the
                    // network or the cache, so the cache holds the last non-empty text seen.
                    SecureStorage_Add("venues", response);

                    response = XmlStringToJson(response);
                    // Converted text {"ArrayOfVenuesPO":{"VenuesPO":[...]}} becomes
                    // {"VenuesPO":[...]}, so VenuesPO is the property read below.
                    response = JsonArrayRemoveRoot(response, "{\"ArrayOfVenuesPO\":");

                    JObject obj = JObject.Parse(response);

                    Venues = obj[_type].ToObject<List<Venue>>();

                    foreach (Venue v in Venues)
                    {
                        v.SiteAddress = FormatAddress(v.SiteAddress);
                    }

                    // Sorting comes after address formatting and is by SiteName only.
                    Venues = Venues.OrderBy(v => v.SiteName).ToList();
                }
            }
            catch (Exception)
            {
            }

            return Venues;
        }

        /// <summary>
        /// Returns venues in input order with the favourite moved to the front; with a search text
        /// only venues whose name or address contains it, ignoring case, are kept. For venues A(1),
        /// B(2), C(3), favourite "2" and no search, the result is B, A, C.
        /// </summary>
        public List<Venue> Venues_Filter(List<Venue> venues, string searchText, string favVenueID)
        {
            List<Venue> venueFilter = new List<Venue>();

            try
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    foreach (Venue v in venues)
                    {
                        if (v.VenueID == favVenueID)
                        {
                            venueFilter.Insert(0, v);
                        }
                        else
                        {
                            venueFilter.Add(v);
                        }
                    }
                }
                else
                {
                    foreach (Venue v in venues)
                    {
                        // A venue with a null name or address throws here; the catch returns the
                        // venues matched so far.
                        if (v.SiteName.ToUpper().Contains(searchText.ToUpper()) || v.SiteAddress.ToUpper().Contains(searchText.ToUpper()))
                        {
                            if (v.VenueID == favVenueID)
                            {
                                venueFilter.Insert(0, v);
                            }
                            else
                            {
                                venueFilter.Add(v);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return venueFilter;
        }

        /// <summary>
        /// Returns the venue with the given ID, else the first venue; for an empty list Find gives
        /// null, venues[0] throws, and null is returned, while a null list returns a new empty
        /// Venue.
        /// </summary>
        public Venue Venues_GetFavourite(List<Venue> venues, string venueID)
        {
            Venue venue = new Venue();

            try
            {
                venue = venues.Find(v => v.VenueID == venueID);

                if (venue == null)
                {
                    venue = venues[0];
                }
            }
            catch (Exception)
            {
            }

            return venue;
        }

        /// <summary>
        /// Asks before changing the customer's favourite venue and saves it through
        /// Customer_UpdateAccount without postcode validation; guest sessions are refused, and
        /// picking the current favourite shows an alert.
        /// </summary>
        public async Task<bool> Venues_SetFavourite(Customer customer, Venue venue)
        {
            try
            {
                if (GuestMode)
                {
                    ShowMessage("", Translations.NotAvailableGuestMode);
                    return false;
                }

                if (customer.FavVenueID != venue.VenueID)
                {
                    bool confirm = await ShowYesNoQuestion(string.Empty, Translations.Set + " " + venue.SiteName + " " + Translations.AsYourFavVenue);

                    if (confirm)
                    {
                        // The passed Customer gets the new ID before the save, so it keeps that ID
                        // even when Customer_UpdateAccount then fails.
                        customer.FavVenueID = venue.VenueID;

                        if (DemoMode || GuestMode)
                        {
                            return true;
                        }

                        bool updateAccountResult = await Customer_UpdateAccount(customer, false, false);

                        if (updateAccountResult)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    ShowMessage(string.Empty, Translations.VenueAlreadyFav);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Demo sessions report 2 vouchers and guest sessions 0; otherwise the count comes from the
        /// customer's voucher list, and any failure counts as 0.
        /// </summary>
        public async Task<int> Loyalty_GetVouchersCount()
        {
            string _type = "CustomerVoucherPO";

            try
            {
                if (DemoMode)
                {
                    return 2;
                }

                if (GuestMode)
                {
                    return 0;
                }

                StringBuilder voucherRequest = new StringBuilder("/customers.asmx/GetCustomerVouchers?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(voucherRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    response = JsonArrayRemoveRoot(response, "{\"ArrayOfCustomerVoucherPO\":");
                    // 21 is the length of {"CustomerVoucherPO":, so "[" goes right after the
                    // colon; with lastIndex 1 the "]" lands before the final brace, turning a
                    // single voucher object into a one-item array.
                    response = JsonArrayAddBrackets(response, 21, 1);

                    JObject obj = JObject.Parse(response);

                    List<CustomerVoucher> vouchers = obj[_type].ToObject<List<CustomerVoucher>>();

                    // A null list and a list whose only entry has VoucherTemplateID "0" both count
                    // as no vouchers.
                    if (vouchers == null)
                    {
                        return 0;
                    }
                    else if (vouchers.Count == 1 && vouchers[0].VoucherTemplateID == "0")
                    {
                        return 0;
                    }
                    else
                    {
                        return vouchers.Count;
                    }
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Demo sessions get two fixed vouchers, guest sessions null rather than an empty list, and
        /// members one template per listed voucher; a failure partway returns the templates loaded
        /// so far.
        /// </summary>
        public async Task<List<VoucherTemplate>> Loyalty_GetVouchers()
        {
            string _type = "CustomerVoucherPO";

            List<VoucherTemplate> Vouchers = new List<VoucherTemplate>();

            try
            {
                if (GuestMode)
                {
                    return null;
                }

                if (DemoMode)
                {
                    //card1
                    Vouchers.Add(new VoucherTemplate
                    {
                        BarCode = "123456789",
                        Title = "Free cup of coffee",
                        Description = "Free hot beverage any weekday morning",
                        Terms = "Only one per customer subject to managers discretion",
                    
                        DisplayBarcode = true,
                        DisplayQRcode = false,
                        DisplayTextCode = false,

                        StartDate = DateTime.Today.ToShortDateString(),
                        ExpiryDate = DateTime.Today.AddDays(1).ToShortDateString(),
                        HasTimes = false,
                        ImageURL = "http://content.example:8808/Spin/Test/voucher.png",
                        IsQRCode = "",
                        MaximumUses = "1",
                        PrintFromTime = DateTime.Now,
                        PrintToTime = DateTime.Now,
                        SessionTemplateID = "0",
                        Stakable = "false",
                        StatusID = "0",
                        Supressed = false,
                        UsesRemaining = "1",
                        ValidInSiteID = "0",
                        ValidInSites = "0",
                        VoucherTemplateID = "0",
                    });

                    //card2
                    Vouchers.Add(new VoucherTemplate
                    {
                        BarCode = "987654321",
                        Title = "£5 Cash Match",
                        Description = "Spend £5 and get another £5 on paper tickets",
                        Terms = "Only one per customer subject to managers discretion",
                    
                        DisplayBarcode = true,
                        DisplayQRcode = false,
                        DisplayTextCode = false,

                        StartDate = DateTime.Today.ToShortDateString(),
                        ExpiryDate = DateTime.Today.AddDays(1).ToShortDateString(),
                        HasTimes = false,
                        ImageURL = "http://content.example:8808/Spin/Test/voucherSmall.jpg",
                        IsQRCode = "",
                        MaximumUses = "1",
                        PrintFromTime = DateTime.Now,
                        PrintToTime = DateTime.Now,
                        SessionTemplateID = "0",
                        Stakable = "false",
                        StatusID = "0",
                        Supressed = false,
                        UsesRemaining = "1",
                        ValidInSiteID = "0",
                        ValidInSites = "0",
                        VoucherTemplateID = "0",
                    });
                }
                else
                {
                    StringBuilder voucherRequest = new StringBuilder("/customers.asmx/GetCustomerVouchers?" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(voucherRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        response = JsonArrayRemoveRoot(response, "{\"ArrayOfCustomerVoucherPO\":");
                        response = JsonArrayAddBrackets(response, 21, 1);

                        JObject obj = JObject.Parse(response);
                        List<CustomerVoucher> vouchers = obj[_type].ToObject<List<CustomerVoucher>>();

                        //get each voucher template
                        foreach (CustomerVoucher v in vouchers)
                        {
                            // Each template needs its own request, made one after another; IDs
                            // that are null or "0" are skipped, and a template request that fails
                            // still adds the blank VoucherTemplate that Loyalty_GetVoucherTemplate
                            // returns.
                            if (v.VoucherTemplateID != null && v.VoucherTemplateID != "0")
                            {
                                Vouchers.Add(await Loyalty_GetVoucherTemplate(v.VoucherTemplateID));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Vouchers;
        }

        /// <summary>
        /// Loads one voucher template, prefixes its barcode with "MBL:", reformats its dates with
        /// FormatDateTime, decodes &amp;amp; in its texts and turns the barcode display on; on
        /// failure a blank template is returned.
        /// </summary>
        public async Task<VoucherTemplate> Loyalty_GetVoucherTemplate(string voucherTemplateId)
        {
            string _type = "VoucherTemplatePO";

            VoucherTemplate Voucher = new VoucherTemplate();

            try
            {
                StringBuilder voucherRequest = new StringBuilder("/customers.asmx/GetVoucher?" + "VoucherTemplateID=" + QueryValue(voucherTemplateId) + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(voucherRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);

                    Voucher = obj[_type].ToObject<VoucherTemplate>();

                    Voucher.BarCode = "MBL:" + Voucher.BarCode;

                    Voucher.StartDate = FormatDateTime(Voucher.StartDate);
                    Voucher.ExpiryDate = FormatDateTime(Voucher.ExpiryDate);

                    // A null Title, Description or Terms throws here; the template then comes back
                    // with barcode and dates already changed and the remaining fields as received.
                    Voucher.Title = Voucher.Title.Replace("&amp;", "&");
                    Voucher.Description = Voucher.Description.Replace("&amp;", "&");
                    Voucher.Terms = Voucher.Terms.Replace("&amp;", "&");

                    Voucher.DisplayBarcode = true;
                }
            }
            catch (Exception)
            {
            }

            return Voucher;
        }

        /// <summary>
        /// Demo sessions are refused; otherwise the user types a redemption code, and an empty or
        /// cancelled entry returns false without a request or alert.
        /// </summary>
        public async Task<bool> Loyalty_RedeemVoucher(string voucherCode)
        {
            string _type = "RedeemVoucherPO";

            Status status = new Status();

            try
            {
                if (DemoMode)
                {
                    ShowMessage(string.Empty, Translations.DemoVoucherRedeem);
                    return false;
                }

                string code = await ShowPrompt(string.Empty, Translations.VoucherRedeem);

                if (!string.IsNullOrEmpty(code))
                {
                    // Removes the "MBL:" prefix that Loyalty_GetVoucherTemplate and
                    // GenerateBarcode add, so the service gets the bare barcode.
                    voucherCode = voucherCode.Replace("MBL:", "");

                    StringBuilder voucherRequest = new StringBuilder("/customers.asmx/RedeemVoucher?" + "VoucherBarCode=" + QueryValue(voucherCode) + "&RedemptionCode=" + QueryValue(code) + "&" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(voucherRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        JObject obj = JObject.Parse(response);

                        status = obj[_type].ToObject<Status>();

                        if (status.StatusID == "0")
                        {
                            ShowMessage(string.Empty, Translations.VoucherRedeemed);
                            return true;
                        }
                        else
                        {
                            ShowMessage(string.Empty, Translations.VoucherRedeemCodeIncorrect);
                            return false;
                        }
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RequestProblem);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Converts the customer's SG vouchers into VoucherTemplate objects for display; demo and
        /// guest sessions get an empty list, and a failure returns the vouchers converted so far.
        /// </summary>
        public async Task<List<VoucherTemplate>> Loyalty_GetSGVouchers()
        {
            string _type = "SGVoucherPO";

            List<VoucherTemplate> Vouchers = new List<VoucherTemplate>();

            try
            {
                if (DemoMode || GuestMode)
                {
                    Vouchers = new List<VoucherTemplate>();
                }
                else
                {
                    StringBuilder voucherRequest = new StringBuilder("/customers.asmx/GetSGVouchers?" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(voucherRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        // The wrapper comes off in steps: the SGVoucherListPO name and last
                        // character, then the Vouchers name, then a trailing status text that
                        // matches only when StatusID is "0" and StatusDesc is null; the brackets
                        // then go in after the first colon.
                        response = JsonArrayRemoveRoot(response, "{\"SGVoucherListPO\":");
                        response = response.Replace("{\"Vouchers\":", "");
                        response = response.Replace(",\"StatusID\":\"0\",\"StatusDesc\":null}", "");
                        int index = response.IndexOf(":");
                        response = JsonArrayAddBrackets(response, index + 1, 1);

                        JObject obj = JObject.Parse(response);
                        List<SGVoucherTemplate> sgVouchers = obj[_type].ToObject<List<SGVoucherTemplate>>();

                        foreach (SGVoucherTemplate sgv in sgVouchers)
                        {
                            // Start dates longer than ten characters keep only their first ten
                            // characters.
                            if (!string.IsNullOrEmpty(sgv.StartDate) && sgv.StartDate.Length > 10)
                            {
                                try
                                {
                                    sgv.StartDate = sgv.StartDate.Substring(0, 10);
                                }
                                catch (Exception) { }
                            }

                            VoucherTemplate tempVoucher = new VoucherTemplate
                            {
                                BarCode = sgv.Code,
                                Description = sgv.Offer,
                                Title = sgv.Title,
                                StartDate = sgv.StartDate,
                                ExpiryDate = sgv.Expiry,
                                ImageURL = sgv.ImageUri,
                                Terms = sgv.Validity
                            };

                            // DisplayFormat chooses what the voucher shows: "1" text, "2" barcode,
                            // "3" barcode and text, "4" QR code, "5" QR code and text; any other
                            // value leaves all three flags false. The code does not get the "MBL:"
                            // prefix here.
                            switch (sgv.DisplayFormat)
                            {
                                case "1":
                                    tempVoucher.DisplayTextCode = true;
                                    break;
                                case "2":
                                    tempVoucher.DisplayBarcode = true;
                                    break;
                                case "3":
                                    tempVoucher.DisplayBarcode = true;
                                    tempVoucher.DisplayTextCode = true;
                                    break;
                                case "4":
                                    tempVoucher.DisplayQRcode = true;
                                    break;
                                case "5":
                                    tempVoucher.DisplayQRcode = true;
                                    tempVoucher.DisplayTextCode = true;
                                    break;
                            }

                            Vouchers.Add(tempVoucher);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Vouchers;
        }

        /// <summary>
        /// Demo and guest sessions get two fixed offers needing 5000 and 10000 points; members get
        /// the service's list, or an empty list when the request or parse fails.
        /// </summary>
        public async Task<List<CashMatchOffer>> Loyalty_GetCashMatchOffers(string brand)
        {
            string _type = "CashMatchPO";

            List<CashMatchOffer> offers = new List<CashMatchOffer>();

            try
            {
                if (DemoMode || GuestMode)
                {
                    offers.Add(new CashMatchOffer
                    {
                        CashMatchID = "0",
                        CashMatchText = "£5 Cash Match",
                        CashMatchValue = "Demo voucher",
                        PointsRequired = 5000,
                        StatusID = "0",
                        ValidityDays = "1",
                        VoucherImage = "http://content.example:8808/Spin/Test/reward.jpg",
                        VoucherOffer = "Demo Offer",
                        VoucherTitle = "Demo title",
                        VoucherTerms = "Demo terms"
                    });

                    offers.Add(new CashMatchOffer
                    {
                        CashMatchID = "0",
                        CashMatchText = "£10 Cash Match",
                        CashMatchValue = "Demo voucher",
                        PointsRequired = 10000,
                        StatusID = "0",
                        ValidityDays = "1",
                        VoucherImage = "http://content.example:8808/Spin/Test/reward.jpg",
                        VoucherOffer = "Demo Offer",
                        VoucherTitle = "Demo title",
                        VoucherTerms = "Demo terms"
                    });
                }
                else
                {
                    StringBuilder cashMatchRequest = new StringBuilder("/customers.asmx/GetCustomerCashMatchOffers?" + "brand=" + QueryValue(brand) + "&" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(cashMatchRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        response = JsonArrayRemoveRoot(response, "{\"ArrayOfCashMatchPO\":");

                        JObject obj = JObject.Parse(response);

                        offers = obj[_type].ToObject<List<CashMatchOffer>>();
                    }
                }
            }
            catch (Exception)
            {
            }

            return offers;
        }

        /// <summary>
        /// Checks the points locally, asks for confirmation, then redeems; demo sessions only
        /// deduct the points from CurrentUser. It returns false silently when the offer has no ID
        /// or the user answers No, and shows an alert when points are short or the request fails.
        /// </summary>
        public async Task<bool> Loyalty_RedeemCashMatchOffer(CashMatchOffer cashMatchOffer, int points, bool showSuccess = true)
        {
            string _type = "RedeemCashMatchPO";

            Status status = new Status();

            try
            {
                if (!string.IsNullOrEmpty(cashMatchOffer.CashMatchID))
                {
                    if (points >= cashMatchOffer.PointsRequired)
                    {
                        if (await ShowYesNoQuestion(string.Empty, Translations.RedeemAreYouSure + " " + cashMatchOffer.CashMatchText + " " + Translations.For + " " + cashMatchOffer.PointsRequired + " " + Translations.Points + "?"))
                        {
                            if (DemoMode)
                            {
                                // Only the in-memory user changes, so the next Customer_Refresh in
                                // demo mode returns the reduced total.
                                CurrentUser.Points = CurrentUser.Points - cashMatchOffer.PointsRequired;

                                if (showSuccess)
                                {
                                    ShowMessage(string.Empty, Translations.DemoRewardRedeemed);
                                }

                                return true;
                            }

                            StringBuilder cashMatchRequest = new StringBuilder("/customers.asmx/RedeemCashMatchOffer?" + "CashMatchID=" + QueryValue(cashMatchOffer.CashMatchID) + "&" + MaximSettings.CustomerCredentials);

                            string response = await MakeMaximRequest(cashMatchRequest.ToString());

                            if (!string.IsNullOrEmpty(response))
                            {
                                response = XmlStringToJson(response);

                                JObject obj = JObject.Parse(response);

                                status = obj[_type].ToObject<Status>();

                                if (status.StatusID == "0")
                                {
                                    if (showSuccess)
                                    {
                                        ShowMessage(string.Empty, Translations.RewardRedeemed);
                                    }

                                    return true;
                                }
                                else
                                {
                                    ShowMessage(string.Empty, Translations.RequestProblem);
                                    return false;
                                }
                            }
                            else
                            {
                                ShowMessage(string.Empty, Translations.RequestProblem);
                            }
                        }
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RewardNotEnoughPoints);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the first wallet whose GameTitle equals gameName exactly, null when none matches
        /// or the call fails, null for guests, and a one-credit wallet for demo sessions.
        /// </summary>
        public async Task<CustomerWallet> Loyalty_GetCustomerWallet(string gameName)
        {
            string _type = "MobileGameCreditsPO";

            try
            {
                if (GuestMode)
                {
                    return null;
                }

                if (DemoMode)
                {
                    return new CustomerWallet
                    {
                        GameTitle = gameName,
                        Credit = 1
                    };
                }

                StringBuilder gameRequest = new StringBuilder("/Games.asmx/GetCustomerWallets?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(gameRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    response = JsonArrayRemoveRoot(response, "{\"ArrayOfMobileGameCreditsPO\":");

                    JObject obj = JObject.Parse(response);

                    List<CustomerWallet> wallets = obj[_type].ToObject<List<CustomerWallet>>();

                    foreach (CustomerWallet wallet in wallets)
                    {
                        if (wallet.GameTitle == gameName)
                        {
                            return wallet;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Spends a game token after checks: disabled games and games without credit show an alert,
        /// and play needs a Yes answer. Demo sessions get true without a request; a No answer, an
        /// empty response or a non-zero status return false without an alert.
        /// </summary>
        public async Task<bool> Loyalty_UpdateCustomerWallet(LoyaltyGame game, string value)
        {
            string _type = "MobileGameCreditsPO";

            Status status = new Status();

            try
            {
                if (game.Enabled)
                {
                    if (game.Credit > 0)
                    {
                        // This question text is fixed English, unlike the other alerts, which come
                        // from Translations.
                        bool play = await ShowYesNoQuestion(string.Empty, "Use 1 game token to play this game?");

                        if (play)
                        {
                            if (DemoMode)
                            {
                                return true;
                            }

                            StringBuilder gameRequest = new StringBuilder("/Games.asmx/GameCreditUpdate?" + "WalletID=" + QueryValue(game.WalletID) + "&GameID=" + QueryValue(game.GameID) + "&Value=" + QueryValue(value) + "&" + MaximSettings.CustomerCredentials);

                            string response = await MakeMaximRequest(gameRequest.ToString());

                            if (!string.IsNullOrEmpty(response))
                            {
                                response = XmlStringToJson(response);

                                JObject obj = JObject.Parse(response);

                                status = obj[_type].ToObject<Status>();

                                if (status.StatusID == "0")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.NotEnoughTokensToPlayGame);
                        return false;
                    }
                }
                else
                {
                    ShowMessage(string.Empty, Translations.GameDisabled);
                    return false;
                }
            }
            catch (Exception)
            {
                ShowMessage(string.Empty, Translations.RequestProblem);
            }

            return false;
        }

        /// <summary>
        /// Adds amount to any pending amount saved under UPick6 and sends the total as one
        /// adjustment; when the total is zero or less nothing is sent or stored and false is
        /// returned. For 50 earned with 30 pending, 80 is sent, and if that call fails, 80 is saved
        /// for the next attempt.
        /// </summary>
        public async Task<bool> Loyalty_AdjustBalance(int amount, string reason)
        {
            string _type = "AdjustCustomerRewardsPO";

            Status status = new Status();

            int previous = 0;
            // TryParse leaves previous at 0 when nothing is stored, the text is not a number, or
            // secure storage returned null.
            int.TryParse(await SecureStorage_Get("UPick6"), out previous);

            amount = amount + previous;

            if (amount > 0)
            {
                try
                {
                    if (DemoMode || GuestMode)
                    {
                        // Demo and guest sessions only add to CurrentUser's points, and the stored
                        // pending amount stays untouched.
                        CurrentUser.Points = CurrentUser.Points + amount;
                        return true;
                    }

                    StringBuilder rewardsRequest = new StringBuilder("/customers.asmx/AdjustCustomerRewardsBalance?" + "Amount=" + amount.ToString() + "&Reason=" + QueryValue(reason) + "&" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(rewardsRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);

                        JObject obj = JObject.Parse(response);

                        status = obj[_type].ToObject<Status>();

                        if (status.StatusID == "0")
                        {
                            // The stored pending amount is cleared only on success. A rejected
                            // call, or one that gets no response, stores the combined total.
                            SecureStorage_Remove("UPick6");
                            return true;
                        }
                        else
                        {
                            SecureStorage_Add("UPick6", amount.ToString());
                            return false;
                        }
                    }
                    else
                    {
                        SecureStorage_Add("UPick6", amount.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the member's spin games, empty for demo and guest sessions or on failure; the
        /// response passes through several fixed-offset cuts before it parses.
        /// </summary>
        public async Task<List<MBSGamePO>> Spin_GetGames()
        {
            string _type = "MBSGamePO";

            List<MBSGamePO> Games = new List<MBSGamePO>();

            try
            {
                if (DemoMode || GuestMode)
                {
                    Games = new List<MBSGamePO>();
                }
                else
                {
                    StringBuilder gameRequest = new StringBuilder("/games.asmx/GetSpinGames?" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(gameRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        response = JsonArrayRemoveRoot(response, "{\"MBSGamesListPO\":");
                        // After the root removal a fixed 42-character prefix and the final
                        // character are cut off; the text left has to start with {"MBSGamePO": for
                        // the bracket step that follows.
                        response = response.Substring(42);
                        response = response.Substring(0, response.Length - 1);
                        // 13 is the length of {"MBSGamePO":, so a single game object is wrapped in
                        // an array before the list deserialises.
                        response = JsonArrayAddBrackets(response, 13, 1);

                        JObject obj = JObject.Parse(response);

                        Games = obj[_type].ToObject<List<MBSGamePO>>();

                        return Games;
                    }
                }
            }
            catch (Exception)
            {
            }

            return Games;
        }

        /// <summary>
        /// Plays one spin game and returns the parsed result; demo and guest sessions get an empty
        /// result object, and failures return the blank object created at the start.
        /// </summary>
        public async Task<MBSPlayResultPO> Spin_PlayGame(string gameID)
        {
            string _type = "MBSPlayResultPO";

            MBSPlayResultPO MBSResult = new MBSPlayResultPO();

            try
            {
                if (DemoMode || GuestMode)
                {
                    MBSResult = new MBSPlayResultPO
                    {
                        
                    };
                }
                else
                {
                    StringBuilder gameRequest = new StringBuilder("/games.asmx/PlaySpinGame?GameID=" + QueryValue(gameID) + "&" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(gameRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);

                        JObject obj = JObject.Parse(response);

                        MBSResult = obj[_type].ToObject<MBSPlayResultPO>();
                    }
                }
            }
            catch (Exception)
            {
            }

            return MBSResult;
        }

        /// <summary>
        /// Claims the prizes of a play and returns them as a list, empty for demo and guest
        /// sessions or on failure.
        /// </summary>
        public async Task<List<MBSPrizeResult>> Spin_DeliverPrize(string playID)
        {
            string _type = "MBSPrize";

            List<MBSPrizeResult> MBSPrizeResults = new List<MBSPrizeResult>();

            try
            {
                if (DemoMode || GuestMode)
                {
                    MBSPrizeResults = new List<MBSPrizeResult>();
                }
                else
                {
                    StringBuilder gameRequest = new StringBuilder("/games.asmx/DeliverSpinPrize?PlayID=" + QueryValue(playID) + "&" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(gameRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        // Each JsonArrayRemoveRoot call also drops the last character, so the two
                        // calls remove both property names and two closing braces; the status text
                        // is then cut, and 12, the length of {"MBSPrize":, puts the "[" after its
                        // colon.
                        response = JsonArrayRemoveRoot(response, "{\"MBSPrizeListPO\":");
                        response = JsonArrayRemoveRoot(response, "{\"Prizes\":");
                        response = response.Replace(",\"StatusID\":\"0\",\"StatusDesc\":null", "");
                        response = JsonArrayAddBrackets(response, 12, 1);

                        JObject obj = JObject.Parse(response);

                        MBSPrizeResults = obj[_type].ToObject<List<MBSPrizeResult>>();
                    }
                }
            }
            catch (Exception)
            {
            }

            return MBSPrizeResults;
        }

        /// <summary>
        /// True only when the service answers StatusID "0" with Response "1"; any other answer, an
        /// empty response or an exception gives false. Demo and guest sessions are not
        /// special-cased and send the request too.
        /// </summary>
        public async Task<bool> Promo_CheckCode(string code)
        {
            string _type = "IntegerPO";

            StatusInt status = new StatusInt();

            try
            {
                StringBuilder promoRequest = new StringBuilder("/customers.asmx/CheckPromoCode?" + "PromoCode=" + QueryValue(code) + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(promoRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);

                    status = obj[_type].ToObject<StatusInt>();

                    if (status.StatusID == "0")
                    {
                        if (status.Response == "1")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Same result rules as Promo_CheckCode, but through the GiveMePromoVoucher action.
        /// </summary>
        public async Task<bool> Promo_GetVoucher(string code)
        {
            string _type = "IntegerPO";

            StatusInt status = new StatusInt();

            try
            {
                StringBuilder promoRequest = new StringBuilder("/customers.asmx/GiveMePromoVoucher?" + "PromoCode=" + QueryValue(code) + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(promoRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);

                    status = obj[_type].ToObject<StatusInt>();

                    if (status.StatusID == "0")
                    {
                        if (status.Response == "1")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Turns the member's leaflets into Promotion items carrying only title and image; a
        /// failure returns the items added so far.
        /// </summary>
        public async Task<List<Promotion>> CustomerLeaflets_Get()
        {
            List<Promotion> Promotions = new List<Promotion>();

            try
            {
                StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCustomerLeaflets?" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    response = JsonArrayRemoveRoot(response, "{\"MBLeafletsPO\":");

                    // The last ":{" marks the start of the innermost object; "[" goes after its
                    // colon and "]" two characters before the end, which wraps a single leaflet so
                    // the PromoLeaflets list property can read it.
                    int index = response.LastIndexOf(":{");
                    response = JsonArrayAddBrackets(response, index + 1, 2);

                    PromoLeaflets leaflets = JsonConvert.DeserializeObject<PromoLeaflets>(response);

                    if (leaflets != null)
                    {
                        foreach (MBLeafletPO leaflet in leaflets.Leaflets.MBLeafletPO)
                        {
                            Promotions.Add(new Promotion()
                            {
                                IsPromotion = true,
                                Description = "",
                                Tag = "",
                                Title = leaflet.Title,
                                ImageURL = leaflet.ImageUrl
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Promotions;
        }

        /// <summary>
        /// Returns the member's machine categories and also stores them in MachineCategories; demo
        /// sessions get four fixed categories, all unselected.
        /// </summary>
        public async Task<List<MachineCategories>> Machines_GetCategories()
        {
            string _type = "MachineCategoriesPO";

            List<MachineCategories> categories = new List<MachineCategories>();

            try
            {
                // The guest return happens before the store below, so MachineCategories keeps its
                // earlier value for guests.
                if (GuestMode)
                {
                    return categories;
                }

                if (DemoMode)
                {
                    categories.Add(new MachineCategories
                    {
                        StatusID = "0",
                        MachineID = "1",
                        MachineCategoryName = "Category 1",
                        CustomerSelected = false
                    });

                    categories.Add(new MachineCategories
                    {
                        StatusID = "0",
                        MachineID = "2",
                        MachineCategoryName = "Category 2",
                        CustomerSelected = false
                    });

                    categories.Add(new MachineCategories
                    {
                        StatusID = "0",
                        MachineID = "3",
                        MachineCategoryName = "Category 3",
                        CustomerSelected = false
                    });

                    categories.Add(new MachineCategories
                    {
                        StatusID = "0",
                        MachineID = "4",
                        MachineCategoryName = "Category 4",
                        CustomerSelected = false
                    });
                }
                else
                {
                    StringBuilder categoriesRequest = new StringBuilder("/customers.asmx/GetMachineCategories?" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(categoriesRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        response = JsonArrayRemoveRoot(response, "{\"ArrayOfMachineCategoriesPO\":");

                        JObject obj = JObject.Parse(response);

                        categories = obj[_type].ToObject<List<MachineCategories>>();
                    }
                }
            }
            catch (Exception) { }

            // A failed fetch stores the empty list here, replacing any earlier categories.
            MachineCategories = categories;

            return categories;
        }

        /// <summary>
        /// Saves one category's selected flag, which the passed object already holds in its new
        /// state. With ask true the user confirms enabling or disabling; with ask false the call is
        /// skipped when the cached entry already has that state. On success the cached entry is
        /// updated to match.
        /// </summary>
        public async Task<bool> Machines_SetCategories(MachineCategories machineCategories, bool ask = true)
        {
            string _type = "SetCustomerFavouriteMachinePO";

            Status status = new Status();

            try
            {
                if (ask)
                {
                    if (machineCategories.CustomerSelected)
                    {
                        if (!await ShowYesNoQuestion(string.Empty, Translations.Enable + " " + machineCategories.MachineCategoryName + "?"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!await ShowYesNoQuestion(string.Empty, Translations.Disable + " " + machineCategories.MachineCategoryName + "?"))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //determine if any change was made, if no change, dont make update

                    foreach (MachineCategories mc in MachineCategories)
                    {
                        // This needs MachineCategories from an earlier Machines_GetCategories
                        // call; if it is null the loop throws and the catch shows the request
                        // problem alert.
                        if (mc.MachineID == machineCategories.MachineID && mc.CustomerSelected == machineCategories.CustomerSelected)
                        {
                            return false;
                        }
                    }
                }

                if (DemoMode || GuestMode)
                {
                    return true;
                }

                // MachineChosen goes out as the bool's ToString, "True" or "False", without
                // QueryValue.
                StringBuilder customerRequest = new StringBuilder("/customers.asmx/SetCustomerFavouriteMachineFlag?" + "MachineID=" + QueryValue(machineCategories.MachineID) + "&MachineChosen=" + machineCategories.CustomerSelected.ToString() + "&" + MaximSettings.CustomerCredentials);

                string response = await MakeMaximRequest(customerRequest.ToString());

                if (!string.IsNullOrEmpty(response))
                {
                    response = XmlStringToJson(response);
                    JObject obj = JObject.Parse(response);
                    status = obj[_type].ToObject<Status>();

                    if (status.StatusID == "0")
                    {
                        foreach (MachineCategories mc in MachineCategories)
                        {
                            if (mc.MachineID == machineCategories.MachineID)
                            {
                                mc.CustomerSelected = machineCategories.CustomerSelected;
                            }
                        }

                        return true;
                    }
                    else
                    {
                        ShowMessage(string.Empty, Translations.RequestProblem);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                ShowMessage(string.Empty, Translations.RequestProblem);
            }

            return false;
        }

        /// <summary>
        /// Returns the stored culture name, empty when none is stored and null when storage fails.
        /// </summary>
        public async Task<string> Language_GetStored()
        {
            return await SecureStorage_Get("Language");
        }

        /// <summary>
        /// Applies the culture to Translations, then stores it; an unknown culture name makes the
        /// CultureInfo constructor throw out of this method before anything is stored.
        /// </summary>
        public void Language_Change(string culture)
        {
            Translations.Culture = new CultureInfo(culture);

            SecureStorage_Add("Language", culture);
        }

        /// <summary>
        /// Fetches the country list once and keeps it in the countries field; while the field is
        /// empty every call retries, and any failure returns the field as it stands.
        /// </summary>
        public async Task<List<CountryPO>> GetCountries()
        {
            try
            {
                if (countries == null || countries.Count == 0)
                {
                    StringBuilder customerRequest = new StringBuilder("/customers.asmx/GetCountries?" + MaximSettings.CustomerCredentials);

                    string response = await MakeMaximRequest(customerRequest.ToString());

                    if (!string.IsNullOrEmpty(response))
                    {
                        response = XmlStringToJson(response);
                        response = JsonArrayRemoveRoot(response, "{\"CountriesPO\":");

                        int index = response.LastIndexOf(":{");
                        response = JsonArrayAddBrackets(response, index + 1, 2);

                        CountryList countryList = JsonConvert.DeserializeObject<CountryList>(response);

                        if (countryList != null)
                        {
                            // A missing Countries object makes this throw into the catch, leaving
                            // the field unchanged.
                            countries = countryList.Countries.CountryPO;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return countries;
        }

        /// <summary>
        /// Fetches content-server files with the shared client; like MakeMaximRequest it returns an
        /// empty string on a non-success status, a timeout or any exception.
        /// </summary>
        async Task<string> MakeCMSRequest(string request)
        {
            string content = "";

            try
            {
                // The current local time is added as a query value so each request's URL differs;
                // the text is not escaped, its form follows the device culture, and the "?"
                // assumes the location has no query of its own.
                request = request + "?timestamp=" + DateTime.Now.ToString();

                // Writes each content URL to the console.
                Console.Write(request);

                var cts = new CancellationTokenSource();
                var result = await _client.GetAsync(request, cts.Token);

                if (result.IsSuccessStatusCode)
                {
                    content = await result.Content.ReadAsStringAsync();
                    return content;
                }
                else
                {
                    return content;
                }
            }
            catch (WebException)
            {
                return content;
            }
            catch (TaskCanceledException)
            {
                return content;
            }
            catch (Exception)
            {
                return content;
            }
        }

        /// <summary>
        /// Loads the app config JSON, falling back to the copy in secure storage, and returns its
        /// first ConfigSettings entry; when neither source gives usable data, a default object with
        /// MinVersion "0.0.0" is returned.
        /// </summary>
        public async Task<ConfigSettings> GetAppSettings(string location)
        {
            ConfigSettings setting = new ConfigSettings();

            setting.MinVersion = "0.0.0";

            try
            {
                if (!string.IsNullOrEmpty(location))
                {
                    //load via http calls
                    string json = await MakeCMSRequest(MaximSettings.ContentServer + location);

                    if (string.IsNullOrEmpty(json))
                    {
                        //load from cache
                        json = await SecureStorage_Get("appconfig");
                    }

                    if (!string.IsNullOrEmpty(json))
                    {
                        AppConfigSettings appConfig = new AppConfigSettings();

                        appConfig = JsonConvert.DeserializeObject<AppConfigSettings>(json);

                        // The JSON is cached only after it deserialised, so text that fails to
                        // parse never replaces the stored copy.
                        SecureStorage_Add("appconfig", json);

                        return appConfig.ConfigSettings[0];
                    }
                }
            }
            catch (Exception)
            {
            }

            return setting;
        }

        /// <summary>
        /// Loads a JSON document from the content server with no secure-storage fallback; a failure
        /// returns an empty list, while a file without a document property returns null.
        /// </summary>
        public async Task<List<JsonDocumentItem>> GetJsonDocument(string location)
        {
            List<JsonDocumentItem> items = new List<JsonDocumentItem>();

            try
            {
                if (!string.IsNullOrEmpty(location))
                {
                    //load via http calls
                    string json = await MakeCMSRequest(MaximSettings.ContentServer + location);

                    if (!string.IsNullOrEmpty(json))
                    {
                        JsonDocument list = new JsonDocument();

                        list = JsonConvert.DeserializeObject<JsonDocument>(json);

                        return list.document;
                    }
                }
            }
            catch (Exception)
            {
            }

            return items;
        }

        /// <summary>
        /// Loads a venue config with the same network-then-cache pattern as GetAppSettings, using
        /// the location path itself as the storage key; a failure returns a new empty
        /// VenueConfigSettings.
        /// </summary>
        public async Task<VenueConfigSettings> GetVenueConfig(string location)
        {
            VenueConfigSettings setting = new VenueConfigSettings();

            try
            {
                if (!string.IsNullOrEmpty(location))
                {
                    //load via http calls
                    string json = await MakeCMSRequest(MaximSettings.ContentServer + location);

                    if (string.IsNullOrEmpty(json))
                    {
                        //load from cache
                        json = await SecureStorage_Get(location);
                    }

                    if (!string.IsNullOrEmpty(json))
                    {
                        VenueConfigSettings venueConfig = new VenueConfigSettings();

                        venueConfig = JsonConvert.DeserializeObject<VenueConfigSettings>(json);

                        SecureStorage_Add(location, json);

                        return venueConfig;
                    }
                }
            }
            catch (Exception)
            {
            }

            return setting;
        }

        /// <summary>
        /// Returns the first message whose start and end times of day bracket the current local
        /// time, or an empty string; only the time-of-day parts of the two DateTimes are compared,
        /// and nothing is cached.
        /// </summary>
        public async Task<string> GetTimedMessage(string location)
        {
            string message = "";

            try
            {
                if (!string.IsNullOrEmpty(location))
                {
                    //load via http calls
                    string json = await MakeCMSRequest(MaximSettings.ContentServer + location);

                    if (!string.IsNullOrEmpty(json))
                    {
                        TimedMessages list = new TimedMessages();

                        list = JsonConvert.DeserializeObject<TimedMessages>(json);

                        TimeSpan currentTime = DateTime.Now.TimeOfDay;

                        foreach (TimedMessage tm in list.TimedMessageList)
                        {
                            // Both ends are inclusive: for a window from 09:00 to 17:00, 17:00
                            // itself still matches and 17:00:01 does not.
                            if (currentTime >= tm.StartTime.TimeOfDay)
                            {
                                if (currentTime <= tm.EndTime.TimeOfDay)
                                {
                                    message = tm.Message;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return message;
        }

        /// <summary>
        /// Loads the promotion list with the network-then-cache pattern keyed by location; a
        /// failure returns an empty list.
        /// </summary>
        public async Task<List<Promotion>> GetPromotions(string location)
        {
            List<Promotion> items = new List<Promotion>();

            try
            {
                if (!string.IsNullOrEmpty(location))
                {
                    //load via http calls
                    string json = await MakeCMSRequest(MaximSettings.ContentServer + location);

                    if (string.IsNullOrEmpty(json))
                    {
                        //load from cache
                        json = await SecureStorage_Get(location);
                    }

                    if (!string.IsNullOrEmpty(json))
                    {
                        PromotionList list = new PromotionList();

                        list = JsonConvert.DeserializeObject<PromotionList>(json);

                        SecureStorage_Add(location, json);

                        return list.Promotions;
                    }
                }
            }
            catch (Exception)
            {
            }

            return items;
        }

        /// <summary>
        /// async void: callers continue as soon as the alert is requested, without waiting for it
        /// to close, and an exception here is not caught by any caller's try.
        /// </summary>
        public async void ShowMessage(string header, string message)
        {
            await Application.Current.MainPage.DisplayAlert(header, message, Translations.OK);
        }

        /// <summary>
        /// Returns true for the Yes button and false for No.
        /// </summary>
        public async Task<bool> ShowYesNoQuestion(string header, string message)
        {
            return await Application.Current.MainPage.DisplayAlert(header, message, Translations.Yes, Translations.No);
        }

        /// <summary>
        /// Returns true for Confirm and false for Cancel.
        /// </summary>
        public async Task<bool> ShowConfirmCancelQuestion(string header, string message)
        {
            return await Application.Current.MainPage.DisplayAlert(header, message, Translations.Confirm, Translations.Cancel);
        }

        /// <summary>
        /// Returns the entered text, or null when the user cancels.
        /// </summary>
        public async Task<string> ShowPrompt(string header, string message)
        {
            return await Application.Current.MainPage.DisplayPromptAsync(header, message, Translations.Confirm, Translations.Cancel);
        }

        /// <summary>
        /// Opens the device mail composer with one recipient; an empty recipient shows the
        /// not-available alert, and a missing mail feature or any other error is ignored.
        /// </summary>
        public async Task SendEmail(string subject, string body, string recipient)
        {
            try
            {
                if (!string.IsNullOrEmpty(recipient))
                {
                    var message = new EmailMessage
                    {
                        Subject = subject,
                        Body = body,
                        To = new List<string> { recipient }
                    };

                    await Email.ComposeAsync(message);
                }
                else
                {
                    ShowMessage("", Translations.NotAvailable);
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a support email to the given address or a fixed default, with app name and version
        /// in the subject and device details pre-filled in the body for the user to continue.
        /// </summary>
        public async Task EmailSupport(string email = "")
        {
            try
            {
                string address = "appdev@membership.example";

                if (!string.IsNullOrEmpty(email))
                {
                    address = email;
                }

                var message = new EmailMessage
                {
                    Subject = _appInformation.Name + " (v" + _appInformation.Version + ") Support",
                    Body = "Device: " + _deviceInformation.Manufacturer + " " + _deviceInformation.Model + Environment.NewLine + "Platform: " + _deviceInformation.Platform + " " + _deviceInformation.Version + Environment.NewLine + "Message: " + Environment.NewLine,
                    To = new List<string> { address }
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An invalid or relative webPage makes the Uri constructor throw, and that, like any
        /// browser failure, is ignored; external opens the system browser rather than the in-app
        /// one.
        /// </summary>
        public async Task OpenBrowser(string webPage, bool external = false)
        {
            try
            {
                Uri uri = new Uri(webPage);

                if (external)
                {
                    await Browser.OpenAsync(uri, BrowserLaunchMode.External);
                }
                else
                {
                    await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Launches appPrefix + parameter when the device can open it, else opens fallbackURL in
        /// the browser; it returns true when either was started and false when neither could be
        /// tried or an error occurred.
        /// </summary>
        public async Task<bool> OpenApp(string appPrefix, string parameter, string fallbackURL = "")
        {
            try
            {
                //check for nulls
                if (!string.IsNullOrEmpty(appPrefix) && !string.IsNullOrEmpty(parameter))
                {
                    if (await Launcher.CanOpenAsync(appPrefix + parameter))
                    {
                        await Launcher.OpenAsync(appPrefix + parameter);

                        return true;
                    }
                    else
                    {
                        //send to web if possible

                        if (!string.IsNullOrEmpty(fallbackURL))
                        {
                            // OpenBrowser swallows its own failures, so true is returned even when
                            // the fallback page did not open.
                            await OpenBrowser(fallbackURL, false);

                            return true;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(fallbackURL))
                    {
                        await OpenBrowser(fallbackURL, false);

                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Opens the maps app with driving directions; unlike the other launchers it has no try, so
        /// failures reach the caller.
        /// </summary>
        public async Task GetDirections(double latitude, double longitude)
        {
            var location = new Location(latitude, longitude);

            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };

            await Map.OpenAsync(location, options);
        }

        /// <summary>
        /// Dials the number; an empty number and an unsupported dialer show alerts, while other
        /// errors are ignored.
        /// </summary>
        public void MakePhoneCall(string number)
        {
            try
            {
                if (!string.IsNullOrEmpty(number))
                {
                    PhoneDialer.Open(number);
                }
                else
                {
                    ShowMessage("", Translations.NotAvailable);
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (FeatureNotSupportedException)
            {
                ShowMessage("", Translations.FeatureNotSupported);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// async void and not awaited by callers, so the write may finish after they return; empty
        /// names or values are never written, and errors are ignored.
        /// </summary>
        public async void SecureStorage_Add(string name, string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                {
                    await SecureStorage.SetAsync(name, value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives the stored text, an empty string when the key is absent, and null when storage
        /// throws; callers that test with IsNullOrEmpty treat both the same.
        /// </summary>
        public async Task<string> SecureStorage_Get(string name)
        {
            try
            {
                string response = await SecureStorage.GetAsync(name);

                if (response == null)
                {
                    response = string.Empty;
                }
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes one key; the result of the removal and any error are ignored.
        /// </summary>
        public void SecureStorage_Remove(string name)
        {
            try
            {
                SecureStorage.Remove(name);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears every entry this app keeps in secure storage, including credentials, caches and
        /// the pending UPick6 amount; errors are ignored.
        /// </summary>
        public void SecureStorage_RemoveAll()
        {
            try
            {
                SecureStorage.RemoveAll();
            }
            catch (Exception)
            {
            }
        }
    }
}
