/*
 * Builds the loyalty page in code: a background image under a nav bar, vouchers and rewards tabs,
 * and two content views shown according to the binding on CurrentView. A loading overlay and a
 * hidden redemption view sit above them, and each list's items are built by the page itself.
 */
using VelvaTra;
using RenveLix.Resources;
using RenveLix.Views;
using Sharpnado.Shades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    public partial class LoyaltyPage : ContentPage
    {
        private Grid MainGrid;
        private Label VoucherStatus;
        private StackLayout VouchersList;
        private StackLayout RewardsList;
        /// <summary>
        /// Spans rows 1–2 and is added after the content, so it covers the tabs and lists but
        /// leaves the nav bar's back button reachable.
        /// </summary>
        private Grid LoadingView;
        private RedemptionSuccessView RedemptionSuccess;

        static CompareStringConverter ConvertViewToVisible = new CompareStringConverter();

        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            var compareStringConverter = new CompareStringConverter();
            Resources = new ResourceDictionary
            {
                { "CompareStringConverter", compareStringConverter },
                { "InvertBool", new InvertBoolConverter() }
            };

            var background = new Image
            {
                Aspect = Aspect.Fill,
                Source = (ImageSource)new ImageResourceExtension { Source = "RenveLix.Assets.Background.jpg" }.ProvideValue(null)
            };

            MainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 60 },
                    new RowDefinition { Height = 80 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Navigation bar
            var backButton = new Image
            {
                Style = Resource<Style>("NavButton"),
                Source = (ImageSource)new ImageResourceExtension { Source = "RenveLix.Assets.Icons.back.png" }.ProvideValue(null)
            };
            backButton.Behaviors.Add(new CustomButtonBehavior());
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += Back_Tapped;
            backButton.GestureRecognizers.Add(backTap);

            var title = new Label { Style = Resource<Style>("NavText"), Text = "Loyalty" };
            Grid.SetColumn(title, 1);

            var navGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = 50 }
                }
            };
            navGrid.Children.Add(backButton);
            navGrid.Children.Add(title);

            var navShadow = new Shadows
            {
                Style = Resource<Style>("NavShadow"),
                Content = new Frame { Style = Resource<Style>("NavBar"), Content = navGrid }
            };
            MainGrid.Children.Add(navShadow);

            // Tab buttons
            var tabsGrid = new Grid
            {
                Padding = new Thickness(30, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition()
                }
            };
            Grid.SetRow(tabsGrid, 1);

            var vouchersTab = new Frame
            {
                Style = Resource<Style>("ButtonFrameSelected"),
                Content = new Label { Style = Resource<Style>("ButtonText"), Text = "Vouchers" }
            };
            Grid.SetColumn(vouchersTab, 0);
            vouchersTab.Behaviors.Add(new CustomButtonBehavior());
            var vouchersTap = new TapGestureRecognizer { CommandParameter = "loyalty_vouchers" };
            vouchersTap.Tapped += ChangeView_Tapped;
            vouchersTab.GestureRecognizers.Add(vouchersTap);
            tabsGrid.Children.Add(vouchersTab);

            var rewardsTab = new Frame
            {
                Style = Resource<Style>("ButtonFrameSelected"),
                Content = new Label { Style = Resource<Style>("ButtonText"), Text = "Rewards" }
            };
            Grid.SetColumn(rewardsTab, 2);
            rewardsTab.Behaviors.Add(new CustomButtonBehavior());
            var rewardsTap = new TapGestureRecognizer { CommandParameter = "loyalty_rewards" };
            rewardsTap.Tapped += ChangeView_Tapped;
            rewardsTab.GestureRecognizers.Add(rewardsTap);
            tabsGrid.Children.Add(rewardsTab);

            var vouchersTabActive = new Frame
            {
                Style = Resource<Style>("ButtonFrame"),
                Content = new Label { Style = Resource<Style>("ButtonText"), Text = "Vouchers" }
            };
            Grid.SetColumn(vouchersTabActive, 0);
            vouchersTabActive.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentView", converter: compareStringConverter, converterParameter: "loyalty_vouchers"));
            tabsGrid.Children.Add(vouchersTabActive);

            var rewardsTabActive = new Frame
            {
                Style = Resource<Style>("ButtonFrame"),
                Content = new Label { Style = Resource<Style>("ButtonText"), Text = "Rewards" }
            };
            Grid.SetColumn(rewardsTabActive, 2);
            rewardsTabActive.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentView", converter: compareStringConverter, converterParameter: "loyalty_rewards"));
            tabsGrid.Children.Add(rewardsTabActive);

            MainGrid.Children.Add(tabsGrid);

            // Page content
            var contentGrid = new Grid { Padding = new Thickness(10, 0, 10, 10) };
            Grid.SetRow(contentGrid, 2);

            // Vouchers view
            var vouchersGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            vouchersGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentView", converter: compareStringConverter, converterParameter: "loyalty_vouchers"));

            var memberName = new Label { Style = Resource<Style>("PageHeaderText") };
            Grid.SetRow(memberName, 0);
            memberName.SetBinding(Label.TextProperty, new Binding("Account.FullName"));
            vouchersGrid.Children.Add(memberName);

            VoucherStatus = new Label { Style = Resource<Style>("PageText") };
            Grid.SetRow(VoucherStatus, 1);
            vouchersGrid.Children.Add(VoucherStatus);

            var vouchersDivider = new Frame
            {
                Style = Resource<Style>("Divider"),
                BackgroundColor = Color.Red,
                Margin = new Thickness(10)
            };
            Grid.SetRow(vouchersDivider, 2);
            vouchersGrid.Children.Add(vouchersDivider);

            VouchersList = new StackLayout { Opacity = 0, Spacing = 0 };
            BindableLayout.SetItemTemplate(VouchersList, new DataTemplate(new VoucherTemplate { root = this }.LoadDataTemplate));
            var vouchersScroll = new ScrollView { Content = VouchersList };
            Grid.SetRow(vouchersScroll, 3);
            vouchersGrid.Children.Add(vouchersScroll);

            contentGrid.Children.Add(vouchersGrid);

            // Rewards view
            var rewardsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            rewardsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentView", converter: compareStringConverter, converterParameter: "loyalty_rewards"));

            var pointsValue = new Label
            {
                Style = Resource<Style>("PageText"),
                FontSize = 50,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, -10),
                TextColor = Color.Goldenrod
            };
            pointsValue.SetBinding(Label.TextProperty, new Binding("Account.Points"));

            var pointsStack = new StackLayout();
            pointsStack.Children.Add(new Label { Style = Resource<Style>("PageText"), Text = "You have" });
            pointsStack.Children.Add(pointsValue);
            pointsStack.Children.Add(new Label { Style = Resource<Style>("PageText"), Text = "reward points" });

            var pointsGradient = new LinearGradientBrush { EndPoint = new Point(0.0, 1.0) };
            pointsGradient.GradientStops.Add(new GradientStop { Color = Color.Gold, Offset = 0f });
            pointsGradient.GradientStops.Add(new GradientStop { Color = Color.Goldenrod, Offset = 1f });

            var pointsCard = new Frame
            {
                BackgroundColor = Color.Gold,
                CornerRadius = 10,
                Padding = new Thickness(4),
                Margin = new Thickness(10),
                Background = pointsGradient,
                Content = new Frame
                {
                    BackgroundColor = Color.FromRgb(0, 40, 80),
                    CornerRadius = 8,
                    Padding = new Thickness(10),
                    Content = pointsStack
                }
            };
            rewardsGrid.Children.Add(pointsCard);

            var rewardsDivider = new Frame
            {
                Style = Resource<Style>("Divider"),
                BackgroundColor = Color.Red,
                Margin = new Thickness(10)
            };
            Grid.SetRow(rewardsDivider, 1);
            rewardsGrid.Children.Add(rewardsDivider);

            RewardsList = new StackLayout { Spacing = 0 };
            BindableLayout.SetItemTemplate(RewardsList, new DataTemplate(new RewardTemplate { root = this }.LoadDataTemplate));
            var rewardsScroll = new ScrollView { Content = RewardsList };
            Grid.SetRow(rewardsScroll, 2);
            rewardsGrid.Children.Add(rewardsScroll);

            contentGrid.Children.Add(rewardsGrid);

            MainGrid.Children.Add(contentGrid);

            // Loading overlay
            LoadingView = new Grid();
            Grid.SetRow(LoadingView, 1);
            Grid.SetRowSpan(LoadingView, 2);
            LoadingView.Children.Add(new Frame { BackgroundColor = Color.Black, Opacity = 0.25 });

            var loadingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            loadingStack.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                Color = Resource<Color>("ButtonColour"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                WidthRequest = 100
            });
            LoadingView.Children.Add(loadingStack);

            MainGrid.Children.Add(LoadingView);

            RedemptionSuccess = new RedemptionSuccessView { IsVisible = false };

            var rootGrid = new Grid();
            rootGrid.Children.Add(background);
            rootGrid.Children.Add(MainGrid);
            rootGrid.Children.Add(RedemptionSuccess);

            Content = rootGrid;
        }

        /// <summary>
        /// Lets each DataTemplate item call back into the page's CreateVoucherCard.
        /// </summary>
        private sealed class VoucherTemplate
        {
            internal LoyaltyPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateVoucherCard();
            }
        }

        private sealed class RewardTemplate
        {
            internal LoyaltyPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateRewardCard();
            }
        }
    }
}
