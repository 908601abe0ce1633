// Stand-in for the membership web service (autoconf and its .asmx calls) and the content server.
// Clients reach it through http_proxy and https_proxy; it answers by the request's host: autoconf.example
// (over https only), the endpoint host its autoconf answer names, and content.example (files under
// /Spin/RenveLix/).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

var config = new ConfigurationBuilder().AddCommandLine(args).Build();
string url = config["urls"] ?? "http://127.0.0.1:5080";
var app = MaximServer.Server.Build(url, config["data"]);
Console.WriteLine("Stand-in membership and content server on " + url + "; point http_proxy and https_proxy at it, and SSL_CERT_FILE at its autoconf.crt.");
app.Run();

namespace MaximServer
{
    public static class Server
    {
        public static ServerState State { get; private set; }

        static readonly ConcurrentDictionary<(Type, string), XmlSerializer> serializers = new ConcurrentDictionary<(Type, string), XmlSerializer>();
        static readonly Random random = new Random();
        static readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

        public static WebApplication Build(string url, string dataFile = null)
        {
            var state = ServerState.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            State = state;
            string contentDir = Path.Combine(AppContext.BaseDirectory, "content");
            string endpointHost = new Uri(state.Settings.MaximHTTP).Host;

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "autoconf.crt"), Path.Combine(AppContext.BaseDirectory, "autoconf.key"));
            builder.WebHost.ConfigureKestrel(k => k.ConfigureEndpointDefaults(listen => listen.Use(next => ctx => Tunnel.Serve(ctx, next, certificate))));
            var app = builder.Build();
            app.Run(async ctx =>
            {
                string host = ctx.Request.Host.Host.ToLowerInvariant();
                string path = ctx.Request.Path.Value ?? "";
                if (host == "autoconf.example" && ctx.Request.IsHttps && path.Equals("/Autoconf.asmx/ELDETIAConnect", StringComparison.OrdinalIgnoreCase))
                {
                    await Reply(ctx, Autoconf(state, ctx.Request.Query));
                }
                else if (host == endpointHost && path.Contains(".asmx/"))
                {
                    var q = ctx.Request.Query;
                    if (q["KeyID"] != state.Settings.APIConnector || q["authKey"] != state.Settings.APIConnector)
                    {
                        ctx.Response.StatusCode = 403;
                    }
                    else if (handlers.TryGetValue(path.Substring(path.LastIndexOf('/') + 1), out var h))
                    {
                        object answer;
                        lock (state.Gate)
                        {
                            var member = state.FindMember(q["MembershipNo"], q["Password"]);
                            answer = h.NeedsMember && member == null ? new StatusPO { StatusID = "-3000" } : h.Run(state, q, member);
                        }
                        await Reply(ctx, Wire(answer, h.Root));
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                    }
                }
                else if (host == "content.example" && path.StartsWith("/Spin/RenveLix/"))
                {
                    string file = Path.GetFullPath(Path.Combine(contentDir, path.Substring("/Spin/RenveLix/".Length)));
                    if (file.StartsWith(contentDir + Path.DirectorySeparatorChar) && File.Exists(file))
                    {
                        ctx.Response.ContentType = contentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream";
                        await ctx.Response.SendFileAsync(file);
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                    }
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
            });
            return app;
        }

        static Task Reply(HttpContext ctx, string xml)
        {
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            return ctx.Response.WriteAsync(xml);
        }

        static string Autoconf(ServerState state, IQueryCollection q)
        {
            XNamespace ns = "http://tempuri.org/";
            var s = state.Settings;
            bool ok = q["OperatorName"] == s.OperatorName && q["ELDETIAUsername"] == s.Username && q["ELDETIAAuthenticate"] == s.AuthKey;
            var answer = new XElement(ns + "ConnectionPO", new XElement(ns + "StatusID", ok ? "0" : "-1"));
            if (ok)
            {
                answer.Add(new XElement(ns + "MaximHTTP", s.MaximHTTP), new XElement(ns + "APIConnector", s.APIConnector));
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer;
        }

        // The web service's answer: the serialized document, escaped as the text of a <string>.
        public static string Wire(object po, string root)
        {
            var serializer = serializers.GetOrAdd((po.GetType(), root), k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2)));
            var ns = new XmlSerializerNamespaces();
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            var writer = new StringWriter();
            serializer.Serialize(writer, po, ns);
            string inner = writer.ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\">" + inner + "</string>";
        }

        record Handler(string Root, bool NeedsMember, Func<ServerState, IQueryCollection, Member, object> Run);

        static StatusPO Status(bool ok, string failure = null) => ok ? new StatusPO() : new StatusPO { StatusID = "-1", StatusDesc = failure };

        static readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase)
        {
            ["GetCustomer"] = new Handler("CustomerPO", true, (s, q, m) => m),
            ["SignUp"] = new Handler("CustomerPO", false, SignUp),
            ["SignUpWithHWID"] = new Handler("CustomerPO", false, SignUp),
            ["ChangeCustomerDetailsFull"] = new Handler("CustomerDataChangePO", true, ChangeDetails),
            ["IsSignedIn"] = new Handler("IsSignedInPO", true, (s, q, m) => new StatusPO()),
            ["RegisterCustomerMinutes"] = new Handler("AddVisitPO", true, AddVisit),
            ["GetCustomerChannelPreferences"] = new Handler("ChannelPreferencesPO", true, (s, q, m) => m.ContactPrefs),
            ["SetCustomerChannelPreferences"] = new Handler("ChannelPreferencesPO", true, SetPrefs),
            ["GetCustomerBalance"] = new Handler("DecimalPO", true, (s, q, m) => new ResponsePO { Response = m.Balance.ToString("0.00", CultureInfo.InvariantCulture) }),
            ["SetLanguagePreference"] = new Handler("StatusResponsePO", true, (s, q, m) => { if (string.IsNullOrEmpty(q["Langtag"])) return Status(false); m.Langtag = q["Langtag"]; return Status(true); }),
            ["AnonymiseCustomer"] = new Handler("BooleanPO", true, Anonymise),
            ["GetVenues"] = new Handler("ArrayOfVenuesPO", false, (s, q, m) => s.Venues.Where(v => v.Brand == q["brand"]).ToList()),
            ["GetCustomerVouchers"] = new Handler("ArrayOfCustomerVoucherPO", true, (s, q, m) => m.Vouchers.Count > 0 ? m.Vouchers : new List<CustomerVoucherPO> { new CustomerVoucherPO { VoucherTemplateID = "0" } }),
            ["GetVoucher"] = new Handler("VoucherTemplatePO", true, GetVoucher),
            ["RedeemVoucher"] = new Handler("RedeemVoucherPO", true, RedeemVoucher),
            ["GetSGVouchers"] = new Handler("SGVoucherListPO", true, (s, q, m) => new SGVoucherListPO { Vouchers = s.SGVouchers }),
            ["GetCustomerCashMatchOffers"] = new Handler("ArrayOfCashMatchPO", true, (s, q, m) => s.CashMatchOffers.Where(o => o.Brand == q["brand"]).ToList()),
            ["RedeemCashMatchOffer"] = new Handler("RedeemCashMatchPO", true, RedeemCashMatch),
            ["GetCustomerWallets"] = new Handler("ArrayOfMobileGameCreditsPO", true, (s, q, m) => m.Wallets),
            ["GameCreditUpdate"] = new Handler("MobileGameCreditsPO", true, GameCreditUpdate),
            ["AdjustCustomerRewardsBalance"] = new Handler("AdjustCustomerRewardsPO", true, (s, q, m) =>
            {
                bool ok = int.TryParse(q["Amount"], out int amount);
                m.Points += ok ? amount : 0;
                return Status(ok, "Invalid amount");
            }),
            ["GetSpinGames"] = new Handler("MBSGamesListPO", true, (s, q, m) => new MBSGamesListPO
            {
                Games = s.SpinGames.Select(g => new MBSGamePO { GameID = g.GameID, GameName = g.GameName, Description = g.Description, ImageURL = g.ImageURL, PlaysRemaining = PlaysLeft(g, m) }).ToList()
            }),
            ["PlaySpinGame"] = new Handler("MBSPlayResultPO", true, PlaySpinGame),
            ["DeliverSpinPrize"] = new Handler("MBSPrizeListPO", true, DeliverSpinPrize),
            ["CheckPromoCode"] = new Handler("IntegerPO", false, (s, q, m) => new ResponsePO { Response = FindPromo(s, q) != null ? "1" : "0" }),
            ["GiveMePromoVoucher"] = new Handler("IntegerPO", true, GivePromoVoucher),
            ["GetCustomerLeaflets"] = new Handler("MBLeafletsPO", true, (s, q, m) => new MBLeafletsPO { Leaflets = s.Leaflets }),
            ["GetMachineCategories"] = new Handler("ArrayOfMachineCategoriesPO", true, (s, q, m) =>
                s.MachineCategories.Select(c => new MachineCategoriesPO { MachineID = c.MachineID, MachineCategoryName = c.MachineCategoryName, CustomerSelected = m.MachinesChosen.Contains(c.MachineID) }).ToList()),
            ["SetCustomerFavouriteMachineFlag"] = new Handler("SetCustomerFavouriteMachinePO", true, SetMachineFlag),
            ["GetCountries"] = new Handler("CountriesPO", false, (s, q, m) => new CountriesPO { Countries = s.Countries }),
        };

        static object SignUp(ServerState s, IQueryCollection q, Member none)
        {
            string birthdate = ((string)q["birthdate"] ?? "").Replace(" ", "");
            string hwid = q["HWID"];
            if (!DateTime.TryParseExact(birthdate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                return new Member { StatusID = "-13000" };
            }
            if (!string.IsNullOrEmpty(hwid) && s.Members.Any(m => m.HWID == hwid))
            {
                return new Member { StatusID = "-13130" };
            }
            if (s.Members.Any(m => !m.Anonymised && Same(m.FirstName, q["firstname"]) && Same(m.Surname, q["surname"]) && Same(m.Email, q["email"]) && m.Password == birthdate))
            {
                return new Member { StatusID = "-13030" };
            }
            var member = new Member
            {
                MembershipNo = (s.NextMembershipNo++).ToString(),
                Password = birthdate,
                Title = q["title"],
                FirstName = q["firstname"],
                Surname = q["surname"],
                Address1 = q["address1"],
                Address2 = q["address2"],
                Address3 = q["address3"],
                Town = q["town"],
                County = q["county"],
                PostCode = q["postcode"],
                PhoneNumber = q["hometelephone"],
                MobilePhone = q["mobiletelephone"],
                Email = q["email"],
                FavVenueID = q["VenueID"],
                NationalityID = q["NationalityID"].LastOrDefault(),
                Occupation = q["Occupation"],
                HWID = hwid
            };
            s.Members.Add(member);
            return member;
        }

        static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

        static object ChangeDetails(ServerState s, IQueryCollection q, Member m)
        {
            m.FirstName = q["firstname"];
            m.Surname = q["surname"];
            m.Address1 = q["address1"];
            m.Address2 = q["address2"];
            m.Address3 = q["address3"];
            m.Town = q["town"];
            m.County = q["county"];
            m.PostCode = q["postcode"];
            m.PhoneNumber = q["hometelephone"];
            m.MobilePhone = q["mobilephone"];
            m.Email = q["emailaddress"];
            m.FaceBookID = q["facebookID"];
            m.FavVenueID = q["favvenueid"];
            if (q.ContainsKey("NationalityID"))
            {
                m.NationalityID = q["NationalityID"];
            }
            if (q.ContainsKey("occupation"))
            {
                m.Occupation = q["occupation"];
            }
            return new StatusPO();
        }

        static object AddVisit(ServerState s, IQueryCollection q, Member m)
        {
            var venue = s.Venues.FirstOrDefault(v => v.SSID == q["venueSSID"]);
            if (venue == null || !int.TryParse(q["Minutes"], out int minutes) || minutes <= 0)
            {
                return Status(false, "Unknown venue or minutes");
            }
            m.Visits.Add(new Visit { VenueID = venue.VenueID, VisitDate = q["VisitDate"], Minutes = minutes });
            return new StatusPO();
        }

        static object SetPrefs(ServerState s, IQueryCollection q, Member m)
        {
            bool ok = bool.TryParse(q["Mail"], out bool mail) & bool.TryParse(q["Email"], out bool email) & bool.TryParse(q["SMS"], out bool sms)
                & bool.TryParse(q["Push"], out bool push) & bool.TryParse(q["Telephone"], out bool phone);
            if (ok)
            {
                m.ContactPrefs = new ChannelPreferencesPO { DirectMail = mail, Email = email, SMS = sms, PushBroadcast = push, Other = phone };
            }
            return Status(ok, "Invalid preference");
        }

        static object Anonymise(ServerState s, IQueryCollection q, Member m)
        {
            if (!Same(m.Surname, q["Surname"]))
            {
                return Status(false, "Surname does not match");
            }
            m.Anonymised = true;
            m.Title = m.FirstName = m.Address1 = m.Address2 = m.Address3 = m.Town = m.County = m.PostCode = m.PhoneNumber = m.MobilePhone = m.Email = m.FaceBookID = m.HWID = null;
            m.Surname = "Anonymised";
            return new StatusPO();
        }

        static object GetVoucher(ServerState s, IQueryCollection q, Member m)
        {
            var voucher = m.Vouchers.FirstOrDefault(v => v.VoucherTemplateID == q["VoucherTemplateID"]);
            var template = s.VoucherTemplates.FirstOrDefault(t => t.VoucherTemplateID == q["VoucherTemplateID"]);
            return voucher == null || template == null ? Status(false, "No such voucher") : template.For(voucher);
        }

        static object RedeemVoucher(ServerState s, IQueryCollection q, Member m)
        {
            var voucher = m.Vouchers.FirstOrDefault(v => v.BarCode == q["VoucherBarCode"]);
            var template = s.VoucherTemplates.FirstOrDefault(t => t.VoucherTemplateID == voucher?.VoucherTemplateID);
            if (template == null || template.RedemptionCode != q["RedemptionCode"])
            {
                return Status(false, "Incorrect redemption code");
            }
            int uses = int.Parse(voucher.UsesRemaining) - 1;
            voucher.UsesRemaining = uses.ToString();
            if (uses <= 0)
            {
                m.Vouchers.Remove(voucher);
            }
            return new StatusPO();
        }

        static object RedeemCashMatch(ServerState s, IQueryCollection q, Member m)
        {
            var offer = s.CashMatchOffers.FirstOrDefault(o => o.CashMatchID == q["CashMatchID"]);
            if (offer == null || m.Points < offer.PointsRequired)
            {
                return Status(false, "Offer unavailable or not enough points");
            }
            m.Points -= offer.PointsRequired;
            s.GiveVoucher(m, offer.VoucherTemplateID);
            return new StatusPO();
        }

        static object GameCreditUpdate(ServerState s, IQueryCollection q, Member m)
        {
            var wallet = m.Wallets.FirstOrDefault(w => w.WalletID == q["WalletID"] && w.GameID == q["GameID"]);
            if (wallet == null || !int.TryParse(q["Value"], out int value) || wallet.Credit + value < 0)
            {
                return Status(false, "Wallet unavailable or not enough credit");
            }
            wallet.Credit += value;
            return new StatusPO();
        }

        static int PlaysLeft(SpinGame game, Member m) => game.MaxPlays - m.SpinPlays.Count(p => p.GameID == game.GameID);

        static object PlaySpinGame(ServerState s, IQueryCollection q, Member m)
        {
            var game = s.SpinGames.FirstOrDefault(g => g.GameID == q["GameID"]);
            if (game == null || PlaysLeft(game, m) <= 0)
            {
                return new MBSPlayResultPO { StatusID = "-1", GameID = q["GameID"] };
            }
            int pick = random.Next(game.Prizes.Sum(p => p.Weight));
            var prize = game.Prizes.First(p => (pick -= p.Weight) < 0);
            var play = new MBSPlayResultPO { PlayID = (s.NextPlayID++).ToString(), GameID = game.GameID, PrizeID = prize.PrizeID, PrizeName = prize.PrizeName };
            m.SpinPlays.Add(play);
            return play;
        }

        static object DeliverSpinPrize(ServerState s, IQueryCollection q, Member m)
        {
            var play = m.SpinPlays.FirstOrDefault(p => p.PlayID == q["PlayID"]);
            if (play == null || play.Delivered)
            {
                return new MBSPrizeListPO { Prizes = new List<MBSPrize>(), StatusID = "-1", StatusDesc = "No prize to deliver" };
            }
            var prize = s.SpinGames.First(g => g.GameID == play.GameID).Prizes.First(p => p.PrizeID == play.PrizeID);
            play.Delivered = true;
            m.Points += prize.Points;
            string barcode = string.IsNullOrEmpty(prize.VoucherTemplateID) ? null : s.GiveVoucher(m, prize.VoucherTemplateID).BarCode;
            return new MBSPrizeListPO { Prizes = new List<MBSPrize> { new MBSPrize { PrizeID = prize.PrizeID, PrizeName = prize.PrizeName, PrizeValue = prize.Points.ToString(), VoucherBarCode = barcode } } };
        }

        static PromoCode FindPromo(ServerState s, IQueryCollection q) => s.PromoCodes.FirstOrDefault(p => Same(p.Code, q["PromoCode"]));

        static object GivePromoVoucher(ServerState s, IQueryCollection q, Member m)
        {
            var promo = FindPromo(s, q);
            if (promo == null || m.PromoCodesUsed.Contains(promo.Code))
            {
                return new ResponsePO { Response = "0" };
            }
            m.PromoCodesUsed.Add(promo.Code);
            s.GiveVoucher(m, promo.VoucherTemplateID);
            return new ResponsePO { Response = "1" };
        }

        static object SetMachineFlag(ServerState s, IQueryCollection q, Member m)
        {
            string id = q["MachineID"];
            if (!s.MachineCategories.Any(c => c.MachineID == id) || !bool.TryParse(q["MachineChosen"], out bool chosen))
            {
                return Status(false, "Unknown machine category");
            }
            m.MachinesChosen.Remove(id);
            if (chosen)
            {
                m.MachinesChosen.Add(id);
            }
            return new StatusPO();
        }
    }
}
