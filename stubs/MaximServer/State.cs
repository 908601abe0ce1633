// Stand-in for the membership web service's data: its settings, members, venues, vouchers, offers,
// games and lists, loaded from seed.json and kept in memory. Element names are the web service's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using JsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace MaximServer
{
    public class Settings
    {
        public string OperatorName { get; set; }
        public string Username { get; set; }
        public string AuthKey { get; set; }
        public string MaximHTTP { get; set; }
        public string APIConnector { get; set; }
    }

    public class ServerState
    {
        public Settings Settings { get; set; }
        public int NextMembershipNo { get; set; }
        public long NextBarcode { get; set; }
        public int NextPlayID { get; set; }
        public List<Member> Members { get; set; } = new List<Member>();
        public List<VenuePO> Venues { get; set; } = new List<VenuePO>();
        public List<VoucherTemplatePO> VoucherTemplates { get; set; } = new List<VoucherTemplatePO>();
        public List<SGVoucherPO> SGVouchers { get; set; } = new List<SGVoucherPO>();
        public List<CashMatchPO> CashMatchOffers { get; set; } = new List<CashMatchPO>();
        public List<SpinGame> SpinGames { get; set; } = new List<SpinGame>();
        public List<PromoCode> PromoCodes { get; set; } = new List<PromoCode>();
        public List<MBLeafletPO> Leaflets { get; set; } = new List<MBLeafletPO>();
        public List<MachineCategoriesPO> MachineCategories { get; set; } = new List<MachineCategoriesPO>();
        public List<CountryPO> Countries { get; set; } = new List<CountryPO>();

        [JsonIgnore]
        public readonly object Gate = new object();

        public static ServerState Load(string path) => JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path));

        public Member FindMember(string membershipNo, string password) =>
            Members.FirstOrDefault(m => !m.Anonymised && m.MembershipNo == membershipNo && m.Password == password);

        public CustomerVoucherPO GiveVoucher(Member member, string templateID)
        {
            var template = VoucherTemplates.First(t => t.VoucherTemplateID == templateID);
            var voucher = new CustomerVoucherPO { VoucherTemplateID = templateID, BarCode = (NextBarcode++).ToString(), UsesRemaining = template.MaximumUses };
            member.Vouchers.Add(voucher);
            return voucher;
        }
    }

    [XmlType("CustomerPO")]
    public class Member
    {
        public string StatusID { get; set; } = "0";
        public string MembershipNo { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhone { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
        public string Email { get; set; }
        public string FaceBookID { get; set; }
        public string FavVenueID { get; set; }
        public int Points { get; set; }
        public string Langtag { get; set; }
        public string Occupation { get; set; }
        public string NationalityID { get; set; }
        public string DisplayName { get; set; }
        public bool IsValidated { get; set; }
        [XmlIgnore] public string HWID { get; set; }
        [XmlIgnore] public decimal Balance { get; set; }
        [XmlIgnore] public bool Anonymised { get; set; }
        [XmlIgnore] public ChannelPreferencesPO ContactPrefs { get; set; } = new ChannelPreferencesPO();
        [XmlIgnore] public List<CustomerVoucherPO> Vouchers { get; set; } = new List<CustomerVoucherPO>();
        [XmlIgnore] public List<MobileGameCreditsPO> Wallets { get; set; } = new List<MobileGameCreditsPO>();
        [XmlIgnore] public List<string> MachinesChosen { get; set; } = new List<string>();
        [XmlIgnore] public List<Visit> Visits { get; set; } = new List<Visit>();
        [XmlIgnore] public List<MBSPlayResultPO> SpinPlays { get; set; } = new List<MBSPlayResultPO>();
        [XmlIgnore] public List<string> PromoCodesUsed { get; set; } = new List<string>();
    }

    public class Visit
    {
        public string VenueID { get; set; }
        public string VisitDate { get; set; }
        public int Minutes { get; set; }
    }

    public class StatusPO
    {
        public string StatusID { get; set; } = "0";
        public string StatusDesc { get; set; }
    }

    public class ResponsePO
    {
        public string StatusID { get; set; } = "0";
        public string Response { get; set; }
    }

    public class ChannelPreferencesPO
    {
        public string StatusID { get; set; } = "0";
        public bool DirectMail { get; set; }
        public bool Email { get; set; }
        public bool SMS { get; set; }
        public bool PushBroadcast { get; set; }
        public bool Other { get; set; }
    }

    [XmlType("VenuesPO")]
    public class VenuePO
    {
        public string StatusID { get; set; } = "0";
        public string VenueID { get; set; }
        public string SiteName { get; set; }
        public string SiteAddress { get; set; }
        public string Email { get; set; }
        public string SiteTelephone { get; set; }
        public string FaceBookURL { get; set; }
        public double Longtitude { get; set; }
        public double Latitude { get; set; }
        public string InClubPrinting { get; set; }
        public string ImageURL { get; set; }
        public string Description { get; set; }
        public string Manager { get; set; }
        [XmlIgnore] public string Brand { get; set; }
        [XmlIgnore] public string SSID { get; set; }
    }

    [XmlType("CustomerVoucherPO")]
    public class CustomerVoucherPO
    {
        public string StatusID { get; set; } = "0";
        public string VoucherTemplateID { get; set; }
        public string BarCode { get; set; }
        public string UsesRemaining { get; set; }
    }

    [XmlType("VoucherTemplatePO")]
    public class VoucherTemplatePO
    {
        public string StatusID { get; set; } = "0";
        public string VoucherTemplateID { get; set; }
        public string BarCode { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Terms { get; set; }
        public string ImageURL { get; set; }
        public string StartDate { get; set; }
        public string ExpiryDate { get; set; }
        public bool HasTimes { get; set; }
        public DateTime PrintFromTime { get; set; }
        public DateTime PrintToTime { get; set; }
        public string IsQRCode { get; set; }
        public string MaximumUses { get; set; }
        public string UsesRemaining { get; set; }
        public string SessionTemplateID { get; set; }
        public string Stakable { get; set; }
        public bool Supressed { get; set; }
        public string ValidInSiteID { get; set; }
        public string ValidInSites { get; set; }
        public bool DisplayBarcode { get; set; }
        public bool DisplayQRcode { get; set; }
        public bool DisplayTextCode { get; set; }
        [XmlIgnore] public string RedemptionCode { get; set; }

        public VoucherTemplatePO For(CustomerVoucherPO voucher)
        {
            var copy = (VoucherTemplatePO)MemberwiseClone();
            copy.BarCode = voucher.BarCode;
            copy.UsesRemaining = voucher.UsesRemaining;
            return copy;
        }
    }

    [XmlType("SGVoucherPO")]
    public class SGVoucherPO
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Offer { get; set; }
        public string Validity { get; set; }
        public string StartDate { get; set; }
        public string Expiry { get; set; }
        public string ImageUri { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class SGVoucherListPO
    {
        public List<SGVoucherPO> Vouchers { get; set; }
        public string StatusID { get; set; } = "0";
        public string StatusDesc { get; set; } = "";
    }

    [XmlType("CashMatchPO")]
    public class CashMatchPO
    {
        public string StatusID { get; set; } = "0";
        public string CashMatchID { get; set; }
        public string CashMatchText { get; set; }
        public string CashMatchValue { get; set; }
        public int PointsRequired { get; set; }
        public string ValidityDays { get; set; }
        public string VoucherImage { get; set; }
        public string VoucherTitle { get; set; }
        public string VoucherOffer { get; set; }
        public string VoucherTerms { get; set; }
        [XmlIgnore] public string Brand { get; set; }
        [XmlIgnore] public string VoucherTemplateID { get; set; }
    }

    [XmlType("MobileGameCreditsPO")]
    public class MobileGameCreditsPO
    {
        public string StatusID { get; set; } = "0";
        public string WalletID { get; set; }
        public string GameID { get; set; }
        public string GameTitle { get; set; }
        public int Credit { get; set; }
    }

    public class SpinGame
    {
        public string GameID { get; set; }
        public string GameName { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
        public int MaxPlays { get; set; }
        public List<SpinPrize> Prizes { get; set; } = new List<SpinPrize>();
    }

    public class SpinPrize
    {
        public string PrizeID { get; set; }
        public string PrizeName { get; set; }
        public int Points { get; set; }
        public string VoucherTemplateID { get; set; }
        public int Weight { get; set; }
    }

    [XmlType("MBSGamePO")]
    public class MBSGamePO
    {
        public string GameID { get; set; }
        public string GameName { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
        public int PlaysRemaining { get; set; }
    }

    public class MBSGamesListPO
    {
        public string StatusID { get; set; } = "0";
        public string StatusDesc { get; set; } = "";
        public List<MBSGamePO> Games { get; set; }
    }

    public class MBSPlayResultPO
    {
        public string StatusID { get; set; } = "0";
        public string PlayID { get; set; }
        public string GameID { get; set; }
        public string PrizeID { get; set; }
        public string PrizeName { get; set; }
        public bool Delivered { get; set; }
    }

    [XmlType("MBSPrize")]
    public class MBSPrize
    {
        public string PrizeID { get; set; }
        public string PrizeName { get; set; }
        public string PrizeValue { get; set; }
        public string VoucherBarCode { get; set; }
    }

    public class MBSPrizeListPO
    {
        public List<MBSPrize> Prizes { get; set; }
        public string StatusID { get; set; } = "0";
        public string StatusDesc { get; set; } = "";
    }

    public class PromoCode
    {
        public string Code { get; set; }
        public string VoucherTemplateID { get; set; }
    }

    [XmlType("MBLeafletPO")]
    public class MBLeafletPO
    {
        public string LeafletID { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
    }

    public class MBLeafletsPO
    {
        public string StatusID { get; set; } = "0";
        public List<MBLeafletPO> Leaflets { get; set; }
    }

    [XmlType("MachineCategoriesPO")]
    public class MachineCategoriesPO
    {
        public string StatusID { get; set; } = "0";
        public string MachineID { get; set; }
        public string MachineCategoryName { get; set; }
        public bool CustomerSelected { get; set; }
    }

    [XmlType("CountryPO")]
    public class CountryPO
    {
        public string CountryID { get; set; }
        public string CountryName { get; set; }
    }

    public class CountriesPO
    {
        public string StatusID { get; set; } = "0";
        public List<CountryPO> Countries { get; set; }
    }
}
