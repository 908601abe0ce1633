/*
 * Drives the whole app through a text host. Each helper sends a command line such as "tap 12" or
 * "type 5 text", reads the screen text back, and finds elements by their "[n] name" lines. Each
 * test instance gets its own temporary folder, which holds both the app's data folder and the
 * storage file; Dispose restores the three environment variables and deletes the folder. Members
 * are planted directly in the shared server's state under its gate, and the app is started or
 * restarted with Start or SignIn. Results are checked on the screen, the captured console log, the
 * open dialog and the server's members, with waits that poll every 100 ms for about 8 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FormsHost;
using MaximServer;
using Newtonsoft.Json;
using RenveLix.Droid;
using Xamarin.Forms;
using Xunit;

namespace RenveLix.Tests
{
    /// <summary>
    /// The app from its start (MainActivity on the stand-in screen, the stand-in server through the proxy),
    /// driven as a person drives it: commands in, the screen and the server's state checked.
    /// </summary>
    [Collection("server")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// The environment variables a test changes; their values from before the test are put back
        /// in Dispose.
        /// </summary>
        static readonly string[] settings = { "RENVELIX_STORAGE", "XDG_DATA_HOME", "DEVICE_LOCATION" };
        readonly ServerFixture server;
        /// <summary>
        /// A field initializer, so it runs before the constructor body and captures the values the
        /// constructor is about to overwrite.
        /// </summary>
        readonly Dictionary<string, string> saved = settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);
        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits with no hyphens, giving each test
        /// instance a folder of its own.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "renvelix-app-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Null until Start; Do and the screen helpers need a started host.
        /// </summary>
        Host host;
        /// <summary>
        /// Replaced on every Start, so log checks see only what the latest start printed.
        /// </summary>
        StringWriter log;

        public AppTests(ServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(dir);
            // On Unix, .NET takes the local application data folder from XDG_DATA_HOME, so files
            // the app keeps there land in this folder. The registration test reads
            // RenveLix/device-id from it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            Environment.SetEnvironmentVariable("RENVELIX_STORAGE", Storage);
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
        }

        public void Dispose()
        {
            // host is still null when a test never started the app.
            host?.Dispose();
            foreach (var s in saved)
                Environment.SetEnvironmentVariable(s.Key, s.Value);
            // Deleted recursively, last, after the host is closed.
            Directory.Delete(dir, true);
        }

        string Storage => Path.Combine(dir, "storage.json");

        /// <summary>Starts the app as the start does; a running one is closed first (the storage stays).</summary>
        void Start()
        {
            // Only the app is closed; the storage file and data folder stay, which is how a second
            // Start finds a stored sign-in.
            host?.Dispose();
            log = new StringWriter();
            host = MainActivity.Start(log);
        }

        string Do(string line) => host.Run(line);

        /// <summary>
        /// Multiline lets ^ and $ match at each line. The lazy group with the optional "
        /// (disabled)" strips that suffix, so "[7] entry: Leeds (disabled)" gives ("7", "entry:
        /// Leeds").
        /// </summary>
        List<(string N, string Text)> Items(string screen) => Regex.Matches(screen, @"^\[(\d+)\] (.*?)(?: \(disabled\))?$", RegexOptions.Multiline)
            .Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();

        /// <summary>The number of the element named text (an exact name first, else one that holds it).</summary>
        string Num(string text, bool last = false)
        {
            string screen = host.Screen;
            var items = Items(screen);
            var hits = items.Where(i => i.Text == text).ToList();
            if (hits.Count == 0)
                hits = items.Where(i => i.Text.Contains(text)).ToList();
            Assert.True(hits.Count > 0, "no \"" + text + "\" on\n" + screen);
            // last takes the later of several matches, such as a popup's close element that has
            // the same name as the link that opened it.
            return (last ? hits.Last() : hits.First()).N;
        }

        /// <summary>Taps the element named text; with until, waits for the screen to show it and returns the screen.</summary>
        string Tap(string text, string until = null, bool last = false)
        {
            // Num reads the screen before the tap, so the number used is the one shown at that
            // moment.
            string shown = Do("tap " + Num(text, last));
            return until == null ? shown : Until(until);
        }

        /// <summary>The number of the first element after the line that labels it.</summary>
        string Field(string label)
        {
            // The label must be a whole line of its own, because IndexOf compares full lines. The
            // element taken is then the first "[n]" line anywhere below it, and First throws when
            // there is none.
            var lines = host.Screen.Split('\n').ToList();
            int at = lines.IndexOf(label);
            Assert.True(at >= 0, "no label " + label + " on\n" + string.Join("\n", lines));
            return Items(string.Join("\n", lines.Skip(at + 1))).First().N;
        }

        void Type(string label, string text) => Do("type " + Field(label) + " " + text);

        /// <summary>Waits until the screen shows text, and returns the screen.</summary>
        string Until(string text)
        {
            string screen = host.Screen;
            // 80 tries of 100 ms, about 8 seconds; the assertion then fails showing the last
            // screen read.
            for (int i = 0; i < 80 && !screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                screen = host.Screen;
            }
            Assert.True(screen.Contains(text), "no \"" + text + "\" on\n" + screen);
            return screen;
        }

        /// <summary>Waits until the app has printed text (a browser, a call, a request), and returns all it printed.</summary>
        string Seen(string text)
        {
            // The same 8-second poll as Until, over all the text printed since the latest Start.
            for (int i = 0; i < 80 && !log.ToString().Contains(text); i++)
                Thread.Sleep(100);
            Assert.Contains(text, log.ToString());
            return log.ToString();
        }

        /// <summary>Waits for the dialog, checks it and answers it.</summary>
        string Answer(string text, string answer = "ok")
        {
            // Waits only for some dialog to open and checks its text once, so a different dialog
            // fails the test rather than being waited out.
            for (int i = 0; i < 80 && host.Dialog == null; i++)
                Thread.Sleep(100);
            Assert.Contains(text, host.Dialog ?? "(no dialog)");
            // The answer is sent as a whole command line, so it can be a button word such as "yes"
            // or text typed into the dialog, such as a code or a surname.
            return Do(answer);
        }

        /// <summary>A member of the server's own, so tests don't share one; the password types as 01011990.</summary>
        Member Add(string first, int points = 0, params string[] vouchers)
        {
            // The server answers the app on other threads, so its state is changed only under its
            // gate.
            lock (server.State.Gate)
            {
                // NextMembershipNo is bumped here, so each member gets a number no other test
                // uses. FavVenueID 102 is the venue the venues test expects to see as the member's
                // own.
                var m = new Member
                {
                    MembershipNo = (server.State.NextMembershipNo++).ToString(), Password = "19900101", Title = "Ms", FirstName = first, Surname = "Tester",
                    Address1 = "1 High St", Town = "Leeds", PostCode = "LS1 4AP", Email = first.ToLowerInvariant() + "@members.example", MobilePhone = "07700900000",
                    FavVenueID = "102", Points = points, Langtag = "en-GB", IsValidated = true
                };
                // Each template ID passed gives one voucher, so Add("Bea", 0, "1", "2") makes a
                // member holding two.
                foreach (var v in vouchers)
                    server.State.GiveVoucher(m, v);
                server.State.Members.Add(m);
                return m;
            }
        }

        void SignIn(Member m)
        {
            // Always a fresh start, so any app already running is closed first.
            Start();
            Type("Username", m.MembershipNo);
            Type("Password", "01011990");
            Tap("Sign in");
            // Home shows the first name upper-cased under WELCOME, e.g. "WELCOME\nADA" for Ada.
            Until("WELCOME\n" + m.FirstName.ToUpperInvariant());
        }

        void Register(string first, string postcode = "LS1 4AP", string promo = "")
        {
            // Fills every field and taps Register without waiting, leaving callers to check the
            // dialog that follows. The date 1991-02-03 becomes the password 19910203 checked in
            // the registration test.
            Do("pick " + Field("Title") + " Mr");
            Type("First Name", first);
            Type("Last Name", "Tester");
            Type("Postcode", postcode);
            Type("Email Address", first.ToLowerInvariant() + "@members.example");
            Do("date " + Field("Date Of Birth") + " 1991-02-03");
            Do("pick " + Field("Select Venue to Join") + " RenveLix Leeds");
            Type("Promo Code", promo);
            Tap("Register");
        }

        Member Held(string email)
        {
            // SingleOrDefault gives null when no member has the email, which is how refused
            // registrations are checked.
            lock (server.State.Gate)
                return server.State.Members.SingleOrDefault(m => m.Email == email);
        }

        [Fact]
        public void Start_ShowsSignIn_AndAStoredSignInGoesStraightHome()
        {
            var m = Add("Ada");
            SignIn(m);

            // The first sign-in was stored, so this second start goes straight to Home without
            // typing anything.
            Start();
            // Checked at once, without waiting, so the permission line must already be in the log
            // when Start returns.
            Assert.Contains("(the app asked for permission to post notifications: allowed)", log.ToString());
            Until("WELCOME\nADA");
            Until("Double points every Tuesday");
            Tap("account", "Sign Out");
            Tap("Sign Out");
            Answer("sign out", "yes");

            // Signing out cleared the stored sign-in, so this third start lands on the login page.
            Start();
            Assert.Contains("== LoginPage ==", host.Screen);
            Assert.Contains("Continue as guest", host.Screen);
        }

        [Fact]
        public void SignIn_HomeShowsNameNumberBarcodeAndVoucherCount()
        {
            var m = Add("Bea", 0, "1", "2");
            SignIn(m);

            // The count under the loyalty tile is the number of vouchers: 2 here, for templates 1
            // and 2.
            string screen = Until("loyalty\n2\n");
            // The barcode encodes the membership number with an MBL: prefix, and the number
            // follows it as text.
            Assert.Contains("[barcode MBL:" + m.MembershipNo + "]\n" + m.MembershipNo + "\n", screen);
        }

        [Fact]
        public void Guest_GetsTheGuestCard_AndIsAskedToSignInForAccountAndLoyalty()
        {
            Start();
            Tap("Continue as guest");
            Assert.Contains("Login to access your membership card", Until("WELCOME\nGUEST"));

            Tap("account");
            // Answering no keeps the app on Home.
            Assert.Contains("== HomePage ==", Answer("You need to login to access your account", "no"));
            Do("wait 1"); // Home drops taps for 200 ms after the last one is handled
            Tap("loyalty");
            // Answering yes leads back to the sign-in page.
            Answer("You need to login to access your loyalty", "yes");
            Until("Continue as guest");
        }

        [Fact]
        public void Register_SignsInAndThePromoCodeGivesItsVoucher()
        {
            Start();
            Tap("Don't have an account?", "Register a new account");
            // WELCOME10 is accepted and gives the one voucher counted on Home, of template 3.
            Register("Cleo", promo: "WELCOME10");
            Answer("Your provisional account has been registered");

            Until("WELCOME\nCLEO");
            Until("loyalty\n1\n");
            var held = Held("cleo@members.example");
            // The stored password is the date typed as 1991-02-03, and 101 is the Leeds venue that
            // was picked. The device ID is the one the app wrote under the data folder set in the
            // constructor.
            Assert.Equal(("19910203", "101", File.ReadAllText(Path.Combine(dir, "RenveLix", "device-id")).Trim()), (held.Password, held.FavVenueID, held.HWID));
            Assert.Equal("3", held.Vouchers.Single().VoucherTemplateID);
        }

        [Fact]
        public void SignInPopups_TermsAndForgottenPassword_OpenAndClose()
        {
            Start();
            Tap("Forgotten password?", "Your password is your date of birth");
            Tap("Forgotten password");
            Assert.DoesNotContain("Your password is", host.Screen);

            Tap("Don't have an account?", "Register a new account");
            Tap("Terms and Conditions", "Membership is free");
            // last picks the popup's own close element, because the link that opened it has the
            // same name.
            Tap("Terms and Conditions", last: true);
            Assert.DoesNotContain("Membership is free", host.Screen);
        }

        [Fact]
        public void Home_TilesOpenTheirPages_AndLinksOpenTheBrowser()
        {
            SignIn(Add("Dee"));
            var pages = new Dictionary<string, string> { ["account"] = "AccountPage", ["venues"] = "VenuesPage", ["loyalty"] = "LoyaltyPage", ["gallery"] = "GalleryPage", ["gambling"] = "SafeGamblingPage", ["more"] = "AboutPage" };
            // Home drops taps while one is handled and for 200 ms after, so each next tap waits a second (a slow machine can still be inside that).
            foreach (var tile in pages)
            {
                // last takes the later of the elements carrying the tile's name.
                Tap(tile.Key, "== " + tile.Value + " ==", true);
                Do("back");
                Until("== HomePage ==");
                Do("wait 1");
            }
            foreach (var link in new[] { "twitter", "gambleaware", "facebook" })
            {
                Tap(link);
                Do("wait 1");
            }
            // Waits for the last link to reach the browser, then checks that all three opened, in
            // the order they were tapped.
            Seen("[browser] https://www.facebook.example/renvelix");
            Assert.Equal(new[] { "https://twitter.example/renvelix", "https://www.gambleaware.example/", "https://www.facebook.example/renvelix" },
                Regex.Matches(log.ToString(), @"^\[browser\] (.*)$", RegexOptions.Multiline).Select(b => b.Groups[1].Value));
        }

        [Fact]
        public void TickerFeed_ShowsTheFeedFromTheContentServer_AndItsTapOpensTheTickerPage()
        {
            Start();
            Tap("Continue as guest");
            Until("Double points every Tuesday at all RenveLix venues");

            string screen = Tap("Double points every Tuesday", "== TickerFeedPage ==");
            Assert.Contains("Double points Tuesday\nEarn double points on every machine, every Tuesday.\nSign in or show your membership barcode to collect them.", screen);

            // A caller's text, then none before the first is shown: the ticker goes empty and the screen still answers.
            Do("back");
            Until("== HomePage ==");
            // Both texts are posted in one go on the main thread, so the empty text arrives before
            // "Next" is shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                var ticker = ((NavigationPage)host.App.MainPage).CurrentPage.FindByName<TickerFeed.TickerFeed>("TickerContent");
                ticker.SetText("Next");
                ticker.SetText("");
            });
            // A fixed pause so the ticker has acted on both texts before the screen is read.
            Thread.Sleep(2500);
            // Read on a pool thread so a stuck screen ends in a failed Wait after 10 seconds
            // instead of hanging the run.
            var shown = Task.Run(() => host.Screen);
            Assert.True(shown.Wait(TimeSpan.FromSeconds(10)), "the screen no longer answers");
            Assert.DoesNotContain("Double points every Tuesday", shown.Result);
        }

        [Fact]
        public void Account_EditPreferencesUpdateCancelRefreshSignOutAndDelete()
        {
            var m = Add("Eve");
            SignIn(m);
            Tap("account", "Edit");
            Tap("Edit", "Update");
            Type("Address 2", "Flat 9");
            // Turns direct mail on; the update then sends it to the server along with the new
            // address line.
            Tap("Post Off", "Post On");
            Tap("Update");
            Answer("Your account has been updated");
            // After Update the fields are read-only again, hence the (disabled) entries.
            Until("entry: Flat 9 (disabled)");
            Assert.True(server.Member(m.MembershipNo).ContactPrefs.DirectMail);
            Assert.Equal("Flat 9", server.Member(m.MembershipNo).Address2);

            Tap("Edit", "Update");
            Type("Town", "Nowhere");
            Tap("Cancel");
            Answer("Are you sure you want to cancel your changes?", "yes");
            // Cancelling drops the typed town, so the saved Leeds comes back.
            Until("entry: Leeds (disabled)");

            lock (server.State.Gate)
                server.Member(m.MembershipNo).Town = "York";
            Tap("Refresh");
            Answer("Account Refreshed");
            Until("entry: York (disabled)");

            Tap("Sign Out");
            Answer("Are you sure you want to sign out?", "yes");
            Until("Continue as guest");

            SignIn(m);
            Tap("account", "Delete Account");
            Tap("Delete Account");
            Answer("Do you want to delete your account?", "yes");
            Answer("Are you sure?", "yes");
            // The last answer is the typed surname, matching the Tester that Add gives every
            // member.
            Answer("Enter your surname", "Tester");
            Until("Continue as guest");
            Assert.True(server.Member(m.MembershipNo).Anonymised);
        }

        [Fact]
        public void Venues_OwnVenue_AllSearchClearSelect_CallDirectionsFavourite()
        {
            var m = Add("Fay");
            SignIn(m);
            Tap("venues", "Favourite");
            // The member's favourite, venue 102, is shown first as Manchester with its address.
            Until("RenveLix Manchester\n88 Market Street");

            Tap("All Venues", "entry: (Search)");
            string search = Num("entry: (Search)");
            // Types the search text and submits it with enter, which filters the list to matching
            // venues.
            Do("type " + search + " glas");
            Do("enter " + search);
            Assert.DoesNotContain("Arcade Bristol", Until("Bingo Glasgow"));
            // The clear element is listed under its handler's name, and clearing brings the whole
            // list back.
            Tap("ClearSearchText_Tapped", "Arcade Bristol");

            Tap("Bingo Glasgow", "Bingo Glasgow\n120 Sauchiehall Street");
            Tap("Call");
            Seen("[phone] 01414960005");
            Tap("Directions");
            Seen("[map] 55.8655,-4.2584");
            Tap("Favourite");
            Answer("Set Bingo Glasgow as your favourite venue?", "yes");
            // Choosing Bingo Glasgow saves its ID, 301, as the member's favourite.
            Assert.Equal("301", server.Member(m.MembershipNo).FavVenueID);
        }

        [Fact]
        public void Loyalty_RedeemAVoucherWithTheStaffCode_AndARewardForPoints()
        {
            var m = Add("Gus", 6000, "1", "2");
            SignIn(m);
            Tap("loyalty", "You have 2 vouchers");
            Until("Free hot drink");
            Tap("Redeem");
            // 4821 is the staff code the server accepts; the wrong-code test shows 0000 being
            // refused.
            Answer("enter the redemption code", "4821");
            Answer("Your voucher has been redeemed");
            Until("You have 1 voucher\n");
            // Only template 2 is left, so the voucher redeemed was the template 1 one.
            Assert.Equal("2", server.Member(m.MembershipNo).Vouchers.Single().VoucherTemplateID);

            Tap("Rewards", "6000\nreward points");
            Until("4000 points to go");
            Tap("Redeem Now");
            // The reward costs 5000 of the member's 6000 points.
            Answer("Are you sure you want to redeem £5 Cash Match for 5000 points?", "yes");
            Until("Well done! You have redeemed £5 Cash Match");
            Until("1000\nreward points");
            // 6000 - 5000 leaves 1000, both on screen and on the server.
            Assert.Equal(1000, server.Member(m.MembershipNo).Points);
        }

        [Fact]
        public void Gallery_ShowsEachTab()
        {
            SignIn(Add("Hal"));
            Tap("gallery", "[image venue-leeds.png]\n[image venue-manchester.png]");
            Tap("Charity", "[image charity-fun-run.png]");
            Tap("Machines", "[image machine-slots.png]\n[image machine-roulette.png]");
        }

        [Fact]
        public void SaferGambling_ShowsItsAdvice()
        {
            SignIn(Add("Ida"));
            Tap("gambling", "SAFER GAMBLING");
            Until("self-exclusion schemes");
        }

        [Fact]
        public void More_VersionPopups_AndThePushTokenAfterRepeatedTaps()
        {
            SignIn(Add("Jay"));
            Tap("more", "== AboutPage ==");
            Tap("Privacy Policy", "What we keep");
            Tap("Privacy Policy", last: true);
            Tap("Terms and Conditions", "Membership is free");
            Assert.DoesNotContain("What we keep", host.Screen);

            string token = Regex.Match(log.ToString(), @"\[push\] registered (\w+)").Groups[1].Value;
            // The first five taps on Version open nothing; the sixth shows the token.
            for (int i = 0; i < 5; i++)
            {
                Tap("Version");
                Assert.Null(host.Dialog);
            }
            Tap("Version");
            Answer("You're push token is:: " + token);
        }

        [Fact]
        public void Online_OpensAfterTheUkLocationCheck()
        {
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "53.8,-1.55");
            SignIn(Add("Kit"));
            Tap("Play Online");
            Answer("Please confirm your location is in the UK to continue to play online", "yes");
            Until("== OnlinePage ==");
            Until("Online play is open to members in the United Kingdom");
        }

        [Fact]
        public void Resume_FetchesSettingsSendsPendingPointsAndRefreshesTheAccount_PushAndBadgeFromTheStart()
        {
            var m = Add("Lou", 100, "1");
            SignIn(m);
            // Read right after sign-in, which started a new log.
            string seen = log.ToString();
            Assert.Matches(@"\[push\] registered \w+", seen);
            Assert.Contains("(the app asked for permission to post notifications: allowed)", seen);
            Assert.Contains("[push] tags FirstName=Lou, MembershipNo=" + m.MembershipNo, seen);
            Assert.Contains("[badge] 1", seen);

            var stored = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Storage));
            stored["UPick6"] = "50";
            File.WriteAllText(Storage, JsonConvert.SerializeObject(stored));
            lock (server.State.Gate)
                server.Member(m.MembershipNo).FirstName = "Louisa";
            // On resume the app sends the stored 50 points, taking the server's 100 to 150, and
            // removes UPick6 from storage. It also refetches the account, which now says Louisa,
            // and fetches app.json a second time.
            Do("sleep");
            Do("resume");
            Tap("account", "== AccountPage ==");
            Until("entry: Louisa (disabled)");
            Assert.Equal(150, server.Member(m.MembershipNo).Points);
            // One settings fetch from the start and one from the resume.
            Assert.Equal(2, Regex.Matches(log.ToString(), @"/app\.json\?").Count);
            Assert.DoesNotContain("UPick6", File.ReadAllText(Storage));
        }

        [Fact]
        public void SignIn_EmptyFieldsAndWrongDetailsGiveTheirMessages()
        {
            Start();
            Tap("Sign in");
            Answer("Please enter your membership number.");
            // Only the username is filled, so the date of birth message comes next.
            Type("Username", "10000002");
            Tap("Sign in");
            Answer("Please enter your date of birth.");
            // Both fields are filled now, but the pair is refused as incorrect.
            Type("Password", "01011900");
            Tap("Sign in");
            Answer("Your membership number or date of birth is incorrect.");
            Assert.Contains("== LoginPage ==", host.Screen);
        }

        [Fact]
        public void Register_RefusesAMissingFieldABadPostcodeABadPromoCode_AndASecondSignUpFromOneDevice()
        {
            Start();
            Tap("Don't have an account?", "Register a new account");
            Tap("Register");
            Answer("Enter your title");
            // Register fills the whole form again over what was typed before; this time only the
            // postcode is bad.
            Register("Max", "ZZ");
            Answer("Please enter a valid postcode.");
            Register("Max", promo: "NOPE");
            Answer("Invalid Promo Code");
            // None of the refused attempts created a member.
            Assert.Null(Held("max@members.example"));
            Register("Max");
            Answer("Your provisional account has been registered");
            Until("WELCOME\nMAX");

            // A new storage file holds no sign-in, so the app starts logged out. The data folder
            // and its device ID are unchanged, so the server sees the same device.
            Environment.SetEnvironmentVariable("RENVELIX_STORAGE", Path.Combine(dir, "other.json"));
            Start();
            Tap("Don't have an account?", "Register a new account");
            Register("Ned");
            Answer("An account has already been registered from this device.");
            Assert.Null(Held("ned@members.example"));
        }

        [Fact]
        public void AccountUpdate_ChecksEachRequiredField_AndDeleteChecksTheSurname()
        {
            var m = Add("Oli");
            SignIn(m);
            Tap("account", "Edit");
            Tap("Edit", "Update");
            var checks = new (string Field, string Pref, string Message)[]
            {
                ("Email Address", null, "Email address required"), ("Postcode", null, "Postcode required"), ("Address 1", "Post", "Address 1 required for post"),
                ("Home Telephone", "Telephone", "Home telephone required"), ("Mobile", "SMS", "Mobile required for SMS")
            };
            foreach (var c in checks)
            {
                // Remembers the field's text without "entry: ". An empty field shows "(empty)",
                // which is typed back as nothing.
                string was = Items(host.Screen).First(i => i.N == Field(c.Field)).Text.Substring("entry: ".Length);
                Type(c.Field, "");
                // These fields are required only while their contact preference is on, so the
                // preference is switched on first.
                if (c.Pref != null)
                    Tap(c.Pref + " Off", c.Pref + " On");
                Tap("Update");
                Answer(c.Message);
                // Puts the preference and the text back, so the next check starts from the saved
                // account.
                if (c.Pref != null)
                    Tap(c.Pref + " On", c.Pref + " Off");
                Type(c.Field, was == "(empty)" ? "" : was);
            }
            // Every update was refused, so the server still holds the original email, postcode and
            // direct mail setting.
            Assert.Equal(("oli@members.example", "LS1 4AP", false), (server.Member(m.MembershipNo).Email, server.Member(m.MembershipNo).PostCode, server.Member(m.MembershipNo).ContactPrefs.DirectMail));

            Tap("Delete Account");
            Answer("Do you want to delete your account?", "yes");
            Answer("Are you sure?", "yes");
            // A wrong surname at the last step leaves the account as it was.
            Answer("Enter your surname", "Wrong");
            Answer("The surname doesn't match this account.");
            Assert.False(server.Member(m.MembershipNo).Anonymised);
        }

        [Fact]
        public void Redeem_WithAWrongStaffCode_KeepsTheVoucher_AndOnlineOutsideTheUkIsRefused()
        {
            var m = Add("Pam", 0, "1");
            SignIn(m);
            Tap("loyalty", "Free hot drink");
            Tap("Redeem");
            Answer("enter the redemption code", "0000");
            Answer("The redemption code is incorrect.");
            Assert.Single(server.Member(m.MembershipNo).Vouchers);
            Do("back");
            Until("== HomePage ==");
            Tap("Play Online");
            Answer("confirm your location is in the UK", "yes");
            Answer("Unable to determine location");
            // A fix outside the UK, picked up on the next location call.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "48.85,2.35");
            Do("wait 1"); // Home drops taps for 200 ms after the last one is handled
            Tap("Play Online");
            Answer("confirm your location is in the UK", "yes");
            Answer("Sorry, play online is only available to users in the UK");
            // A refused location keeps the app on Home.
            Assert.Contains("== HomePage ==", host.Screen);
        }
    }
}
