/*
 * Drives a loyalty screen with two views, vouchers and rewards, chosen by the string tag of a
 * tapped element. The last view is remembered and re-shown each time the page appears. Each view
 * fetches its list from AppController and keeps it in a field, so it only reloads when forced or
 * when the cache is invalidated. Rewards are also invalidated when the account's point total
 * changes, and a successful reward redemption clears the voucher cache. One shared loading overlay
 * covers every load and is hidden after a delay in finally blocks.
 */
using VelvaTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenveLix.Controllers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoyaltyPage : ContentPage
    {
        /// <summary>
        /// Also the page's binding context, and its CurrentView is updated on every view change.
        /// </summary>
        AppController AppController;
        /// <summary>
        /// Null until the first appearance, when it defaults to the voucher view.
        /// </summary>
        string lastView;
        /// <summary>
        /// Point total seen at the last rewards check; starts at 0, and a different current total
        /// empties cashMatchOffers.
        /// </summary>
        int lastPoints;
        /// <summary>
        /// Set while a voucher link is being opened so repeated taps are ignored.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Milliseconds GetVouchers waits before hiding the overlay; a cached visit or a failed
        /// load reuses whatever value the last successful load left.
        /// </summary>
        int loadingDelay = 250;
        /// <summary>
        /// Null means not yet loaded or invalidated; an empty list is kept as a valid, loaded
        /// result.
        /// </summary>
        List<VelvaTra.VoucherTemplate> vouchers;
        List<CashMatchOffer> cashMatchOffers;

        public LoyaltyPage (AppController appController)
		{
			InitializeComponent ();
			AppController = appController;
			BindingContext = AppController;
            MainGrid.Margin = AppController.MainGridThickness;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (String.IsNullOrEmpty(lastView))
            {
                lastView = "loyalty_vouchers";
            }
            // Runs on every appearance, but the cached lists mean most returns to this page show
            // data without a new fetch.
            ChangeView(lastView);
        }

        private void ChangeView_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The tag is expected to be "loyalty_vouchers" or "loyalty_rewards".
                var tag = (e as TappedEventArgs).Parameter as string;
                ChangeView(tag);
            }
            catch (Exception ex) { }
        }
        private async void ChangeView(string value)
        {
            try
            {
                // The loaders are async void and not awaited, so the current view is recorded as
                // soon as loading starts, not when it ends.
                await Task.Delay(250);
                switch (value)
                {
                    case "loyalty_vouchers":
                        GetVouchers();
                        break;
                    case "loyalty_rewards":
                        GetRewards();
                        break;
                }
                // An unrecognised tag still becomes the current and remembered view, with nothing
                // loaded.
                AppController.CurrentView = lastView = value;
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Shows the loading overlay, loads vouchers when forced or when none are cached, and sets
        /// the status text from the count, or says the load failed. The overlay always hides in
        /// finally, even when the load fails or nothing needed loading.
        /// </summary>
        private async void GetVouchers(bool forceUpdate = false)
        {
            try
            {
                if (forceUpdate || vouchers == null)
                {
                    VouchersList.Opacity = 0;
                    VoucherStatus.Text = "Loading Vouchers..";
                    LoadingView.IsVisible = true;
                    await Task.Delay(100);

                    // Only one voucher request is made per load; the result replaces the cache and
                    // becomes the list's item source.
                    vouchers = await AppController.Loyalty_GetVouchers(false);
                    loadingDelay = 250;
                    switch (vouchers.Count)
                    {
                        case 0:
                            VoucherStatus.Text = "You don't have any vouchers";
                            break;
                        case 1:
                            VoucherStatus.Text = "You have 1 voucher";
                            break;
                        default:
                            VoucherStatus.Text = "You have " + vouchers.Count +" vouchers";
                            // Larger lists keep the overlay up longer, e.g. 4 vouchers give 250 ×
                            // 4 = 1000 ms.
                            loadingDelay *= vouchers.Count;
                            break;
                    }
                    BindableLayout.SetItemsSource(VouchersList, vouchers);
                }
            }
            catch (Exception ex)
            {
                VoucherStatus.Text = "Unable to load your vouchers at this time, please try again later";
            }
            finally
            {
                await Task.Delay(loadingDelay);
                LoadingView.IsVisible = false;
                VouchersList.Opacity = 1;
            }
        }
        private async void redeemVoucher_Tapped(object sender, EventArgs e)
        {
            try
            {
                var code = (e as TappedEventArgs).Parameter as string;
                if(await AppController.Loyalty_RedeemVoucher(code))
                {
                    // Forced because the cached list is non-null and would otherwise be kept.
                    GetVouchers(true);
                }
            }
            catch (Exception ex) { }
        }
        private async void voucherLink_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!isBusy)
                {
                    isBusy = true;
                    var url = (e as TappedEventArgs).Parameter as string;
                    if (!string.IsNullOrEmpty(url))
                    {
                        await AppController._maxim.OpenBrowser(url, true);
                    }
                    else
                    {
                        AppController._maxim.ShowMessage("", "Sorry we are unable to open this link");
                    }
                    // The pause before clearing isBusy stops a quick second tap from opening the
                    // link again.
                    await Task.Delay(200);
                    isBusy = false;
                }
            }
            catch(Exception ex)
            {
                AppController._maxim.ShowMessage("", "Sorry there is a problem with this link");
                isBusy = false;
            }
        }
        private async void GetRewards(bool force = false)
        {
            // A local that hides the field, so rewards always wait 500 ms before hiding the
            // overlay, even when nothing is fetched.
            var loadingDelay = 500;
            try
            {
                // For example, points dropping from 120 to 80 after a redemption discard the
                // cached offers.
                if (force || lastPoints != AppController.Account.Points)
                {
                    cashMatchOffers = null;
                }
                lastPoints = AppController.Account.Points;
                if (cashMatchOffers == null)
                {
                    LoadingView.IsVisible = true;
                    await Task.Delay(250);
                    cashMatchOffers = await AppController.Loyalty_GetRewards();
                    BindableLayout.SetItemsSource(RewardsList, cashMatchOffers);
                }
            }
            catch (Exception ex) { }
            finally
            {
                await Task.Delay(loadingDelay);
                LoadingView.IsVisible = false;
            }
        }
        private async void redeemReward_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The parameter is the bound offer object; anything else yields null and only the
                // finally runs.
                var reward = (e as TappedEventArgs).Parameter as CashMatchOffer;
                if(reward != null)
                {
                    LoadingView.IsVisible = true;
                    await Task.Delay(100);
                    if (await AppController.Loyalty_RedeemReward(reward))
                    {
                        RedemptionSuccess.Show(reward.CashMatchText);
                        // Forcing the reload refreshes offers even when the point total did not
                        // change.
                        GetRewards(true);
                        // Cleared so the next switch to the voucher view fetches vouchers again.
                        vouchers = null;
                    }
                }
            }
            catch (Exception ex) { }
            finally
            {
                await Task.Delay(100);
                LoadingView.IsVisible = false;
            }
        }

    }
}
