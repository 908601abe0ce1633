using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VelvaTra;
using RenveLix.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyPage : ContentPage
    {
        /// <summary>
        /// Created with the page and kept for the page's lifetime.
        /// </summary>
        MemberBusiness memberBusiness = new MemberBusiness();
        /// <summary>
        /// Starts as an empty list so the field is never null before the first load. The load in
        /// OnAppearing can still replace it with null, which the count check handles.
        /// </summary>
        private List<Assembly> activeAvlbAssemblies = new List<Assembly>();

        public LoyaltyPage()
        {
            InitializeComponent();
            // DependencyService.Get returns null when no platform implementation of
            // IPushNotification is registered. This guard keeps MemberLogin from being called on
            // null.
            if (DependencyService.Get<IPushNotification>() != null)
            {
                System.Diagnostics.Debug.WriteLine("INFO-1");
                // Registers the stored member number for push notifications each time this
                // constructor runs.
                DependencyService.Get<IPushNotification>().MemberLogin(Settings.MemberNumber);
            }
        }

        /// <summary>
        /// async void means nothing awaits this override. The awaited load below runs before the
        /// try block, so an exception thrown there is not caught by it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The voucher list is fetched again and the cards are rebuilt every time the page
            // appears, so coming back to the page reflects the latest active vouchers.
            activeAvlbAssemblies = await assemblyViewModel.HighestActiveAssemblyList();

            //Vouchers available
            activeAvlbStack.Children.Clear();

            try
            {
                // Treats a null result the same as an empty one. activeAvlbStack has already been
                // cleared, so either case leaves the voucher area blank.
                if((activeAvlbAssemblies?.Count ?? 0) > 0)
                {
                    foreach (var avlbAssembly in activeAvlbAssemblies)
                    {
                        var mainStack = new StackLayout
                        {
                            Children = { new StackLayout
                                {
                                    Padding = 10,
                                    VerticalOptions = LayoutOptions.Start,
                                    Children = {new Frame()
                                    {
                                        // The white frame with zero padding lets the 200x200 image
                                        // fill the rounded corners. AspectFit keeps the whole
                                        // image visible without cropping.
                                        BackgroundColor = Color.White,
                                        CornerRadius = 6,
                                        Padding = 0,
                                        Content = new Image()
                                        {
                                            VerticalOptions = LayoutOptions.Center,
                                            HeightRequest = 200,
                                            WidthRequest = 200,
                                            Aspect = Aspect.AspectFit,
                                            Source = avlbAssembly.ImageURL
                                        }
                                    },
                                    new StackLayout()
                                    {
                                        Padding = 10,
                                        Children = { new Label
                                        {
                                            Style = styleResources.Style("VoucherHeaderText"),
                                            Text =  avlbAssembly.Title,
                                        },
                                        new Label
                                        {
                                            Style = styleResources.Style("VoucherText"),
                                            Text =  avlbAssembly.Description,
                                        },
                                        new Frame()
                                        {
                                            BackgroundColor = Color.White,
                                            CornerRadius = 10,
                                            Padding = 5,
                                            Content = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
                                            {
                                                Margin = 1,
                                                IsVisible = true,

                                                BarcodeFormat = ZXing.BarcodeFormat.CODE_128,
                                                HeightRequest = 80,
                                                WidthRequest = 1000,
                                                BarcodeValue = avlbAssembly.BarCode ?? "1", /*this is the code the barcode will contain*/

                                                BarcodeOptions = new ZXing.Common.EncodingOptions { Height = 200, Width = 1000 },

                                                StyleId = "BarcodeView"
                                            }
                                        }
                                        }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                        Margin = 6,
                                        Children =
                                        {
                                            new Label() { Style = styleResources.Style("VoucherText"), Text = "Valid:" },
                                            new Label() { Style = styleResources.Style("VoucherText"), BindingContext= avlbAssembly, Text = avlbAssembly.StartDate },
                                            new Label() { Style = styleResources.Style("VoucherText"), Text = "-" },
                                            new Label() { Style = styleResources.Style("VoucherText"), BindingContext= avlbAssembly, Text = avlbAssembly.ExpiryDate }
                                        }
                                    }
                                }
                            }
                           ,

                            new StackLayout
                            {
                                Padding = 5,
                                Children =
                                {
                                    new Frame
                                    {
                                        // The frame stands in for a button. CustomButtonBehavior
                                        // and the ButtonFrame style give it its look, and its only
                                        // input is the tap recognizer.
                                        Style = styleResources.Style("ButtonFrame"),
                                        Behaviors = { new CustomButtonBehavior() },
                                        GestureRecognizers =
                                        {
                                           new TapGestureRecognizer
                                           {
                                               // Carries the voucher's barcode as the tap
                                               // parameter. The handler reads it back through
                                               // TappedEventArgs.Parameter.
                                               CommandParameter = avlbAssembly.BarCode,
                                           },
                                        },
                                        Content = new Label
                                        {
                                            Style = styleResources.Style("ButtonText"),
                                            Text = "Redeem"
                                        }
                                    }
                                }
                            }
                        }
                        };
                        // This recognizer on the whole card is the one wired to
                        // redeemVoucher_Tapped. Its CommandParameter is never set, so the handler
                        // receives a null Parameter from a card tap.
                        var mainStackTap = new TapGestureRecognizer();
                        mainStackTap.Tapped += redeemVoucher_Tapped;
                        mainStack.GestureRecognizers.Add(mainStackTap);
                        activeAvlbStack.Children.Add(mainStack);
                    }

                    //Vouchers redeemed
                    redeemedAvlbStack.Children.Clear();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Expects the tapped Frame's BindingContext to be a MemberVoucher. A null sender leaves
        /// memVoucher null, and the property reads then throw. Any other context type makes the
        /// cast throw. Both exceptions are caught and dropped, so no archive request is sent.
        /// </summary>
        private void ArchiveVoucher_Tapped(object sender, EventArgs e)
        {
            try
            {
                var frame = sender as Frame;
                var memVoucher = (MemberVoucher)frame?.BindingContext;
                // AwardTitle and Title are both filled from the voucher's Title. MemberVouchNo
                // takes the voucher's Id.
                archivedVoucher vchr = new archivedVoucher()
                {
                    AwardTitle = memVoucher.Title,
                    BarCode = memVoucher.BarCode,
                    Description = memVoucher.Description,
                    ExpiryDate = memVoucher.ExpiryDate,
                    ImageURL = memVoucher.ImageUrl,
                    MemberNo = memVoucher.MemberNo,
                    MemberVouchNo = memVoucher.Id,
                    StartDate = memVoucher.StartDate,
                    Title = memVoucher.Title
                };
                MemberVoucherRequest.ArchiveVoucher(vchr);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Overload for opening the page with a points or voucher message. Unlike the parameterless
        /// constructor, it does not log the member in for push notifications.
        /// </summary>
        public LoyaltyPage(string message, LoyaltyType type)
        {
            InitializeComponent();
            // change label to diff color based on condition

            if (type == LoyaltyType.Points)
            {
                lblPoints.Text = message;
                System.Diagnostics.Debug.WriteLine("#TRACEINFO Points");
            }
            else if (type == LoyaltyType.Voucher)
            {
                // DependencyService.Get returns null when the platform has no registered
                // implementation. Here the check only decides whether to write the trace line.
                if (DependencyService.Get<IPushNotification>() != null)
                {
                    System.Diagnostics.Debug.WriteLine("INFO-2");
                }
                // The voucher label is made visible only in this branch. The points label is just
                // given its text.
                lblMemberVoucher.Text = message;
                lblMemberVoucher.IsVisible = true;
                lblMemberVoucher.TextColor = Color.Gold;
                System.Diagnostics.Debug.WriteLine("#TRACEINFO Voucher");
            }

            // A close gesture is attached only for Points and Voucher. With any other LoyaltyType,
            // tapping errorView does nothing.
            if (type == LoyaltyType.Points || type == LoyaltyType.Voucher)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    // Pops this page off the navigation stack. That only works when the page was
                    // pushed onto a NavigationPage.
                    await Navigation.PopAsync();
                };
                errorView.GestureRecognizers.Add(tapGestureRecognizer); // tap on the error view to close

            }
        }

        /// <summary>
        /// Builds a card template whose bindings resolve by property name against each item's
        /// BindingContext. Items need ImageURL, Title, Description, BarCode, StartDate and
        /// ExpiryDate for every field to fill.
        /// </summary>
        private DataTemplate CreateVoucherTemplate()
        {
            return new DataTemplate(() =>
            {
                var voucherImage = new ImageFit
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start
                };
                voucherImage.SetBinding(Image.SourceProperty, "ImageURL");

                var titleLabel = new Label { Style = styleResources.Style("VoucherHeaderText") };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var descriptionLabel = new Label
                {
                    Style = styleResources.Style("VoucherText"),
                    Padding = new Thickness(10, 0)
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");

                var barcodeView = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
                {
                    IsVisible = true,
                    BarcodeFormat = ZXing.BarcodeFormat.CODE_128,
                    HeightRequest = 80,
                    WidthRequest = 1000,
                    BarcodeOptions = new ZXing.Common.EncodingOptions { Width = 1000, Height = 200 },
                    StyleId = "BarcodeView"
                };
                // FallbackValue "1" is used when the binding cannot supply a value, so the barcode
                // view still has something to encode.
                barcodeView.SetBinding(ZXing.Net.Mobile.Forms.ZXingBarcodeImageView.BarcodeValueProperty, new Binding("BarCode") { FallbackValue = "1" });

                var startDateLabel = new Label { Style = styleResources.Style("VoucherText") };
                startDateLabel.SetBinding(Label.TextProperty, "StartDate");

                var expiryDateLabel = new Label { Style = styleResources.Style("VoucherText") };
                expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");

                var redeemTap = new TapGestureRecognizer();
                // The template's redeem button raises the same handler as the card tap built in
                // OnAppearing.
                redeemTap.Tapped += redeemVoucher_Tapped;
                // Binds the tap parameter to each item's own BarCode. One template therefore
                // passes the right code for whichever card is tapped.
                redeemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "BarCode");

                var redeemFrame = new Frame
                {
                    Style = styleResources.Style("ButtonFrame"),
                    Behaviors = { new CustomButtonBehavior() },
                    Content = new Label
                    {
                        Style = styleResources.Style("ButtonText"),
                        Text = "Redeem"
                    }
                };
                redeemFrame.GestureRecognizers.Add(redeemTap);

                return new StackLayout
                {
                    Padding = 10,
                    VerticalOptions = LayoutOptions.Start,
                    Children =
                    {
                        new Frame
                        {
                            BackgroundColor = Color.White,
                            CornerRadius = 6,
                            Content = new StackLayout
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                Children =
                                {
                                    voucherImage,
                                    new StackLayout
                                    {
                                        Padding = 6,
                                        Children =
                                        {
                                            titleLabel,
                                            descriptionLabel,
                                            new StackLayout
                                            {
                                                Children =
                                                {
                                                    new Frame
                                                    {
                                                        BackgroundColor = Color.White,
                                                        CornerRadius = 10,
                                                        Padding = 5,
                                                        Content = barcodeView
                                                    }
                                                }
                                            },
                                            new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                Margin = 6,
                                                Children =
                                                {
                                                    startDateLabel,
                                                    new Label { Style = styleResources.Style("VoucherText"), Text = "-" },
                                                    expiryDateLabel
                                                }
                                            },
                                            new StackLayout
                                            {
                                                Padding = 5,
                                                Children = { redeemFrame }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                };
            });
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The page then pops itself on the main
        /// thread, because navigation must run on the UI thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
            });

            return true;
        }

        private void DeveloperNotice_Tapped(object sender, EventArgs e)
        {
        }

        void redeemVoucher_Tapped(object sender, EventArgs e)
        {
            // Parameter is the tapped recognizer's CommandParameter. That is the barcode for
            // template cards and null for the card-level tap built in OnAppearing.
            object barCode = ((TappedEventArgs)e).Parameter;
        }
    }
}
