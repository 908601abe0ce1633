/*
 * Shows the current account's membership number and barcode, both read from the shared
 * AppController, which also serves as the page's binding context. The back tap leaves the page by
 * popping it from the navigation stack.
 */
using RenveLix.Controllers;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        AppController AppController { get; set; }

        public AccountPage(AppController appController)
        {
            InitializeComponent();

            AppController = appController;

            // Bindings in the XAML resolve against the shared controller, not against this page.
            BindingContext = AppController;

            // Set grid margin
            AppController.AccountEditorScrollView = AccountEditor;
            MainGrid.Margin = AppController.MainGridThickness;

            // Refresh shown data
            SetMembership();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        void SetMembership()
        {
            // The labels are filled only once, from the constructor, so they show the account as
            // it was when the page was built.
            CodeLabel.Text = AppController.Account.MembershipNo;
            BarcodeView.BarcodeValue = AppController.Account.MembershipBarcode;
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
