/*
 * Acts as the single view model behind the app's pages. It wraps one _maxim service object and
 * exposes bindable properties, ICommands and async helpers for sign-in and account editing, venue
 * lookup, vouchers and points rewards, the UPick6 game wallet, gallery images, social links, push
 * tags and a UK location check. Most operations call _maxim and then write results back through
 * property setters, so RaisePropertyChanged updates bindings. The cached venue list, the current
 * account, contact preferences and Pick6game are shared across methods. For that reason, settings
 * should be loaded by GetAppSettings and a user signed in before the loyalty, game and venue URL
 * helpers are used. Most methods swallow exceptions and fall back to empty, null, false or a
 * message.
 */
using VelvaTra;
using Pushwoosh;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Badge;
using TickerFeed;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace RenveLix.Controllers
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings refresh. State is changed in place on a
    /// backing field and then re-assigned through the public property to raise the notification,
    /// e.g. _login.InProgress = true followed by Login = _login.
    /// </summary>
    public class AppController : INotifyPropertyChanged
    {
        /// <summary>
        /// Service object that every remote call, dialog and platform helper in this class goes
        /// through. It is created in Setup, so if construction there threw, later calls fail into
        /// their own catch blocks.
        /// </summary>
        public Maxim _maxim;
        private AppSettings _appSettings;
        /// <summary>
        /// Null until GetAppSettings has run; that method replaces the whole object rather than
        /// editing it.
        /// </summary>
        public AppSettings AppSettings { get { return _appSettings; } set { _appSettings = value; RaisePropertyChanged(); } }
        private Login _login;
        private Register _register;
        private Customer _account;
        private ContactPreferences _contactPrefs;
        /// <summary>
        /// Set by the page hosting the account editor so the "edit" command can scroll it back to
        /// the top; when null, the scroll step is skipped.
        /// </summary>
        public ScrollView AccountEditorScrollView;
        public Thickness MainGridThickness = new Thickness(0, 0, 0, 0);
        public Venue MyVenue;
        private List<Venue> _venuesAll;
        /// <summary>
        /// Name of the page currently shown; Gallery_Filter keeps only gallery items whose key
        /// equals this value.
        /// </summary>
        private string _currentView = "";
        private string _currentTourView = "";
        /// <summary>
        /// Voucher total as display text; it is empty rather than "0" when there are none.
        /// </summary>
        private string _voucherCount;
        /// <summary>
        /// Built by GetAppSettings from the remote config and later filled with wallet data by
        /// Loyalty_GetGame; null until settings have loaded.
        /// </summary>
        public LoyaltyGame Pick6game;
        /// <summary>
        /// Holds the whole downloaded gallery, while _galleryImages holds only the subset for the
        /// current view.
        /// </summary>
        private List<JsonDocumentItem> _allGalleryImages;
        private List<JsonDocumentItem> _galleryImages;
        private string _galleryStatus;
        private List<PageText> _motdPageText;
        private string _motdPageHeader;
        /// <summary>
        /// Counts taps toward revealing the push token; Pushwoosh_GetToken compares it with
        /// ShowPushTokenTapsRequired.
        /// </summary>
        public int ShowPushTokenTaps = 0;
        private int ShowPushTokenTapsRequired = 5;
        /// <summary>
        /// Set only by Location_GetMy within this class; once set, Location_WithinUK reuses it
        /// instead of asking again.
        /// </summary>
        public Location MyLocation;
        public string LocationStatus;
        /// <summary>
        /// Supplies the token for the fresh geolocation request and is replaced on each such
        /// request.
        /// </summary>
        CancellationTokenSource LocationCts;

        public AppController()
        {
            Setup();
        }

        /// <summary>
        /// Creates _maxim and starts the venue preload. Any exception is swallowed, which can leave
        /// _maxim unset so later calls end in their catch blocks.
        /// </summary>
        private void Setup()
        {
            try
            {
                // _maxim is given a configuration endpoint and a content base path, both fixed
                // literals.
                _maxim = new Maxim("https://autoconf.example/Autoconf.asmx/ELDETIAConnect?OperatorName=YOUR_OPERATOR&ELDETIAUsername=YOUR_USERNAME&ELDETIAAuthenticate=YOUR_AUTH_KEY", 
                    "http://content.example:8808/Spin/RenveLix/");

                // Not awaited, so the constructor returns before venues arrive. Until then
                // Venues_Search and Venues_GetMyVenue see a null cache.
                Venues_Get();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Loads app.json through _maxim and replaces AppSettings and Pick6game wholesale. Because
        /// it is async void, callers cannot await it, and code that reads AppSettings right after
        /// calling it may still see the old value.
        /// </summary>
        public async void GetAppSettings()
        {
            try
            {
                var appConfig = await _maxim.GetAppSettings("app.json");
                // AppVersion comes from the running app; every other field comes from the remote
                // file.
                AppSettings = new AppSettings()
                {
                    AppVersion = _maxim.ReturnAppVersion(),
                    AppVersionMin = appConfig.MinVersion,
                    MotdURL = appConfig.Motd,

                    FacebookURL = appConfig.FacebookURL,
                    FacebookID = appConfig.FacebookID,
                    TwitterURL = appConfig.TwitterURL,
                    GambleAwareURL = appConfig.GambleAwareURL,
                    PrivacyURL = appConfig.PrivacyURL,

                    PlayForPoints = appConfig.PlayForPoints,
                    Pick6universe = appConfig.Pick6universe,
                    VenueSettings = appConfig.VenueSettings
                };

                // Subscribers receive the message-of-the-day URL as soon as settings arrive.
                TickerFeed?.Invoke(this, AppSettings.MotdURL);

                // The game starts with empty wallet and game IDs and zero credit. Loyalty_GetGame
                // fills these in, but only while PlayForPoints has enabled the game.
                Pick6game = new LoyaltyGame()
                {
                    Name = "UPick6",
                    WalletID = "",
                    GameID = "",
                    Enabled = appConfig.PlayForPoints,
                    Credit = 0,
                    PrizeTable = appConfig.Pick6prizes
                };

            }
            catch (Exception)
            {
                // On any failure, settings hold only the app version and every URL and
                // VenueSettings stay null. The game is disabled so Loyalty_GetGame skips the
                // wallet call.
                AppSettings = new AppSettings()
                {
                    AppVersion = _maxim.ReturnAppVersion()
                };


                Pick6game = new LoyaltyGame()
                {
                    Name = "UPick6",
                    WalletID = "",
                    GameID = "",
                    Enabled = false,
                    Credit = 0,
                    PrizeTable = null
                };
            }
        }

        /// <summary>
        /// Returns the cached message-of-the-day URL, or an empty string while it is unknown. When
        /// it is empty, a settings load is started but not awaited, so the caller must ask again
        /// later or listen to TickerFeed. A null AppSettings throws inside the try and also yields
        /// an empty string.
        /// </summary>
        public string GetMotdUrl()
        {
            string url = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(AppSettings.MotdURL))
                {
                    GetAppSettings();
                }
                else
                {
                    url = AppSettings.MotdURL;
                }
            }
            catch (Exception)
            {

            }
            return url;
        }

        /// <summary>
        /// Setting this does not refilter the gallery by itself; Gallery_Filter reads it the next
        /// time it runs.
        /// </summary>
        public string CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; RaisePropertyChanged(); }
        }

        public string CurrentTourView
        {
            get { return _currentTourView; }
            set { _currentTourView = value; RaisePropertyChanged(); }
        }


        public Login Login
        {
            get { return _login; }
            set { _login = value; RaisePropertyChanged(); }
        }

        public Register Register
        {
            get { return _register; }
            set { _register = value; RaisePropertyChanged(); }
        }

        public Customer Account
        {
            get { return _account; }
            set { _account = value; RaisePropertyChanged(); }
        }

        public ContactPreferences ContactPrefs
        {
            get { return _contactPrefs; }
            set { _contactPrefs = value; RaisePropertyChanged(); }

        }

        /// <summary>
        /// A new Command is created on every read; the string CommandParameter from the view
        /// selects the action in Account_Functions.
        /// </summary>
        public ICommand AccountCommand => new Command<string>(Account_Functions);

        /// <summary>
        /// Dispatches account actions by parameter; unknown or empty parameters do nothing. Async
        /// actions are started without being awaited, so this returns before they finish and any
        /// bool they produce is not used.
        /// </summary>
        private void Account_Functions(string parameter)
        {
            try
            {
                if (!string.IsNullOrEmpty(parameter))
                {
                    switch (parameter)
                    {
                        case "guest":
                            Account_Guest();
                            break;
                        case "login":
                            Account_ManualLogin();
                            break;
                        case "register":
                            Account_Register();
                            break;
                        case "logout":
                            Account_Logout(false);
                            break;
                        case "delete":
                            Account_Delete();
                            break;
                        case "update":
                            Account_Update();
                            break;
                        case "refresh":
                            Account_Refresh(true);
                            break;
                        case "edit":
                            // Editing is a flag on the account object itself; the contact
                            // preference toggles below act only while it is true.
                            _account.Editing = true;
                            Account = _account;

                            if (AccountEditorScrollView != null)
                            {
                                // Scrolls only when not already at the top; the scroll is
                                // unanimated and not awaited.
                                if (AccountEditorScrollView.ScrollY != 0)
                                {
                                    AccountEditorScrollView.ScrollToAsync(0, 0, false);
                                }
                            }
                            break;
                        case "cancel":
                            Account_Cancel(true);
                            break;

                        case "prefs_directmail":
                            // Each toggle flips one flag on the shared _contactPrefs and
                            // re-assigns it to notify bindings; the change stays local until
                            // Account_Update sends it.
                            if (_account.Editing)
                            {
                                _contactPrefs.DirectMail = !_contactPrefs.DirectMail;
                                ContactPrefs = _contactPrefs;
                            }
                            break;
                        case "prefs_email":
                            if (_account.Editing)
                            {
                                _contactPrefs.Email = !_contactPrefs.Email;
                                ContactPrefs = _contactPrefs;
                            }
                            break;
                        case "prefs_other":
                            if (_account.Editing)
                            {
                                _contactPrefs.Other = !_contactPrefs.Other;
                                ContactPrefs = _contactPrefs;
                            }
                            break;
                        case "prefs_sms":
                            if (_account.Editing)
                            {
                                _contactPrefs.SMS = !_contactPrefs.SMS;
                                ContactPrefs = _contactPrefs;
                            }
                            break;
                        case "prefs_push":
                            if (_account.Editing)
                            {
                                _contactPrefs.PushBroadcast = !_contactPrefs.PushBroadcast;
                                ContactPrefs = _contactPrefs;
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills the current Login with fixed guest credentials and runs the normal login path;
        /// _login must already exist, which Account_AutoLogin ensures.
        /// </summary>
        public async void Account_Guest()
        {
            _login.Username = "guest@membership.example";
            _login.Password = "1234";
            Account_ManualLogin();
        }


        /// <summary>
        /// Resets both forms, asks _maxim for stored credentials, and signs in only when both a
        /// username and a password come back. Register's Dob starts at the current time.
        /// </summary>
        public async void Account_AutoLogin()
        {
            try
            {
                Login = new Login();
                Register = new Register { StatusString = "Register a new account", Dob = DateTime.Now };

                Login = await _maxim.Customer_AutoLogin(Login);

                if (!string.IsNullOrEmpty(_login.Username) && !string.IsNullOrEmpty(_login.Password))
                {
                    Account_ManualLogin();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows progress, then signs in with the fields held in _login. A null account resets the
        /// status text; an exception does the same and also shows a message. On success it sends
        /// push tags and runs Account_Configure with no promo code, which raises LoggedIn.
        /// </summary>
        private async void Account_ManualLogin()
        {
            try
            {
                _login.InProgress = true;
                _login.StatusString = "Attempting login.. please wait";
                Login = _login;
                // Yields for 250 ms before the network call, giving the bound status text time to
                // appear.
                await Task.Delay(250);
                Account = (await _maxim.Customer_Login(_login.Username, _login.Password));
                if (Account != null)
                {
                    Pushwoosh_SetTags();
                    Account_Configure(string.Empty);
                }
                else
                {
                    _login.InProgress = false;
                    _login.StatusString = "Login failed.. please try again";
                    Login = _login;
                }
            }
            catch (Exception)
            {
                _login.InProgress = false;
                _login.StatusString = "Login failed.. please try again";
                Login = _login;

                _maxim.ShowMessage(string.Empty, _login.StatusString);
            }
        }

        /// <summary>
        /// Checks required fields in a fixed order and stops at the first gap with a matching
        /// prompt, clearing InProgress so the form is usable again. An entered promo code must pass
        /// Promo_CheckCode before any account is created; a blank one is skipped.
        /// </summary>
        private async void Account_Register()
        {
            try
            {
                _register.InProgress = true;
                Register = _register;

                if (string.IsNullOrEmpty(_register.Title))
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your title");
                    return;
                }

                if (string.IsNullOrEmpty(_register.Firstname))
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your first name");
                    return;
                }

                if (string.IsNullOrEmpty(_register.Surname))
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your surname");
                    return;
                }

                if (string.IsNullOrEmpty(_register.Postcode))
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your postcode");
                    return;
                }

                if (string.IsNullOrEmpty(_register.Email))
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your email address");
                    return;
                }

                if (_register.Dob == null)
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter your date of birth");
                    return;
                }

                if (_register.FavClub == null)
                {
                    _register.InProgress = false;
                    Register = _register;

                    _maxim.ShowMessage(string.Empty, "Enter a venue to join");
                    return;
                }

                if (!string.IsNullOrEmpty(_register.PromoCode))
                {
                    if (!await _maxim.Promo_CheckCode(_register.PromoCode))
                    {
                        _maxim.ShowMessage(string.Empty, "Invalid Promo Code");
                        _register.InProgress = false;
                        Register = _register;
                        return;
                    }
                }

                // Sends the bound Register object. A non-null account means the user now holds a
                // provisional membership, and the promo code is passed on so its voucher can be
                // claimed.
                Account = (await _maxim.Customer_Register(Register, true));
                if (Account != null)
                {
                    _maxim.ShowMessage(string.Empty, "Your provisional account has been registered.  Your membership number can be found in the account section and your password is your date of birth.  You must visit a venue to verify your details with a member of staff to upgrade to full membership");
                    Account_Configure(_register.PromoCode);
                }
                else
                {
                    // A null result resets the form without showing a message here.
                    _register.InProgress = false;
                    Register = _register;
                }
            }
            catch (Exception)
            {
                _register.InProgress = false;
                Register = _register;

                _maxim.ShowMessage(string.Empty, "There was a problem with this request");
            }
        }

        /// <summary>
        /// Post-login setup shared by manual login and registration. LoggedIn fires first, then
        /// contact preferences load, then any promo voucher is claimed before the voucher list is
        /// read, so a voucher granted by the code is included in the count and badge.
        /// </summary>
        public async void Account_Configure(string promoCode)
        {
            try
            {
                LoggedIn?.Invoke(this, null);
                ContactPrefs = await _maxim.Customer_GetContactPrefs();
                if (!string.IsNullOrEmpty(promoCode))
                {
                    await _maxim.Promo_GetVoucher(promoCode);
                }
                Loyalty_GetVouchers(false);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears local account state and raises LoggedOut only when _maxim reports success; a
        /// false result leaves everything as it was. The force flag is passed straight through.
        /// </summary>
        private async void Account_Logout(bool force = false)
        {
            try
            {
                if (await _maxim.Customer_Logout(force))
                {
                    Account = null;
                    ContactPrefs = null;
                    VoucherCount = string.Empty;
                    Login = new Login();
                    Register = new Register();

                    LoggedOut?.Invoke(this, null);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Email and postcode are always required, and each enabled contact preference needs its
        /// matching field, e.g. SMS on with an empty MobilePhone stops with a message. It returns
        /// false only for these local checks and true otherwise, even when the server call fails or
        /// throws. Editing ends only after both the account update and the preference update
        /// succeed.
        /// </summary>
        private async Task<bool> Account_Update()
        {
            try
            {
                if (string.IsNullOrEmpty(_account.Email))
                {
                    _maxim.ShowMessage(string.Empty, "Email address required");
                    return false;
                }

                if (string.IsNullOrEmpty(_account.PostCode))
                {
                    _maxim.ShowMessage(string.Empty, "Postcode required");
                    return false;
                }

                if ((_contactPrefs.DirectMail) && string.IsNullOrEmpty(_account.Address1))
                {
                    _maxim.ShowMessage(string.Empty, "Address 1 required for post contact preference");
                    return false;
                }

                if (_contactPrefs.Other && string.IsNullOrEmpty(_account.PhoneNumber))
                {
                    _maxim.ShowMessage(string.Empty, "Home telephone required for telephone contact preference");
                    return false;
                }

                if (_contactPrefs.SMS && string.IsNullOrEmpty(_account.MobilePhone))
                {
                    _maxim.ShowMessage(string.Empty, "Mobile required for SMS contact preference");
                    return false;
                }

                if (await _maxim.Customer_UpdateAccount(_account))
                {
                    if (await _maxim.Customer_SetContactPrefs(ContactPrefs, true))
                    {
                        _account.Editing = false;
                        Account = _account;
                    }
                }

            }
            catch (Exception)
            {

            }
            return true;
        }

        /// <summary>
        /// With ask false, it cancels without prompting. Cancelling ends editing and silently
        /// reloads the account from the server, which replaces any unsaved edits on the shared
        /// object.
        /// </summary>
        public async Task<bool> Account_Cancel(bool ask)
        {
            bool cancel = false;
            if (ask)
            {
                cancel = await _maxim.ShowYesNoQuestion("", "Are you sure you want to cancel your changes?");
            }
            else
            {
                cancel = true;
            }

            if (cancel)
            {
                _account.Editing = false;
                Account = _account;
                Account_Refresh(false);
            }

            return cancel;
        }

        /// <summary>
        /// Replaces Account and ContactPrefs with server copies; confirm only controls whether
        /// success or failure is announced. A null result leaves the current state untouched.
        /// </summary>
        public async void Account_Refresh(bool confirm)
        {
            try
            {
                var acc = (await _maxim.Customer_Refresh());
                if (acc != null)
                {
                    Account = acc;
                    ContactPrefs = await _maxim.Customer_GetContactPrefs();
                    if (confirm)
                    {
                        _maxim.ShowMessage(string.Empty, "Account Refreshed");
                    }
                }
                else
                {
                    if (confirm)
                    {
                        _maxim.ShowMessage(string.Empty, "There was a problem with this request");
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Anonymises the account on the server and, only if that succeeds, forces a logout to
        /// clear local state.
        /// </summary>
        private async void Account_Delete()
        {
            if (await _maxim.Customer_Anonymise())
            {
                Account_Logout(true);
            }
        }

        public bool Account_IsGuestModeActive()
        {
            return _maxim.GuestMode;
        }

        /// <summary>
        /// Offers to leave guest mode; agreeing forces a logout, which clears account state and
        /// raises LoggedOut.
        /// </summary>
        public async void Account_NotAvailableInGuestMode(string value)
        {
            if (await _maxim.ShowYesNoQuestion("Guest Mode", "You need to login to access your " + value + Environment.NewLine + Environment.NewLine + "Do you wish to login now?"))
            {
                Account_Logout(true);
            }
        }

        //Venues
        public async Task<List<Venue>> Venues_Get()
        {
            // Returns the cached venue list, building it on first use from three categories ("M",
            // "A", "B") fetched one after another and then sorted with the default comparer. If a
            // fetch fails before the cache is assigned, the cache stays null so the next call
            // retries, and this caller gets an empty list.
            List<Venue> venues = new List<Venue>();

            try
            {
                if (_venuesAll != null)
                {
                    venues = _venuesAll;
                }
                else
                {
                    if (venues == null || venues.Count == 0)
                    {
                        var ralnelixVenues = await _maxim.Venues_Get("M");
                        var selsatixVenues = await _maxim.Venues_Get("A");
                        var bingoVenues = await _maxim.Venues_Get("B");

                        _venuesAll = new List<Venue>();
                        _venuesAll.AddRange(ralnelixVenues);
                        _venuesAll.AddRange(selsatixVenues);
                        _venuesAll.AddRange(bingoVenues);

                        _venuesAll.Sort();
                        venues = _venuesAll;
                    }
                }
            }
            catch (Exception)
            {

            }
            return venues;
        }

        /// <summary>
        /// Filtering is delegated to _maxim with the user's favourite venue ID. Without an account,
        /// or on any error, the unfiltered cache is returned, which may be null.
        /// </summary>
        public List<Venue> Venues_Search(string searchString)
        {
            try
            {
                return _maxim.Venues_Filter(_venuesAll, searchString, _account.FavVenueID);
            }
            catch (Exception)
            {

            }

            return _venuesAll;
        }

        /// <summary>
        /// Looks up the favourite venue in the cache and stores it in MyVenue. If that throws, for
        /// instance with no account, it falls back to the first cached venue, or to null when there
        /// is no cache.
        /// </summary>
        public Venue Venues_GetMyVenue()
        {
            try
            {
                MyVenue = _maxim.Venues_GetFavourite(_venuesAll, _account.FavVenueID);
            }
            catch (Exception)
            {
                MyVenue = _venuesAll?.FirstOrDefault();
            }
            return MyVenue;
        }

        public void Venue_Call(string tel)
        {
            try
            {
                _maxim.MakePhoneCall(tel);
            }
            catch (Exception)
            {

            }
        }

        public async void Venue_Directions(double latitude, double longitude)
        {
            try
            {
                await _maxim.GetDirections(latitude, longitude);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Saves the favourite on the server first, and only then updates FavVenueID locally,
        /// recomputes MyVenue and returns true. Any failure returns false and leaves local state
        /// alone.
        /// </summary>
        public async Task<bool> Venue_Favourite(Venue venue)
        {
            try
            {
                if (await _maxim.Venues_SetFavourite(Account, venue))
                {
                    _account.FavVenueID = venue.VenueID;
                    Account = _account;
                    MyVenue = Venues_GetMyVenue();
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Picks a per-venue link from AppSettings.VenueSettings for "times", "food" or "booking",
        /// using MyVenue when no venueId is given. Any other value, no venue, or an empty link
        /// shows "Not currently available". An exception, such as a known value requested for a
        /// venue with no settings entry, shows the try-later message. In both cases an empty string
        /// is returned.
        /// </summary>
        public string Venue_GetURL(string value, string venueId = "")
        {
            string url = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(venueId))
                {
                    if (MyVenue == null)
                    {
                        Venues_GetMyVenue();
                    }

                    if (MyVenue != null)
                    {
                        venueId = MyVenue.VenueID;
                    }
                }

                if (AppSettings == null)
                {
                    // Not awaited, so AppSettings may still be null when it is read below; that
                    // case ends in the catch.
                    GetAppSettings();
                }

                if (!string.IsNullOrEmpty(venueId))
                {

                    var venueSettings = AppSettings.VenueSettings.Where(p => p.VenueID == venueId).FirstOrDefault();

                    switch (value)
                    {
                        case "times":
                            url = venueSettings.TimesAndPrices;
                            break;
                        case "food":
                            url = venueSettings.FoodMenu;
                            break;
                        case "booking":
                            url = venueSettings.Booking;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(url))
                {
                    _maxim.ShowMessage("", "Not currently available for your venue");
                }
            }
            catch (Exception)
            {
                _maxim.ShowMessage("", "Unable to access venue information at this time, please try again later");
            }

            return url;
        }

        //Loyalty
        public string VoucherCount
        {
            get { return _voucherCount; }
            set { _voucherCount = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Reads the user's vouchers into a new list and sets the count and app badge from its
        /// size. It returns null, not an empty list, when the call fails.
        /// </summary>
        public async Task<List<VoucherTemplate>> Loyalty_GetVouchers(bool returnEvents = false)
        {
            List<VoucherTemplate> vouchers = new List<VoucherTemplate>();

            try
            {


                var ralnelixVouchers = (await _maxim.Loyalty_GetVouchers());
                foreach (var voucher in ralnelixVouchers)
                {
                    vouchers.Add(voucher);
                }

                Loyalty_SetVoucherCount(vouchers.Count);

                return vouchers;
            }
            catch (Exception)
            {

            }

            return null;
        }

        public async Task<bool> Loyalty_RedeemVoucher(string id)
        {
            try
            {


                // On success the account is refreshed without a message so the displayed balances
                // update.
                if (await _maxim.Loyalty_RedeemVoucher(id))
                {
                    Account_Refresh(false);
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// A count of one or more shows the number on both the label and the badge, e.g. 3 gives
        /// "3" and a badge of 3. Zero or a negative count clears both.
        /// </summary>
        private void Loyalty_SetVoucherCount(int value)
        {
            try
            {


                if (value > 1)
                {
                    VoucherCount = value.ToString();
                    Loyalty_SetBadgeCount(value);
                }
                else if (value == 1)
                {
                    VoucherCount = value.ToString();
                    Loyalty_SetBadgeCount(value);

                }
                else
                {
                    VoucherCount = string.Empty;
                    Loyalty_ClearBadgeCount();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Badge calls go through the Plugin.Badge cross-platform singleton; errors from it are
        /// ignored.
        /// </summary>
        private void Loyalty_SetBadgeCount(int value)
        {
            try
            {
                CrossBadge.Current.SetBadge(value);
            }
            catch (Exception)
            {

            }
        }

        private void Loyalty_ClearBadgeCount()
        {
            try
            {
                CrossBadge.Current.ClearBadge();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fetches cash-match offers for category "A" and marks each one against the account's
        /// points. An offer is redeemable when points meet or exceed the requirement; otherwise its
        /// status shows the shortfall, e.g. 500 required with 320 held gives "180 points to go".
        /// Without an account the list comes back unmarked, or empty if the fetch failed.
        /// </summary>
        public async Task<List<CashMatchOffer>> Loyalty_GetRewards()
        {
            List<CashMatchOffer> _cashMatchOffers = new List<CashMatchOffer>();
            try
            {
                _cashMatchOffers = await _maxim.Loyalty_GetCashMatchOffers("A");

                foreach (var item in _cashMatchOffers)
                {
                    if (_account.Points >= item.PointsRequired)
                    {
                        item.Redeemable = true;
                    }
                    else
                    {
                        item.Redeemable = false;
                        var remainingPoints = item.PointsRequired - _account.Points;
                        item.PointsStatus = remainingPoints.ToString() + " points to go";
                    }
                }

            }
            catch (Exception)
            {

            }
            return _cashMatchOffers;
        }

        /// <summary>
        /// Passes the current points balance along with the offer; success triggers a silent
        /// account refresh to pick up the new balance.
        /// </summary>
        public async Task<bool> Loyalty_RedeemReward(CashMatchOffer offer)
        {
            try
            {
                if (await _maxim.Loyalty_RedeemCashMatchOffer(offer, _account.Points, false))
                {
                    Account_Refresh(false);
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;

        }

        /// <summary>
        /// When the game is enabled, updates Pick6game from the user's "UPick6" wallet, replacing
        /// its name with the wallet's title; a disabled game is returned as configured. Any error
        /// sets credit to zero.
        /// </summary>
        public async Task<LoyaltyGame> Loyalty_GetGame()
        {
            try
            {
                if (Pick6game.Enabled)
                {
                    var wallet = await _maxim.Loyalty_GetCustomerWallet("UPick6");
                    Pick6game.Name = wallet.GameTitle;
                    Pick6game.GameID = wallet.GameID;
                    Pick6game.WalletID = wallet.WalletID;
                    Pick6game.Credit = wallet.Credit;
                }
            }
            catch (Exception)
            {
                Pick6game.Credit = 0;
            }

            return Pick6game;
        }

        /// <summary>
        /// Debits one credit on the server, passed as the string "-1", and mirrors it locally only
        /// on success, e.g. credit 3 becomes 2.
        /// </summary>
        public async Task<bool> Loyalty_PlayGame()
        {
            try
            {
                if (await _maxim.Loyalty_UpdateCustomerWallet(Pick6game, "-1"))
                {
                    Pick6game.Credit = Pick6game.Credit - 1;
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;

        }

        /// <summary>
        /// Adjusts the points balance by value under the "Pick6" label and refreshes the account
        /// silently when the adjustment is accepted. Because it is async void, callers cannot tell
        /// whether it worked.
        /// </summary>
        public async void Loyalty_UpdatePoints(int value)
        {
            try
            {
                if (await _maxim.Loyalty_AdjustBalance(value, "Pick6"))
                {
                    Account_Refresh(false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Any error is reported as not signed in.
        /// </summary>
        public async Task<bool> Loyalty_IsSignedIn()
        {
            try
            {
                return await _maxim.Customer_IsSignedIn();
            }
            catch (Exception)
            {

            }

            return false;
        }

        //Gallery
        public List<JsonDocumentItem> GalleryImages
        {
            get { return _galleryImages; }
            set { _galleryImages = value; RaisePropertyChanged(); }
        }

        public string GalleryStatus
        {
            get { return _galleryStatus; }
            set { _galleryStatus = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Downloads the full gallery on each call, then filters it by whatever CurrentView holds
        /// at that moment.
        /// </summary>
        public async void Gallery_Get()
        {
            try
            {
                _allGalleryImages = await _maxim.GetJsonDocument("gallery.json");
                Gallery_Filter();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds a fresh list of items whose key exactly matches _currentView, publishes it, then
        /// sets the status: "No images to display" for none, empty otherwise. If the gallery has
        /// not been downloaded, the loop throws and the status stays at the loading text.
        /// </summary>
        private void Gallery_Filter()
        {
            try
            {
                GalleryStatus = "Loading Gallery..";
                _galleryImages = new List<JsonDocumentItem>();

                foreach (var item in _allGalleryImages)
                {
                    if (item.key == _currentView)
                    {
                        _galleryImages.Add(item);
                    }
                }

                GalleryImages = _galleryImages;
                if (_galleryImages.Count == 0)
                {
                    GalleryStatus = "No images to display";
                }
                else
                {
                    GalleryStatus = string.Empty;
                }
            }
            catch (Exception)
            {

            }
        }


        //App
        public async Task<List<JsonDocumentItem>> JsonDocument_Get(string filename)
        {
            // Fetches "<filename>.json" through _maxim, so callers pass the name without an
            // extension; an error returns an empty list.
            List<JsonDocumentItem> JsonDoc = new List<JsonDocumentItem>();

            try
            {
                JsonDoc = await _maxim.GetJsonDocument(filename + ".json");
            }
            catch (Exception)
            {


            }
            return JsonDoc;
        }

        /// <summary>
        /// Prefers the Facebook app when its scheme can be opened and an ID is configured, using a
        /// page link on Android and a profile link elsewhere. Otherwise it opens FacebookURL in a
        /// browser, or shows a message when neither is set.
        /// </summary>
        public async void OpenFacebook()
        {
            try
            {

                if (await Launcher.CanOpenAsync("fb://") && !string.IsNullOrEmpty(AppSettings.FacebookID))
                {

                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        await Launcher.OpenAsync("fb://page/" + AppSettings.FacebookID);
                    }
                    else
                    {
                        await Launcher.OpenAsync("fb://profile/" + AppSettings.FacebookID);
                    }
                }
                else if (!string.IsNullOrEmpty(AppSettings.FacebookURL))
                {
                    await _maxim.OpenBrowser(AppSettings.FacebookURL, true);
                }
                else
                {
                    _maxim.ShowMessage("", "Not currently available");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Maps a short name to a configured URL; unrecognised names do nothing.
        /// </summary>
        public async void OpenWebLink(string location)
        {
            try
            {
                switch (location)
                {
                    case "facebook":
                        await _maxim.OpenBrowser(AppSettings.FacebookURL, false);
                        break;
                    case "twitter":
                        await _maxim.OpenBrowser(AppSettings.TwitterURL, false);
                        break;
                    case "gambleaware":
                        await _maxim.OpenBrowser(AppSettings.GambleAwareURL, false);
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        public async void OpenWebBrowser(string url)
        {
            try
            {
                // Null or empty URLs are ignored.
                if (!string.IsNullOrEmpty(url))
                {
                    await _maxim.OpenBrowser(url, false);
                }

            }
            catch (Exception)
            {

            }
        }

        public List<PageText> MotdPageText
        {
            get { return _motdPageText; }
            set { _motdPageText = value; RaisePropertyChanged(); }
        }

        public string MotdPageHeader
        {
            get { return _motdPageHeader; }
            set { _motdPageHeader = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Each execution counts as one tap toward showing the token.
        /// </summary>
        public ICommand ShowPushTokenCommand => new Command<string>(Pushwoosh_GetToken);

        /// <summary>
        /// Sends the member's first name and membership number as push tags, but only when the push
        /// SDK instance exists and already holds a token.
        /// </summary>
        private async void Pushwoosh_SetTags()
        {
            try
            {
                if (PushManager.Instance != null && !string.IsNullOrEmpty(PushManager.Instance.PushToken))
                {
                    var tagsBundle = new TagsBundle();
                    tagsBundle.PutString("FirstName", _account.FirstName);
                    tagsBundle.PutString("MembershipNo", _account.MembershipNo);

                    await PushManager.Instance.SendTagsAsync(tagsBundle);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Checks before incrementing, so with the threshold of 5 the first five calls raise the
        /// count from 0 to 5, and the sixth shows the token and resets the count to 0.
        /// </summary>
        private void Pushwoosh_GetToken(string parameter)
        {
            try
            {
                if (ShowPushTokenTaps >= ShowPushTokenTapsRequired)
                {
                    ShowPushTokenTaps = 0;
                    var token = PushManager.Instance.PushToken;
                    _maxim.ShowMessage("You're push token is:", token);
                }
                else
                {
                    ShowPushTokenTaps++;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// On iOS this always returns true. Elsewhere, a missing location first needs the user's
        /// confirmation and a successful lookup; declining returns false, and a failed lookup shows
        /// LocationStatus and returns false. The position is then tested against a rough box of
        /// longitude -11 to 2 and latitude 49.8 to 59.4, bounds excluded, e.g. 51.5, -0.1 passes
        /// while longitude 2.3 fails.
        /// </summary>
        public async Task<bool> Location_WithinUK()
        {
            try
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Skipped for iOS
                    return true;
                }
                else
                {
                    if (MyLocation == null)
                    {
                        if (await _maxim.ShowYesNoQuestion(string.Empty, "Please confirm your location is in the UK to continue to play online"))
                        {
                            if (!await Location_GetMy())
                            {
                                _maxim.ShowMessage(string.Empty, LocationStatus);
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                   
                    if (MyLocation.Longitude > -11 && MyLocation.Longitude < 2 && MyLocation.Latitude > 49.8 && MyLocation.Latitude < 59.4)
                    {
                        return true;
                    }
                    else
                    {
                        _maxim.ShowMessage(string.Empty, "Sorry, play online is only available to users in the UK");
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
        /// Tries the last-known position first, then a fresh medium-accuracy fix. On success only
        /// latitude and longitude are copied into a new MyLocation and true is returned; otherwise
        /// LocationStatus gets a message matched to the failure type and false is returned.
        /// </summary>
        public async Task<bool> Location_GetMy()
        {
            try
            {
           
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
              
                    MyLocation = new Location();
                    MyLocation.Latitude = location.Latitude;
                    MyLocation.Longitude = location.Longitude;

                
                    return true;
                }

                // A fresh request is made only when no last-known position exists.
                LocationCts = new CancellationTokenSource();
                location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium), LocationCts.Token);

                if (location != null)
                {
                    MyLocation = new Location();
                    MyLocation.Latitude = location.Latitude;
                    MyLocation.Longitude = location.Longitude;

                    return true;
                }
                LocationStatus = "Unable to determine location";
            }
            catch (FeatureNotSupportedException)
            {
                LocationStatus = "Location not support on device";
            }
            catch (FeatureNotEnabledException)
            {
                LocationStatus = "Location not enabled on device";

            }
            catch (PermissionException)
            {
                LocationStatus = "Location not permitted on device";
            }
            catch (Exception)
            {
                LocationStatus = "Unable to determine location";
            }
            return false;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised with null event args at the start of Account_Configure.
        /// </summary>
        public event EventHandler LoggedIn;
        /// <summary>
        /// Raised after local account state has been cleared on logout.
        /// </summary>
        public event EventHandler LoggedOut;
        /// <summary>
        /// Carries the message-of-the-day URL each time GetAppSettings succeeds.
        /// </summary>
        public event EventHandler<string> TickerFeed;

    }
}
