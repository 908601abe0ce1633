/*
 * Code-behind for a page bound to a shared app controller, taking its main grid margin from it and
 * popping itself off the navigation stack when back is tapped.
 */
using System;
using RenveLix.Controllers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafeGamblingPage : ContentPage
    {
        AppController AppController;

        public SafeGamblingPage(AppController appController)
        {
            InitializeComponent();

            AppController = appController;

            // XAML bindings on this page resolve their paths against the controller.
            BindingContext = AppController;

            MainGrid.Margin = AppController.MainGridThickness;
        }

        async void Back_Tapped(object sender, System.EventArgs e) => await Navigation.PopAsync();
    }
}
