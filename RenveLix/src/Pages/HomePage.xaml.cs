/*
 * Home screen that shows the member's name, membership number and barcode, a grid of tiles leading
 * to other pages, and a ticker loaded from a URL. The constructor binds the page to the shared
 * AppController, sizes the tiles and wires up the ticker events. OnAppearing refreshes the
 * membership details every time the page is shown and fades the grid in once. All tile taps go
 * through one handler, guarded by a busy flag, that checks Account_IsGuestModeActive or
 * Location_WithinUK before opening some pages. Ticker taps either open a browser or push a page
 * whose header and text are first stored on the controller.
 */
using RenveLix.Controllers;
using System;
using System.Threading.Tasks;
using TickerFeed;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Common;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        AppController AppController;
        /// <summary>
        /// isLoaded limits the fade-in to the first appearance; isBusy drops taps while an earlier
        /// tap is still being handled.
        /// </summary>
        bool isLoaded, isBusy;

        public HomePage(AppController appController)
        {
            InitializeComponent();

            AppController = appController;
            BindingContext = AppController;
            MainGrid.Margin = AppController.MainGridThickness;

            SetImageSizes();
            SetupTickerFeed();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, so values changed on the controller while other pages
            // were open show up on return.
            SetMembership();

            if (!isLoaded)
            {
                isLoaded = true;

                // The fade is not awaited, so OnAppearing finishes while the 1000 ms animation is
                // still running.
                await Task.Delay(250);
                MainGrid.FadeTo(1, 1000);
            }
        }

        void SetMembership()
        {
            FirstNameLabel.Text = AppController.Account.FirstName.ToUpper();
            CodeLabel.Text = AppController.Account.MembershipNo;
            BarcodeView.BarcodeValue = AppController.Account.MembershipBarcode;
            GuestCard.IsVisible = AppController.Account_IsGuestModeActive();
        }

        async void Item_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before the first await, so a second tap during navigation
                // returns here; the finally block clears it 200 ms after the handler ends.
                if (isBusy == true) return;
                isBusy = true;
                var pageName = (e as TappedEventArgs).Parameter as string;

                // A null or empty parameter, or a name that no case matches, does nothing.
                if (!string.IsNullOrEmpty(pageName))
                {
                    await Task.Delay(50);

                    switch (pageName)
                    {
                        case "account":
                            // In guest mode the controller shows a notice instead of the page, and
                            // the break skips the push.
                            if (AppController.Account_IsGuestModeActive())
                            {
                                AppController.Account_NotAvailableInGuestMode("account");
                                break;
                            }
                            await Navigation.PushAsync(new AccountPage(AppController));
                            break;

                        case "venues":
                            await Navigation.PushAsync(new VenuesPage(AppController));
                            break;

                        case "loyalty":
                            if (AppController.Account_IsGuestModeActive())
                            {
                                AppController.Account_NotAvailableInGuestMode("loyalty");
                                break;
                            }
                            await Navigation.PushAsync(new LoyaltyPage(AppController));
                            break;

                        case "gallery":
                            await Navigation.PushAsync(new GalleryPage(AppController));
                            break;

                        case "gambling":
                            await Navigation.PushAsync(new SafeGamblingPage(AppController));
                            break;

                        case "more":
                            await Navigation.PushAsync(new AboutPage(AppController));
                            break;

                        case "online":
                            // The page is pushed only when the location check returns true;
                            // otherwise the tap has no effect.
                            if (await AppController.Location_WithinUK())
                            {
                                await Navigation.PushAsync(new OnlinePage(AppController));
                            }
                            break;

                        case "twitter":
                            AppController.OpenWebLink("twitter");
                            break;
                        case "facebook":
                            AppController.OpenFacebook();
                            break;
                        case "gambleaware":
                            AppController.OpenWebLink("gambleaware");
                            break;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                await Task.Delay(200);
                isBusy = false;
            }
        }

        void SetImageSizes()
        {
            int padding = 30;
            // For example, a screen width of 400 gives 400 / 2 - 30 = 170 for each tile.
            double size = (App.screenWidth / 2) - padding;

            AccountTile.WidthRequest = VenuesTile.WidthRequest = LoyaltyTile.WidthRequest = GalleryTile.WidthRequest = GamblingTile.WidthRequest = MoreTile.WidthRequest = size;
        }

        void SetupTickerFeed()
        {
            TickerContent.OpenURL += TickerContent_OpenURL;
            TickerContent.OpenPage += TickerContent_OpenPage;

            // With this subscription, a feed URL raised later by the controller reloads the
            // ticker; the call below loads the current URL straight away.
            AppController.TickerFeed += GetTickerFeed;

            TickerContent.SetBackgroundColour(Color.Black, 0.5);
            GetTickerFeed(this, AppController.GetMotdUrl());
        }

        private void GetTickerFeed(object sender, string e)
        {
            // A null or empty URL leaves the ticker as it is.
            if (!string.IsNullOrEmpty(e))
            {
                TickerContent.GetFeed(e);
            }
        }

        private async void TickerContent_OpenPage(object sender, Motd e)
        {
            // Both values are stored on the controller, which becomes the new page's binding
            // context, so they are set before the push.
            AppController.MotdPageHeader = e.pageHeader;
            AppController.MotdPageText = e.pageText;

            await Navigation.PushAsync(new TickerFeedPage(AppController) { BindingContext = AppController }, true);
        }

        private void TickerContent_OpenURL(object sender, string url)
        {
            AppController.OpenWebBrowser(url);
        }
    }
}
