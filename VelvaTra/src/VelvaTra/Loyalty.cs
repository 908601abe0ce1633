/*
 * Data types for the loyalty side of the app: vouchers, safer-gambling vouchers, cash-match
 * offers, wallets, games, game plays and prizes, and promotional leaflets. They carry no logic;
 * each is a set of public get/set properties. Most values are strings, including dates, counts and
 * flags such as IsQRCode and Stakable. A few are bool, int or DateTime, so converting and checking
 * the rest is left to the code that reads them.
 */
using System;
using System.Collections.Generic;

namespace VelvaTra
{
    /// <summary>
    /// Holds only the template id; the voucher's details are in VoucherTemplate, which has the same
    /// VoucherTemplateID property.
    /// </summary>
    public class CustomerVoucher
    {
        public string VoucherTemplateID { get; set; }
    }

    public class VoucherTemplate
    {
        public string StatusID { get; set; }
        public string VoucherTemplateID { get; set; }
        public string SessionTemplateID { get; set; }
        public string BarCode { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Terms { get; set; }
        public string ImageURL { get; set; }
        /// <summary>
        /// StartDate and ExpiryDate are strings, while PrintFromTime and PrintToTime below are
        /// DateTime.
        /// </summary>
        public string StartDate { get; set; }
        public string ExpiryDate { get; set; }
        /// <summary>
        /// HasTimes sits beside PrintFromTime and PrintToTime. A DateTime that is never set stays
        /// DateTime.MinValue.
        /// </summary>
        public bool HasTimes { get; set; }
        public DateTime PrintFromTime { get; set; }
        public DateTime PrintToTime { get; set; }
        /// <summary>
        /// IsQRCode is a string while DisplayQRcode is a bool; they are separate properties and
        /// nothing here keeps them in step.
        /// </summary>
        public string IsQRCode { get; set; }
        /// <summary>
        /// MaximumUses and UsesRemaining are text, so comparing or counting them needs a parse
        /// first.
        /// </summary>
        public string MaximumUses { get; set; }
        public string UsesRemaining { get; set; }
        public string Stakable { get; set; }
        public bool Supressed { get; set; }
        public string ValidInSiteID { get; set; }
        public string ValidInSites { get; set; }
        public bool DisplayBarcode { get; set; }
        public bool DisplayQRcode { get; set; }
        public bool DisplayTextCode { get; set; }
    }

    /// <summary>
    /// A safer-gambling voucher as SGVoucherPO sends it. DisplayFormat 1-5 picks text, barcode
    /// and QR code.
    /// </summary>
    public class SGVoucherTemplate
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Offer { get; set; }
        public string Validity { get; set; }
        public string StartDate { get; set; }
        public string Expiry { get; set; }
        public string ImageUri { get; set; }
        /// <summary>
        /// A string, not a number, so checking it against 1 to 5 compares text or needs a parse.
        /// </summary>
        public string DisplayFormat { get; set; }
    }

    /// <summary>
    /// Redeemable and PointsStatus are set by the app from the member's points before the list is
    /// shown.
    /// </summary>
    public class CashMatchOffer
    {
        public string StatusID { get; set; }
        public string CashMatchID { get; set; }
        public string CashMatchText { get; set; }
        public string CashMatchValue { get; set; }
        /// <summary>
        /// An int, so it can be compared with a points total directly; if it is never set it is 0.
        /// </summary>
        public int PointsRequired { get; set; }
        public string ValidityDays { get; set; }
        public string VoucherTitle { get; set; }
        public string VoucherOffer { get; set; }
        public string VoucherTerms { get; set; }
        public string VoucherImage { get; set; }
        public bool Redeemable { get; set; }
        public string PointsStatus { get; set; }
    }

    /// <summary>
    /// CustomerWallet and LoyaltyGame share WalletID, GameID and Credit; LoyaltyGame adds Name,
    /// Enabled and PrizeTable.
    /// </summary>
    public class CustomerWallet
    {
        public string WalletID { get; set; }
        public string GameID { get; set; }
        public string GameTitle { get; set; }
        public int Credit { get; set; }
    }

    public class LoyaltyGame
    {
        public string Name { get; set; }
        public string WalletID { get; set; }
        public string GameID { get; set; }
        public bool Enabled { get; set; }
        public int Credit { get; set; }
        public string PrizeTable { get; set; }
    }

    public class MBSGamePO
    {
        public string GameID { get; set; }
        public string GameName { get; set; }
    }

    /// <summary>
    /// A play's result carries only the prize's name; MBSPrizeResult pairs a name with a value.
    /// </summary>
    public class MBSPlayResultPO
    {
        public string StatusID { get; set; }
        public string PlayID { get; set; }
        public string PrizeName { get; set; }
    }

    public class MBSPrizeResult
    {
        public string PrizeName { get; set; }
        public string PrizeValue { get; set; }
    }

    /// <summary>
    /// {"Leaflets":{"MBLeafletPO":[...]}} once CustomerLeaflets_Get has unwrapped MBLeafletsPO.
    /// </summary>
    public class PromoLeaflets
    {
        public MBLeafletArray Leaflets { get; set; }
    }

    public class MBLeafletArray
    {
        /// <summary>
        /// This property has the same name as its item type, MBLeafletPO.
        /// </summary>
        public List<MBLeafletPO> MBLeafletPO { get; set; }
    }

    public class MBLeafletPO
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
    }
}
