/*
 * Builds in code the card view for one loyalty reward, and sets the page's title and icon. Every
 * bound label and control reads a property of whatever object becomes the card's binding context,
 * so one card can be reused for many rewards. The card is a two-row grid. The top row shows the
 * points required, a thin divider and a cash-match header. The bottom row holds a status bar and a
 * redeem button, with visibility bound to Redeemable. Styles and converters come from GetResource,
 * which checks the page's dictionary before the application's.
 */
using RenveLix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    public partial class LoyaltyPage : ContentPage
    {
        public LoyaltyPage()
        {
            Title = "Loyalty Program";
            
            Icon = "PromoIcon.png";
        }

        /// <summary>
        /// A key in the page's own dictionary takes priority. Otherwise it falls back to the
        /// application dictionary's indexer, which handles keys missing at both levels. The cast
        /// throws if the stored value is not a T.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        // Card shown for each reward in the list
        private View CreateRewardCard()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The first column is the default 1 star, the second is a fixed 1 unit and the third
            // is 3 star. For a 401-unit-wide grid, 1 goes to the divider and the remaining 400
            // splits into 100 and 300.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // A 16x16 frame with corner radius 8 draws a circle. The -10 margin pushes it past the
            // card's left edge, so the clipping border leaves a background-coloured notch. With no
            // row or column set, it sits in row 0, column 0.
            var statusDividerLeft = new Frame
            {
                BackgroundColor = GetResource<Color>("BackgroundColour"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 16,
                WidthRequest = 16,
                CornerRadius = 8,
                Margin = new Thickness(-10, 0, 0, 0)
            };
            grid.Children.Add(statusDividerLeft);

            var statusDividerRight = new Frame
            {
                BackgroundColor = GetResource<Color>("BackgroundColour"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 16,
                WidthRequest = 16,
                CornerRadius = 8,
                Margin = new Thickness(0, 0, -10, 0)
            };
            Grid.SetColumn(statusDividerRight, 2);
            grid.Children.Add(statusDividerRight);

            var pointsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10)
            };
            var voucherPointsRequired = new Label
            {
                Style = GetResource<Style>("VoucherText"),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            voucherPointsRequired.SetBinding(Label.TextProperty, "PointsRequired");
            pointsStack.Children.Add(voucherPointsRequired);
            var pointsCaption = new Label
            {
                Style = GetResource<Style>("VoucherText"),
                FontSize = 12,
                Margin = new Thickness(0, -6, 0, 0),
                Text = "points"
            };
            pointsStack.Children.Add(pointsCaption);
            grid.Children.Add(pointsStack);

            var voucherDivider = new Frame
            {
                Style = GetResource<Style>("Divider"),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 1,
                Margin = new Thickness(0),
                Opacity = 0.25
            };
            // Placed in the fixed 1-unit column so it acts as a vertical rule between the points
            // and the header.
            Grid.SetColumn(voucherDivider, 1);
            grid.Children.Add(voucherDivider);

            var headerStack = new StackLayout
            {
                Padding = new Thickness(20, 6),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(headerStack, 2);
            var voucherHeader = new Label
            {
                Style = GetResource<Style>("VoucherHeaderText"),
                FontSize = 20
            };
            voucherHeader.SetBinding(Label.TextProperty, "CashMatchText");
            headerStack.Children.Add(voucherHeader);
            grid.Children.Add(headerStack);

            var statusFrame = new Frame
            {
                Style = GetResource<Style>("ButtonFrame"),
                Margin = new Thickness(0)
            };
            Grid.SetRow(statusFrame, 1);
            // Spanning all three columns makes this bar run the full card width in row 1.
            Grid.SetColumnSpan(statusFrame, 3);
            // Shares row 1 with redeemFrame. This frame passes Redeemable through the InvertBool
            // converter, while redeemFrame binds Redeemable directly.
            statusFrame.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Redeemable", converter: GetResource<IValueConverter>("InvertBool")));
            var statusLabel = new Label
            {
                Style = GetResource<Style>("ButtonText")
            };
            statusLabel.SetBinding(Label.TextProperty, "PointsStatus");
            statusFrame.Content = statusLabel;
            grid.Children.Add(statusFrame);

            var redeemFrame = new Frame
            {
                Style = GetResource<Style>("ButtonFrame"),
                Margin = new Thickness(0)
            };
            Grid.SetRow(redeemFrame, 1);
            Grid.SetColumnSpan(redeemFrame, 3);
            redeemFrame.SetBinding(VisualElement.IsVisibleProperty, "Redeemable");
            redeemFrame.Behaviors.Add(new CustomButtonBehavior());
            var redeemTap = new TapGestureRecognizer();
            redeemTap.Tapped += redeemReward_Tapped;
            // The "." path binds the parameter to the whole binding context, so the tap handler
            // receives the reward object itself.
            redeemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            redeemFrame.GestureRecognizers.Add(redeemTap);
            redeemFrame.Content = new Label
            {
                Style = GetResource<Style>("ButtonText"),
                Text = "Redeem Now"
            };
            grid.Children.Add(redeemFrame);

            // IsClippedToBounds trims the parts of the notch circles that the negative margins
            // push outside the card.
            var border = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 6,
                IsClippedToBounds = true,
                Content = grid
            };

            // The padding spaces stacked cards apart. No binding context is set here, so the
            // bindings resolve only once the caller supplies one.
            var container = new StackLayout
            {
                Padding = new Thickness(10, 6),
                VerticalOptions = LayoutOptions.Start
            };
            container.Children.Add(border);
            return container;
        }
    }
}
