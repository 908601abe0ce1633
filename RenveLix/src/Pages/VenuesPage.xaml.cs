/*
 * Lists venues with a text search and shows one chosen venue with its name, address, a map and
 * call, directions and favourite actions. The constructor makes the shared AppController the
 * binding context, and the first appearance selects the controller's own venue. Taps route through
 * ChangeView, which stores the view name on the controller and runs a search only for the full
 * list view. SelectVenue fills the detail fields and remembers the venue that the call, directions
 * and favourite handlers later act on. Most handlers catch and drop every exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VenuesPage : ContentPage
    {
        /// <summary>
        /// Also the page's binding context, so XAML bindings read from this same controller.
        /// </summary>
        readonly RenveLix.Controllers.AppController AppController;

        /// <summary>
        /// Guards OnAppearing so the controller's own venue is selected only on the first
        /// appearance, and later appearances keep the current selection.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Set only by SelectVenue, and only with a non-null venue. Read by the map, call,
        /// directions and favourite code.
        /// </summary>
        VelvaTra.Venue selectedVenue;

        public VenuesPage(RenveLix.Controllers.AppController appController)
        {
            InitializeComponent();

            //Set intial data binding
            AppController = appController;
            BindingContext = AppController;

            MainGrid.Margin = AppController.MainGridThickness;
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }


        protected override void OnAppearing()
        {
            //Always trigger normal handling if set
            base.OnAppearing();

            //Show my site
            if (isLoaded != true)
            {
                isLoaded = true;

                // A null result is ignored by SelectVenue, so the page then stays on its initial
                // view.
                var mySite = AppController.Venues_GetMyVenue();
                SelectVenue(mySite);
            }
        }


        void ChangeView_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A parameter that is not a string becomes null and is passed on as such.
                var switchView = ((TappedEventArgs)e).Parameter as string;
                ChangeView(switchView);
            }
            catch (Exception)
            {

            }
        }

        async void ChangeView(string value)
        {
            try
            {
                // Stored on the controller, which is the binding context, before the delay. The
                // view name is therefore in place even though async void callers such as
                // SelectVenue do not wait for this method.
                AppController.CurrentView = value;

                await Task.Delay(250);

                // After the 250 ms delay, only "venue_all" triggers a search. "venue_selected"
                // only sets CurrentView.
                switch (value)
                {
                    case "venue_all":
                        VenueSearch();
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        void VenueSearch()
        {
            try
            {
                var searchQuery = VenueSearchText.Text;
                var search = AppController.Venues_Search(searchQuery);
                // A null result leaves the previously shown list unchanged.
                if (search != null)
                {
                    VenuesCollectionView.ItemsSource = search;
                }
            }
            catch (Exception)
            {

            }
        }

        void SearchText_Tapped(object sender, EventArgs e)
        {
            VenueSearch();
        }

        void ClearSearchText_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Emptying the text first makes the following search run with an empty query.
                VenueSearchText.Text = string.Empty;
                VenueSearch();
            }
            catch (Exception)
            {

            }
        }

        void VenueSearchText_Completed(object sender, EventArgs e)
        {
            VenueSearch();
        }

        void VenueSelected_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A tap whose parameter is not a Venue yields null, which SelectVenue ignores.
                var venue = ((TappedEventArgs)e).Parameter as VelvaTra.Venue;
                SelectVenue(venue);
            }
            catch (Exception)
            {

            }
        }

        void SelectVenue(VelvaTra.Venue venue)
        {
            try
            {
                if (venue != null)
                {
                    //Change view
                    ChangeView("venue_selected");

                    //Remember selected venue
                    selectedVenue = venue;

                    //Set "selectedVenue" information into correct screen locations on the screen
                    SiteName.Text = selectedVenue.SiteName;
                    SiteAddress.Text = selectedVenue.SiteAddress;

                    //Is my site?
                    if (selectedVenue == AppController.Venues_GetMyVenue())
                    {
                        FavouriteButton.Opacity = 0.5;
                        SiteFavImage.IsVisible = true;
                    }
                    else
                    {
                        FavouriteButton.Opacity = 1;
                        SiteFavImage.IsVisible = false;
                    }

                    //Create map
                    CreateVenueMap();
                }
            }
            catch (Exception)
            {

            }
        }

        void CreateVenueMap()
        {
            try
            {
                // A new map is built for each selection and replaces the previous VenueMap
                // content.
                var map = new Xamarin.Forms.Maps.Map();

                //Position
                var position = new Xamarin.Forms.Maps.Position(selectedVenue.Latitude, selectedVenue.Longtitude);

                //Move to position
                var mapSpan = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromKilometers(0.1));
                map.MoveToRegion(mapSpan);

                //Add pin to map
                var pin = new Xamarin.Forms.Maps.Pin { Label = selectedVenue.SiteName, Position = position};
                map.Pins.Add(pin);

                VenueMap.Content = map;
            }
            catch (Exception)
            {

            }
        }

        void Call_Tapped(object sender, EventArgs e)
        {
            AppController.Venue_Call(selectedVenue.SiteTelephone);
        }

        void Directions_Tapped(object sender, EventArgs e)
        {
            AppController.Venue_Directions(selectedVenue.Latitude, selectedVenue.Longtitude);
        }

        async void Favourite_Tapped(object sender, EventArgs e)
        {
            // A true result dims the button to 0.5, matching the dimmed state SelectVenue gives
            // the controller's own venue. Any other result restores full opacity.
            var favourited = await AppController.Venue_Favourite(selectedVenue);
            if (favourited == true)
            {
                FavouriteButton.Opacity = 0.5;
            }
            else
            {
                FavouriteButton.Opacity = 1;
            }
        }
    }
}
