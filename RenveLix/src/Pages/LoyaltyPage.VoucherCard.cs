/*
 * Builds a voucher card view entirely in code, with every value coming through bindings to the
 * card's BindingContext: ImageURL, Title, Description, BarCode, StartDate and ExpiryDate. The card
 * is built from a white rounded frame that stacks the image, the text, a CODE_128 barcode, a
 * start-to-expiry date line and a Redeem button. Tapping the button calls redeemVoucher_Tapped and
 * passes the bound BarCode through the recognizer's command parameter.
 */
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
    public partial class LoyaltyPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new, independent view tree, so the same method can back many cards.
        /// The bindings are matched to property names only when a BindingContext is set, so the
        /// bound object has to expose these exact names.
        /// </summary>
        private View CreateVoucherCard()
        {
            var voucherImage = new ImageFit
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start
            };
            voucherImage.SetBinding(Image.SourceProperty, "ImageURL");

            var titleLabel = new Label { Style = GetResource<Style>("VoucherHeaderText") };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var descriptionLabel = new Label
            {
                Style = GetResource<Style>("VoucherText"),
                Padding = new Thickness(10, 0)
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            // The barcode bitmap is encoded at 1000x200 but displayed at a requested height of 80,
            // so it is drawn at a higher resolution than it is shown and then scaled down.
            var barcodeView = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
            {
                IsVisible = true,
                BarcodeFormat = ZXing.BarcodeFormat.CODE_128,
                HeightRequest = 80,
                WidthRequest = 1000,
                BarcodeOptions = new ZXing.Common.EncodingOptions { Width = 1000, Height = 200 },
                StyleId = "BarcodeView"
            };
            // FallbackValue applies only when the BarCode path cannot be resolved, for example
            // when there is no BindingContext or the property is missing. In that case the encoder
            // gets "1". A BarCode that resolves to null is not covered by FallbackValue.
            barcodeView.SetBinding(ZXing.Net.Mobile.Forms.ZXingBarcodeImageView.BarcodeValueProperty, new Binding("BarCode") { FallbackValue = "1" });

            var startDateLabel = new Label { Style = GetResource<Style>("VoucherText") };
            // StartDate and ExpiryDate are bound without a StringFormat, so the labels show
            // whatever the bound values produce as text.
            startDateLabel.SetBinding(Label.TextProperty, "StartDate");

            var expiryDateLabel = new Label { Style = GetResource<Style>("VoucherText") };
            expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");

            var redeemTap = new TapGestureRecognizer();
            // In Xamarin.Forms the CommandParameter is handed to Tapped handlers as
            // TappedEventArgs.Parameter, which is how redeemVoucher_Tapped can read this card's
            // barcode.
            redeemTap.Tapped += redeemVoucher_Tapped;
            redeemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "BarCode");

            // The frame with a label stands in for a button. The Style values are looked up by key
            // through GetResource, so each key must exist when the card is built.
            var redeemFrame = new Frame
            {
                Style = GetResource<Style>("ButtonFrame"),
                Behaviors = { new CustomButtonBehavior() },
                Content = new Label
                {
                    Style = GetResource<Style>("ButtonText"),
                    Text = "Redeem"
                }
            };
            // The recognizer is attached to the frame rather than to the label, so a tap on the
            // frame's padding also counts as a redeem tap.
            redeemFrame.GestureRecognizers.Add(redeemTap);

            // The 10-unit outer padding separates neighbouring cards. The inner Frame supplies the
            // white background and the 6-radius corners.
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
                                                new Label { Style = GetResource<Style>("VoucherText"), Text = "-" },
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
        }

        private void DeveloperNotice_Tapped(object sender, EventArgs e)
        {
        }
    }
}
