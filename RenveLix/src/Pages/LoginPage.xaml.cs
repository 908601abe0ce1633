/*
 * Switches a login page between a login panel and a registration panel, with both panels bound to
 * the AppController passed to the constructor. Each time the page appears, it resets to the login
 * panel and starts automatic login. Tapped gestures pass a view name as their parameter. Switching
 * to registration scrolls the panel to the top and loads venues into the picker.
 */
using System;
using System.Collections.Generic;

using RenveLix.Controllers;
using RenveLix.Resources;
using RenveLix.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelvaTra;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private AppController AppController;

        public LoginPage(AppController appController)
        {
            InitializeComponent();

            AppController = appController;
            // Binding to the controller lets the XAML bindings resolve against its properties.
            BindingContext = AppController;
            MainGrid.Margin = AppController.MainGridThickness;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting here means returning to the page never leaves the registration panel
            // showing.
            ChangeView("login");
            AppController.Account_AutoLogin();
        }

        private void ChangeView_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A non-string parameter becomes null and matches no case, so nothing changes.
                string view = (e as TappedEventArgs).Parameter as string;
                ChangeView(view);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Names other than "login" or "register" do nothing.
        /// </summary>
        private async void ChangeView(string view)
        {
            try
            {
                switch (view)
                {
                    case "login":

                        {
                            LoginView.IsVisible = true;
                            RegisterView.IsVisible = false;
                        }

                        break;

                    case "register":

                        LoginView.IsVisible = false;
                        RegisterView.IsVisible = true;

                        await RegisterView.ScrollToAsync(0, 0, false);

                        List<Venue> venues = await AppController.Venues_Get();
                        // A null result keeps the picker's previous items.
                        if (venues != null)
                        {
                            VenuePicker.ItemsSource = venues;
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Terms_Tapped(object sender, EventArgs e)
        {
            Popup.ViewData(AppController, "Terms and Conditions", "terms");
        }

        private void Forgotten_Tapped(object sender, EventArgs e)
        {
            Popup.ViewData(AppController, "Forgotten password", "forgotten");
        }
    }
}
