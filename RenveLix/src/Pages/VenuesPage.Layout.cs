/*
 * Builds the venue finder page in code: a background image under a three-row grid holding a
 * navigation bar, a view switch and a content area. The selected-venue and all-venues panels share
 * one content cell, and each is visible only when the bound CurrentView equals its converter
 * parameter. The same bindings show a differently styled frame over the matching switch button.
 * Helpers create tappable frames and images and resolve styles from page resources first, then
 * from application resources.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TickerFeed;
using VelvaTra;
using ZXing;
using ZXing.Common;
using RenveLix.Resources;
using Sharpnado.Shades;

namespace RenveLix.Pages
{
    public partial class VenuesPage : ContentPage
    {
        private Grid MainGrid;
        private Label FavVenueIDlabel;
        private ContentView VenueMap;
        private Image SiteFavImage;
        private Label SiteName;
        private Label SiteAddress;
        private Frame FavouriteButton;
        private CustomEntry VenueSearchText;
        private CollectionView VenuesCollectionView;

        public VenuesPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var compareStringConverter = new CompareStringConverter();
            this.Resources = new ResourceDictionary();
            this.Resources.Add("CompareStringConverter", compareStringConverter);
            this.Resources.Add("CompareStringConverterLabelText", new CompareStringConverterLabelText());

            var rootGrid = new Grid();
            var background = new Image
            {
                Aspect = Aspect.Fill,
                Source = ImageResource("RenveLix.Assets.Background.jpg")
            };
            rootGrid.Children.Add(background);

            MainGrid = new Grid();
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            MainGrid.RowDefinitions.Add(new RowDefinition());

            // Navigation bar
            var navGrid = new Grid();
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition());
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            navGrid.Children.Add(CreateImageButton("RenveLix.Assets.Icons.back.png", Back_Tapped));
            var titleLabel = new Label { Style = StaticResource<Style>("NavText"), Text = "Venue Finder" };
            Grid.SetColumn(titleLabel, 1);
            navGrid.Children.Add(titleLabel);
            var navBar = new Frame { Style = StaticResource<Style>("NavBar"), Content = navGrid };
            var navShadow = new Shadows { Style = StaticResource<Style>("NavShadow"), Content = navBar };
            MainGrid.Children.Add(navShadow);

            // View switch
            var switchGrid = new Grid { Padding = new Thickness(30, 0) };
            Grid.SetRow(switchGrid, 1);
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition());
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var selectedButton = CreateButton("ButtonFrameSelected", "Selected", ChangeView_Tapped, "venue_selected");
            Grid.SetColumn(selectedButton, 0);
            switchGrid.Children.Add(selectedButton);

            var allButton = CreateButton("ButtonFrameSelected", "All Venues", ChangeView_Tapped, "venue_all");
            Grid.SetColumn(allButton, 2);
            switchGrid.Children.Add(allButton);

            var selectedIndicator = CreateButton("ButtonFrame", "Selected", null);
            Grid.SetColumn(selectedIndicator, 0);
            selectedIndicator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentView", converter: compareStringConverter, converterParameter: "venue_selected"));
            switchGrid.Children.Add(selectedIndicator);

            var allIndicator = CreateButton("ButtonFrame", "All Venues", null);
            Grid.SetColumn(allIndicator, 2);
            allIndicator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentView", converter: compareStringConverter, converterParameter: "venue_all"));
            switchGrid.Children.Add(allIndicator);

            MainGrid.Children.Add(switchGrid);

            FavVenueIDlabel = new Label { IsVisible = false };
            FavVenueIDlabel.SetBinding(Label.TextProperty, new Binding("Account.FavVenueID"));
            MainGrid.Children.Add(FavVenueIDlabel);

            var contentGrid = new Grid { Padding = new Thickness(20, 0, 20, 10) };
            Grid.SetRow(contentGrid, 2);

            // Selected venue
            var selectedVenueGrid = new Grid();
            selectedVenueGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentView", converter: compareStringConverter, converterParameter: "venue_selected"));
            selectedVenueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            selectedVenueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            VenueMap = new ContentView();
            selectedVenueGrid.Children.Add(VenueMap);

            var detailsLayout = new StackLayout { Margin = new Thickness(0, 10) };
            Grid.SetRow(detailsLayout, 1);

            var siteLayout = new StackLayout();
            var siteNameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            SiteFavImage = new Image
            {
                Style = StaticResource<Style>("NavButton"),
                Source = ImageResource("RenveLix.Assets.Icons.Star.png")
            };
            siteNameLayout.Children.Add(SiteFavImage);
            SiteName = new Label
            {
                Style = StaticResource<Style>("VenueName"),
                TextColor = StaticResource<Color>("ButtonColour")
            };
            siteNameLayout.Children.Add(SiteName);
            siteLayout.Children.Add(siteNameLayout);

            SiteAddress = new Label
            {
                Style = StaticResource<Style>("VenueName"),
                FontSize = 14,
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(0, -4, 0, 0)
            };
            siteLayout.Children.Add(SiteAddress);
            detailsLayout.Children.Add(siteLayout);

            var actionsGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            actionsGrid.RowDefinitions.Add(new RowDefinition());
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            actionsGrid.RowDefinitions.Add(new RowDefinition());

            var callButton = CreateButton("ButtonFrame", "Call", Call_Tapped);
            Grid.SetColumn(callButton, 0);
            actionsGrid.Children.Add(callButton);

            var directionsButton = CreateButton("ButtonFrame", "Directions", Directions_Tapped);
            Grid.SetColumn(directionsButton, 2);
            actionsGrid.Children.Add(directionsButton);

            FavouriteButton = CreateButton("ButtonFrame", "Favourite", Favourite_Tapped, "favourite");
            Grid.SetRow(FavouriteButton, 2);
            Grid.SetColumnSpan(FavouriteButton, 3);
            actionsGrid.Children.Add(FavouriteButton);

            detailsLayout.Children.Add(actionsGrid);
            selectedVenueGrid.Children.Add(detailsLayout);
            contentGrid.Children.Add(selectedVenueGrid);

            // All venues
            var allVenuesGrid = new Grid();
            allVenuesGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentView", converter: compareStringConverter, converterParameter: "venue_all"));
            allVenuesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            allVenuesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var searchGrid = new Grid();
            Grid.SetRow(searchGrid, 0);
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var searchImage = CreateImageButton("RenveLix.Assets.Icons.search.png", SearchText_Tapped);
            Grid.SetColumn(searchImage, 0);
            searchGrid.Children.Add(searchImage);

            VenueSearchText = new CustomEntry
            {
                Placeholder = "Search",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            VenueSearchText.Completed += VenueSearchText_Completed;
            var searchFrame = new Frame { Style = StaticResource<Style>("EntryFrame"), Content = VenueSearchText };
            Grid.SetColumn(searchFrame, 1);
            searchGrid.Children.Add(searchFrame);

            var clearImage = CreateImageButton("RenveLix.Assets.Icons.clear.png", ClearSearchText_Tapped);
            Grid.SetColumn(clearImage, 2);
            searchGrid.Children.Add(clearImage);

            allVenuesGrid.Children.Add(searchGrid);

            var listGrid = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            Grid.SetRow(listGrid, 1);
            var listBackground = new Frame
            {
                BackgroundColor = StaticResource<Color>("BackgroundColour"),
                CornerRadius = 10f,
                Opacity = 0.8
            };
            listGrid.Children.Add(listBackground);

            VenuesCollectionView = new CollectionView
            {
                Margin = new Thickness(10, 10, 10, 10),
                SelectionMode = SelectionMode.Single
            };
            var itemTemplateLoader = new VenueTemplate();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.root = this;
            VenuesCollectionView.ItemTemplate = itemTemplate;
            listGrid.Children.Add(VenuesCollectionView);

            allVenuesGrid.Children.Add(listGrid);
            contentGrid.Children.Add(allVenuesGrid);
            MainGrid.Children.Add(contentGrid);
            rootGrid.Children.Add(MainGrid);

            Content = rootGrid;
        }

        private Frame CreateButton(string frameStyle, string text, EventHandler tapped, string commandParameter = null)
        {
            var frame = new Frame { Style = StaticResource<Style>(frameStyle) };
            if (tapped != null)
            {
                frame.Behaviors.Add(new CustomButtonBehavior());
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                // Both switch buttons share ChangeView_Tapped and differ only by this recognizer
                // parameter.
                if (commandParameter != null)
                {
                    tap.CommandParameter = commandParameter;
                }
                frame.GestureRecognizers.Add(tap);
            }
            frame.Content = new Label { Style = StaticResource<Style>("ButtonText"), Text = text };
            return frame;
        }

        private Image CreateImageButton(string source, EventHandler tapped)
        {
            var image = new Image
            {
                Style = StaticResource<Style>("NavButton"),
                Source = ImageResource(source)
            };
            image.Behaviors.Add(new CustomButtonBehavior());
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            image.GestureRecognizers.Add(tap);
            return image;
        }

        /// <summary>
        /// The page dictionary is checked first, so the converters added here are found locally.
        /// Any other key falls through to the application dictionary. A missing key there throws,
        /// and so does a stored value of another type.
        /// </summary>
        private T StaticResource<T>(string key)
        {
            if (this.Resources.TryGetValue(key, out object value))
            {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }

        private static ImageSource ImageResource(string source)
        {
            var extension = new ImageResourceExtension { Source = source };
            return (ImageSource)extension.ProvideValue(null);
        }
    }
}
