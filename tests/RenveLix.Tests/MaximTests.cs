/*
 * Drives the Maxim client end to end against a membership and content server running in the same
 * process. Each test signs in or registers, calls Maxim methods, and then checks both the returned
 * values and the member record the server holds. A call that raises a dialog is started without
 * awaiting. Answer then replies to the dialog through the Host, and only after that is the call's
 * task awaited, because the call cannot finish until its dialog is dismissed. The server fixture
 * is shared across the collection, while the constructor gives each test its own Host, its own
 * Maxim and emptied secure storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using FormsHost;
using VelvaTra;
using Xamarin.Forms;
using Xunit;

namespace RenveLix.Tests
{
    /// <summary>
    /// VelvaTra's Maxim as the app calls it, against the stand-in server; dialogs are answered on the
    /// stand-in screen as a person would.
    /// </summary>
    [Collection("server")]
    public class MaximTests : IDisposable
    {
        /// <summary>
        /// Membership numbers of the seeded members that the tests sign in as.
        /// </summary>
        const string Jane = "10000001", Sam = "10000002", Chris = "10000003";
        /// <summary>
        /// Birth dates as eight digits, day then month then year, which is the password form that
        /// Customer_Login takes and that Customer_AutoLogin later returns.
        /// </summary>
        static readonly Dictionary<string, string> birthDates = new Dictionary<string, string> { [Jane] = "14031985", [Sam] = "25121990", [Chris] = "01071978" };
        /// <summary>
        /// Looks up message texts in Maxim's own assembly, so assertions compare dialogs against
        /// the same translated strings the client shows.
        /// </summary>
        static readonly ResourceManager texts = new ResourceManager("VelvaTra.Messages.Translations", typeof(Maxim).Assembly);
        /// <summary>
        /// Changes only the authenticate parameter of the autoconf URL, so a Maxim built with it
        /// reaches the server but is refused. The sign-in test expects UnableToConnect from it, and
        /// the venues and pending-points tests rely on it getting no usable answer.
        /// </summary>
        static readonly string refusedAutoconf = ServerFixture.AutoconfUrl.Replace("YOUR_AUTH_KEY", "WRONG_KEY");

        /// <summary>
        /// Shared by every test in the collection, so changes made to the server's members persist
        /// from one test to the next.
        /// </summary>
        readonly ServerFixture server;
        readonly Host host;
        readonly Maxim maxim;

        public MaximTests(ServerFixture server)
        {
            this.server = server;
            // Host output goes to TextWriter.Null, so only the dialog text read through
            // host.Dialog is seen by the tests.
            host = new Host(TextWriter.Null) { Quiet = TimeSpan.FromMilliseconds(50) };
            host.Start(() => new Application { MainPage = new ContentPage() });
            maxim = new Maxim(ServerFixture.AutoconfUrl, ServerFixture.ContentUrl);
            // Clears stored credentials and pending point amounts left by an earlier test. Secure
            // storage is process-wide, so AutoLogin and SecureStorage_Get would otherwise see
            // another test's values.
            maxim.SecureStorage_RemoveAll();
        }

        public void Dispose() => host.Dispose();

        /// <summary>
        /// Returns the string for the current UI culture, which is what the Contains checks on
        /// dialog text depend on.
        /// </summary>
        static string Text(string name) => texts.GetString(name);

        async Task<Customer> SignIn(string number)
        {
            // Uses the birth date held for that number, so this helper only works for the three
            // numbers in birthDates and throws KeyNotFoundException for any other.
            var me = await maxim.Customer_Login(number, birthDates[number]);
            Assert.NotNull(me);
            return me;
        }

        /// <summary>Waits for the dialog Maxim raised, answers it, and returns it as it was shown.</summary>
        async Task<string> Answer(string line)
        {
            // Polls every 20 ms for up to 250 rounds, about five seconds. If no dialog appears in
            // that time, shown is null and the line is still sent to the host.
            for (int i = 0; i < 250 && host.Dialog == null; i++)
            {
                await Task.Delay(20);
            }
            string shown = host.Dialog;
            // The reply runs on a pool thread so that this continuation does not block while the
            // host processes it.
            await Task.Run(() => host.Run(line));
            return shown;
        }

        /// <summary>
        /// Everything except the names and the email is fixed, so two registrations differ only in
        /// those three values. The server stores the birth date year first as the password, while
        /// the stored login keeps it day first, as checked in the registration test.
        /// </summary>
        static Register NewRegister(string firstname, string surname, string email) => new Register
        {
            Title = "Mx", Firstname = firstname, Surname = surname, Postcode = "LS1 4AP", Email = email, Mobile = "07700900999",
            Dob = new DateTime(1992, 4, 9), FavClub = new Venue { VenueID = "101" }
        };

        /// <summary>
        /// The IDevice is registered before the Maxim is built, so the registration sends this
        /// identifier. The server keeps it as HWID, and a second sign-up with the same identifier
        /// is refused.
        /// </summary>
        static Maxim OnDevice(string identifier)
        {
            DependencyService.RegisterSingleton<IDevice>(new TestDevice(identifier));
            return new Maxim(ServerFixture.AutoconfUrl, ServerFixture.ContentUrl);
        }

        /// <summary>Runs call while the server's list holds only its first item (one item comes back as an object, not a list), then gives the rest back.</summary>
        async Task<T> WithFirstOnly<TItem, T>(List<TItem> list, Func<Task<T>> call)
        {
            // The list must hold at least one item, because RemoveRange(1, …) throws on an empty
            // list.
            List<TItem> rest;
            // Server request threads read these lists too, so trimming happens under the same Gate
            // the fixture asks readers to hold.
            lock (server.State.Gate)
            {
                rest = list.Skip(1).ToList();
                list.RemoveRange(1, rest.Count);
            }
            try
            {
                // The call runs outside the lock, because an await cannot sit inside a lock block
                // and the server needs the Gate to answer.
                return await call();
            }
            finally
            {
                // The items after the first are appended back, which restores the original order
                // even when the call throws.
                lock (server.State.Gate)
                    list.AddRange(rest);
            }
        }

        /// <summary>
        /// Reports a fixed device identifier through DependencyService, so each registration test
        /// can choose which device it appears to come from.
        /// </summary>
        class TestDevice : IDevice
        {
            readonly string identifier;

            public TestDevice(string identifier) => this.identifier = identifier;

            public string GetIdentifier() => identifier;
        }

        [Fact]
        public async Task SignIn_WithMembershipNumberAndBirthDate()
        {
            // A wrong birth date yields null, as the refused-status test shows, so this asserts
            // success.
            var me = await maxim.Customer_Login(Sam, "25121990");

            // The client adds "MBL:" in front of the membership number to form the barcode.
            Assert.Equal(("Sam Fletcher", "MBL:" + Sam, server.Member(Sam).Email), (me.FullName, me.MembershipBarcode, me.Email));
            // An empty Login makes AutoLogin return the credentials that the successful sign-in
            // above saved.
            var stored = await maxim.Customer_AutoLogin(new Login());
            Assert.Equal((Sam, "25121990"), (stored.Username, stored.Password));
        }

        [Fact]
        public async Task Register_CreatesTheMember_AndThePromoCodeGivesItsVoucher()
        {
            // A new identifier per run keeps this registration clear of the one-sign-up-per-device
            // rule, because server state is shared.
            string device = Guid.NewGuid().ToString("N");
            var phone = OnDevice(device);

            // The promo code is checked before the member exists, and the voucher is claimed only
            // after registration.
            Assert.True(await phone.Promo_CheckCode("WELCOME10"));
            var me = await phone.Customer_Register(NewRegister("Alex", "Turner", "alex.turner@members.example"), true);
            Assert.True(await phone.Promo_GetVoucher("WELCOME10"));

            var held = server.Member(me.MembershipNo);
            Assert.Equal(("19920409", device, "101", "Alex"), (held.Password, held.HWID, held.FavVenueID, held.FirstName));
            // The promo code gives voucher template "3", and the new member holds that single
            // voucher.
            Assert.Equal("3", held.Vouchers.Single().VoucherTemplateID);
            var stored = await phone.Customer_AutoLogin(new Login());
            Assert.Equal((me.MembershipNo, "09041992"), (stored.Username, stored.Password));
        }

        [Fact]
        public async Task AccountCalls_ReadAndChangeTheMember()
        {
            var me = await SignIn(Jane);
            me.Address2 = "Flat 4";

            Assert.True(await maxim.Customer_UpdateAccount(me));
            Assert.True(await maxim.Customer_IsSignedIn());
            Assert.True(await maxim.Customer_UpdateAttendance("RENVELIX-LEEDS", "2026-12-14", "45"));
            Assert.Equal("12.50", await maxim.Customer_GetBeeCredit());
            Assert.True(await maxim.Customer_UpdateLanguage("fr-FR"));
            // An empty language tag is rejected and returns false.
            Assert.False(await maxim.Customer_UpdateLanguage(""));
            var prefs = await maxim.Customer_GetContactPrefs();
            Assert.Equal((true, true, false), (prefs.DirectMail, prefs.Email, prefs.SMS));
            prefs.SMS = true;
            Assert.True(await maxim.Customer_SetContactPrefs(prefs, false));

            // Refresh reads the member back from the server, proving the address and the language
            // were stored there rather than only on the local object.
            var again = await maxim.Customer_Refresh();
            Assert.Equal(("Flat 4", "fr-FR"), (again.Address2, again.Langtag));
            var held = server.Member(Jane);
            Assert.True(held.ContactPrefs.SMS);
            // The attendance call records a visit of 45 minutes at venue "101" for the site code
            // sent.
            Assert.Contains(held.Visits, v => v.VenueID == "101" && v.Minutes == 45);
        }

        [Fact]
        public async Task Venues_ByBrand_AndTheFavouriteIsKeptByTheServer()
        {
            var me = await SignIn(Sam);
            var all = new List<Venue>();
            foreach (var brand in new[] { "M", "A", "B" })
            {
                all.AddRange(await maxim.Venues_Get(brand));
            }
            // The three brand codes together return the six seeded venues.
            Assert.Equal(6, all.Count);
            Assert.Equal("21 Briggate, Leeds, LS1 6HD", all.Single(v => v.VenueID == "101").SiteAddress);

            var bristol = all.Single(v => v.VenueID == "202");
            // Started without awaiting, because it waits on a confirmation dialog that names the
            // chosen venue.
            var favourite = maxim.Venues_SetFavourite(me, bristol);
            Assert.Contains("Arcade Bristol", await Answer("yes"));
            Assert.True(await favourite);
            Assert.Equal("202", server.Member(Sam).FavVenueID);
            // Filter with an empty first argument and venue id "202" returns the very same Venue
            // instance, not a copy.
            Assert.Same(bristol, maxim.Venues_Filter(all, "", "202")[0]);
        }

        [Fact]
        public async Task Vouchers_CountListTemplateRedeem_AndSaferGamblingVouchers()
        {
            await SignIn(Jane);
            int held = server.Member(Jane).Vouchers.Count;

            // The count call and the list call must both agree with the number of vouchers the
            // server holds.
            Assert.Equal(held, await maxim.Loyalty_GetVouchersCount());
            var vouchers = await maxim.Loyalty_GetVouchers();
            Assert.Equal(held, vouchers.Count);
            var drink = vouchers.First(v => v.VoucherTemplateID == "1");
            Assert.Equal(("Free hot drink", "31/12/2027 23:59", true), (drink.Title, drink.ExpiryDate, drink.DisplayBarcode));
            Assert.Equal("Spend £5 & get another £5 on paper tickets", (await maxim.Loyalty_GetVoucherTemplate("2")).Description);

            // The app-side barcode carries the "MBL:" prefix, which the server-side check below
            // adds back before comparing.
            var redeem = maxim.Loyalty_RedeemVoucher(drink.BarCode);
            // Redeeming asks for a code, which is typed into the dialog.
            await Answer("4821");
            Assert.True(await redeem);
            Assert.DoesNotContain(server.Member(Jane).Vouchers, v => "MBL:" + v.BarCode == drink.BarCode);

            var sg = await maxim.Loyalty_GetSGVouchers();
            Assert.Equal(new[] { "SG10001", "SG10002" }, sg.Select(v => v.BarCode));
            Assert.Equal(("01/01/2026", true, true), (sg[0].StartDate, sg[0].DisplayBarcode, sg[0].DisplayTextCode));
            // With only one SG voucher left, the server answers with an object instead of a list,
            // and the client still returns a one-item list.
            Assert.Equal("SG10001", (await WithFirstOnly(server.State.SGVouchers, maxim.Loyalty_GetSGVouchers)).Single().BarCode);
        }

        [Fact]
        public async Task CashMatch_OffersByBrand_AndRedemptionTakesThePoints()
        {
            await SignIn(Jane);
            var offers = await maxim.Loyalty_GetCashMatchOffers("A");
            // The seeded offers cost 5000 and 10000 points.
            Assert.Equal(new[] { 5000, 10000 }, offers.Select(o => o.PointsRequired));
            var before = (server.Member(Jane).Points, server.Member(Jane).Vouchers.Count);

            var redeem = maxim.Loyalty_RedeemCashMatchOffer(offers[0], before.Points, false);
            Assert.Contains("£5 Cash Match", await Answer("yes"));
            Assert.True(await redeem);

            // Redeeming the 5000-point offer takes exactly those points and adds one voucher.
            Assert.Equal((before.Points - 5000, before.Count + 1), (server.Member(Jane).Points, server.Member(Jane).Vouchers.Count));
        }

        [Fact]
        public async Task Wallet_GameCreditUpdate_AndPointsWithThePendingAmount()
        {
            await SignIn(Jane);
            var wallet = await maxim.Loyalty_GetCustomerWallet("UPick6");
            Assert.Equal(server.Member(Jane).Wallets[0].Credit, wallet.Credit);

            var game = new LoyaltyGame { Name = "UPick6", WalletID = wallet.WalletID, GameID = wallet.GameID, Enabled = true, Credit = wallet.Credit };
            // "-1" is sent as the credit change, so a confirmed play lowers the server's wallet
            // credit by one.
            var play = maxim.Loyalty_UpdateCustomerWallet(game, "-1");
            await Answer("yes");
            Assert.True(await play);
            Assert.Equal(wallet.Credit - 1, server.Member(Jane).Wallets[0].Credit);

            int points = server.Member(Jane).Points;
            // Seeds a pending amount under the key "U" followed by the game name.
            maxim.SecureStorage_Add("UPick6", "50");
            // Adjusting by 20 also sends the pending 50, so the server gains 70, and the stored
            // pending value is then emptied.
            Assert.True(await maxim.Loyalty_AdjustBalance(20, "Pick6"));
            Assert.Equal(points + 70, server.Member(Jane).Points);
            Assert.Equal("", await maxim.SecureStorage_Get("UPick6"));
        }

        [Fact]
        public async Task SpinGames_PlayRecordsThePrize_AndDeliveryGivesIt()
        {
            await SignIn(Jane);
            var before = (server.Member(Jane).Points, server.Member(Jane).Vouchers.Count);

            var games = await maxim.Spin_GetGames();
            Assert.Equal(new[] { "Daily Spin", "Weekend Wheel" }, games.Select(g => g.GameName));
            Assert.Equal("Daily Spin", (await WithFirstOnly(server.State.SpinGames, maxim.Spin_GetGames)).Single().GameName);
            var play = await maxim.Spin_PlayGame(games[0].GameID);
            // The prize is picked by the server, so the expected points and vouchers are looked up
            // from the prize that was actually played.
            var prize = server.State.SpinGames[0].Prizes.Single(p => p.PrizeName == play.PrizeName);
            var delivered = await maxim.Spin_DeliverPrize(play.PlayID);

            Assert.Equal(play.PrizeName, delivered.Single().PrizeName);
            var held = server.Member(Jane);
            Assert.True(held.SpinPlays.Single(p => p.PlayID == play.PlayID).Delivered);
            // A prize without a voucher template adds points only. One with a template also adds a
            // voucher.
            Assert.Equal((before.Points + prize.Points, before.Count + (prize.VoucherTemplateID == null ? 0 : 1)), (held.Points, held.Vouchers.Count));
        }

        [Fact]
        public async Task PromoCode_CheckAndVoucherOncePerMember_AndLeaflets()
        {
            await SignIn(Sam);

            Assert.False(await maxim.Promo_CheckCode("NOTACODE"));
            // The lower-case code is accepted, so the code check ignores case.
            Assert.True(await maxim.Promo_CheckCode("welcome10"));
            Assert.True(await maxim.Promo_GetVoucher("WELCOME10"));
            // A second claim of the same code by the same member is refused, and exactly one
            // template-"3" voucher remains.
            Assert.False(await maxim.Promo_GetVoucher("WELCOME10"));
            Assert.Single(server.Member(Sam).Vouchers, v => v.VoucherTemplateID == "3");

            var leaflets = await maxim.CustomerLeaflets_Get();
            Assert.Equal(new[] { "Winter jackpots", "Bingo nights" }, leaflets.Select(l => l.Title));
        }

        [Fact]
        public async Task MachineCategories_GetAndSet()
        {
            await SignIn(Sam);
            var categories = await maxim.Machines_GetCategories();
            Assert.Equal(4, categories.Count);
            Assert.DoesNotContain(categories, c => c.CustomerSelected);

            var roulette = new MachineCategories { MachineID = "2", MachineCategoryName = "Roulette", CustomerSelected = true };
            // With false as the second argument the change is sent without a dialog. Sending the
            // same selection again returns false.
            Assert.True(await maxim.Machines_SetCategories(roulette, false));
            Assert.Equal(new[] { "2" }, server.Member(Sam).MachinesChosen);
            Assert.False(await maxim.Machines_SetCategories(roulette, false));

            // With the default arguments a confirmation naming the category is shown first.
            var off = maxim.Machines_SetCategories(new MachineCategories { MachineID = "2", MachineCategoryName = "Roulette" });
            Assert.Contains("Roulette", await Answer("yes"));
            Assert.True(await off);
            Assert.Empty(server.Member(Sam).MachinesChosen);
            // The client's cached category list is updated to match the server.
            Assert.False(maxim.MachineCategories.Single(c => c.MachineID == "2").CustomerSelected);
        }

        [Fact]
        public async Task Countries_AndTheLanguageStoredAndChanged()
        {
            var countries = await maxim.GetCountries();
            Assert.Equal(server.State.Countries.Select(c => c.CountryName), countries.Select(c => c.CountryName));

            maxim.Language_Change("fr-FR");
            Assert.Equal("fr-FR", await maxim.Language_GetStored());
            maxim.Language_Change("en-GB");
        }

        [Fact]
        public async Task Content_AppSettingsCachedWhenTheServerIsDown_DocumentsVenueConfigTimedMessagePromotions()
        {
            var settings = await maxim.GetAppSettings("app.json");
            Assert.Equal(ServerFixture.ContentUrl + "ticker.json", settings.Motd);
            Assert.True(settings.PlayForPoints);
            Assert.Equal("https://www.renvelix.example/leeds/menu", settings.VenueSettings.Single(v => v.VenueID == "101").FoodMenu);
            // The content path does not resolve, yet the app settings still come back with the
            // same Motd, which must come from the copy saved by the fetch above.
            var offline = new Maxim(ServerFixture.AutoconfUrl, "http://content.example:8808/Spin/Gone/");
            Assert.Equal(settings.Motd, (await offline.GetAppSettings("app.json")).Motd);

            Assert.Equal("Membership", (await maxim.GetJsonDocument("terms.json"))[0].key);
            var gallery = await maxim.GetJsonDocument("gallery.json");
            Assert.Equal(new[] { "gallery_venues", "gallery_charity", "gallery_machines" }, gallery.Select(i => i.key).Distinct());
            Assert.Equal("101", (await maxim.GetVenueConfig("venueconfig.json")).VenueID);
            int hour = DateTime.Now.Hour;
            // The greeting depends on the local hour: before 12 gives morning, before 18 gives
            // afternoon, otherwise evening. The expected value is worked out with the same clock.
            Assert.Equal(hour < 12 ? "Good morning" : hour < 18 ? "Good afternoon" : "Good evening", await maxim.GetTimedMessage("timedmessage.json"));
            Assert.Equal(new[] { "Winter jackpots", "Charity fun run" }, (await maxim.GetPromotions("promotions.json")).Select(p => p.Title));
        }

        [Fact]
        public async Task DeviceActions_EmailBrowserAppFallbackDirectionsPhone()
        {
            var printed = new StringWriter();
            var console = Console.Out;
            // Device actions are printed by the host to the console, so Console.Out is captured
            // for the assertions below.
            Console.SetOut(printed);
            try
            {
                await maxim.SendEmail("Hello", "Body", "leeds@venues.example");
                await maxim.EmailSupport();
                await maxim.OpenBrowser("https://www.gambleaware.example/");
                // The app URL does not open, and the third argument is opened in the browser
                // instead, as the captured browser line shows.
                Assert.True(await maxim.OpenApp("fb://", "page/100000000000001", "https://www.facebook.example/renvelix"));
                await maxim.GetDirections(53.7974, -1.5421);
                maxim.MakePhoneCall("01134960001");
            }
            finally
            {
                // The writer is restored even if a call throws, so later tests print to the real
                // console.
                Console.SetOut(console);
            }

            string lines = printed.ToString();
            Assert.Contains("[email] to leeds@venues.example: Hello", lines);
            // EmailSupport writes to a fixed support address with a subject that contains
            // "Support".
            Assert.Matches(@"\[email\] to appdev@membership\.example: .*Support", lines);
            Assert.Contains("[browser] https://www.gambleaware.example/", lines);
            Assert.Contains("[browser] https://www.facebook.example/renvelix", lines);
            Assert.Contains("[map] 53.7974,-1.5421 (Driving)", lines);
            Assert.Contains("[phone] 01134960001", lines);
        }

        [Fact]
        public async Task Guest_GetsTheGuestCard_AndNoMemberActions()
        {
            var me = await maxim.Customer_Login("guest@membership.example", "1234");

            Assert.True(maxim.GuestMode);
            Assert.Equal("Guest Mode", me.FullName);
            Assert.Equal(0, await maxim.Loyalty_GetVouchersCount());
            Assert.Null(await maxim.Loyalty_GetVouchers());
            Assert.Null(await maxim.Loyalty_GetCustomerWallet("UPick6"));
            // The call returns false before the notice is answered, so the guest notice is still
            // showing when Answer reads it.
            Assert.False(await maxim.Venues_SetFavourite(me, new Venue { VenueID = "101", SiteName = "RenveLix Leeds" }));
            Assert.Contains(Text("NotAvailableGuestMode"), await Answer("ok"));
            // Guests cannot delete an account. The refusal notice is answered after the call
            // returns.
            Assert.False(await maxim.Customer_Anonymise());
            Assert.Contains(Text("AccountCannotBeDeleted"), await Answer("ok"));
        }

        [Fact]
        public async Task Demo_GetsCannedData_AndKeepsPointsInMemory()
        {
            var me = await maxim.Customer_Login("Demo@membership.example", "DEMO_PASSWORD");

            Assert.True(maxim.DemoMode);
            Assert.True(await maxim.Customer_UpdateAccount(me));
            // Demo mode answers these calls with canned data rather than server data.
            Assert.Equal(2, await maxim.Loyalty_GetVouchersCount());
            Assert.Equal(2, (await maxim.Loyalty_GetVouchers()).Count);
            Assert.Equal(1, (await maxim.Loyalty_GetCustomerWallet("UPick6")).Credit);
            var offers = await maxim.Loyalty_GetCashMatchOffers("A");
            var redeem = maxim.Loyalty_RedeemCashMatchOffer(offers[0], me.Points);
            await Answer("yes");
            Assert.True(await redeem);
            Assert.Contains(Text("DemoRewardRedeemed"), await Answer("ok"));
            Assert.True(await maxim.Loyalty_AdjustBalance(20, "Pick6"));
            // The demo member's points are kept only on the local object. The expected value is
            // the starting balance, minus 5000 for the first offer, plus the 20 added, which gives
            // 30.
            Assert.Equal(5010 - 5000 + 20, me.Points);
            Assert.False(await maxim.Loyalty_RedeemVoucher("MBL:123456789"));
            Assert.Contains(Text("DemoVoucherRedeem"), await Answer("ok"));
        }

        [Fact]
        public async Task NoAnswer_SignInCannotConnect_AndVenuesComeFromTheLastAnswer()
        {
            // This working fetch comes first, so the refused Maxim below has a previous answer to
            // fall back on.
            var venues = await maxim.Venues_Get("M");
            var refused = new Maxim(refusedAutoconf, ServerFixture.ContentUrl);

            Assert.Null(await refused.Customer_Login(Sam, birthDates[Sam]));
            Assert.Contains(Text("UnableToConnect"), await Answer("ok"));
            Assert.Equal(venues.Select(v => v.VenueID), (await refused.Venues_Get("M")).Select(v => v.VenueID));
        }

        [Fact]
        public async Task RefusedStatus_ShowsItsMessage_AndTheServerKeepsItsState()
        {
            // The birth date sent does not match the one held for this member, so the sign-in is
            // refused.
            Assert.Null(await maxim.Customer_Login(Chris, "02071978"));
            Assert.Contains(Text("InvalidLoginDetails"), await Answer("ok"));

            await SignIn(Jane);
            string barcode = server.Member(Jane).Vouchers[0].BarCode;
            var redeem = maxim.Loyalty_RedeemVoucher("MBL:" + barcode);
            // A wrong redeem code leaves the voucher on the server.
            await Answer("0000");
            Assert.False(await redeem);
            Assert.Contains(Text("VoucherRedeemCodeIncorrect"), await Answer("ok"));
            Assert.Contains(server.Member(Jane).Vouchers, v => v.BarCode == barcode);

            int points = server.Member(Jane).Points;
            var offer = (await maxim.Loyalty_GetCashMatchOffers("A")).Single(o => o.PointsRequired == 10000);
            // The client is told the member has far more points than needed, so the call reaches
            // the server. The server's refusal shows RequestProblem and leaves the points
            // unchanged.
            var cashMatch = maxim.Loyalty_RedeemCashMatchOffer(offer, 1000000);
            await Answer("yes");
            Assert.False(await cashMatch);
            Assert.Contains(Text("RequestProblem"), await Answer("ok"));
            Assert.Equal(points, server.Member(Jane).Points);
        }

        [Fact]
        public async Task Register_RefusesASecondSignUpFromOneDevice_AndTheSameDetailsTwice()
        {
            var phone = OnDevice(Guid.NewGuid().ToString("N"));
            Assert.NotNull(await phone.Customer_Register(NewRegister("Robin", "Hale", "robin.hale@members.example"), true));
            int members = server.State.Members.Count;

            // The second sign-up from the same device identifier is refused.
            Assert.Null(await phone.Customer_Register(NewRegister("Kim", "Hale", "kim.hale@members.example"), true));
            Assert.Contains(Text("AlreadyRegisteredWithDevice"), await Answer("ok"));
            // The email differs only in letter case and is still refused as the same details. The
            // member count shows that neither attempt added a member.
            Assert.Null(await maxim.Customer_Register(NewRegister("Robin", "Hale", "Robin.Hale@members.example"), false));
            Assert.Contains(Text("AlreadyRegisteredWithDetails"), await Answer("ok"));
            Assert.Equal(members, server.State.Members.Count);
        }

        [Fact]
        public async Task Anonymise_NeedsTheSurname_ThenTheMemberCannotSignIn()
        {
            await SignIn(Chris);
            var wrong = maxim.Customer_Anonymise();
            // Two confirmations come first, then the surname prompt.
            await Answer("yes");
            await Answer("yes");
            await Answer("Smith");
            Assert.False(await wrong);
            Assert.Contains(Text("IncorrectSurname"), await Answer("ok"));
            Assert.False(server.Member(Chris).Anonymised);

            var delete = maxim.Customer_Anonymise();
            await Answer("yes");
            await Answer("yes");
            // The correct surname typed in lower case is accepted.
            await Answer("delgado");
            Assert.True(await delete);
            Assert.True(server.Member(Chris).Anonymised);
            // Once anonymised, the member's original details no longer sign in.
            Assert.Null(await maxim.Customer_Login(Chris, birthDates[Chris]));
            Assert.Contains(Text("InvalidLoginDetails"), await Answer("ok"));
        }

        [Fact]
        public async Task PendingPoints_KeepTheCombinedAmountWhenRefused_AndWithoutAnswer()
        {
            // No one is signed in, so the call fails and the 30 is kept as pending.
            Assert.False(await maxim.Loyalty_AdjustBalance(30, "Pick6"));
            Assert.Equal("30", await maxim.SecureStorage_Get("UPick6"));

            // Secure storage is process-wide, so this refused instance adds its 20 to the same
            // pending key, which then holds 50.
            Assert.False(await new Maxim(refusedAutoconf, ServerFixture.ContentUrl).Loyalty_AdjustBalance(20, "Pick6"));
            Assert.Equal("50", await maxim.SecureStorage_Get("UPick6"));
        }
    }
}
