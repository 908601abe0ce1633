/*
 * Builds one shared AppController when the app starts and makes the login page the root. It then
 * switches the root page to the home or login page when the controller raises its LoggedIn or
 * LoggedOut events. On resume it refreshes settings and loyalty points through the same
 * controller. The static screen and safe-area values are read once, when the controller's main
 * grid thickness is set.
 */
using System;
using RenveLix.Controllers;
using RenveLix.Pages;
using RenveLix.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix
{
    public partial class App : Application
    {
        public static int screenHeight;
        public static int screenWidth;
        public static int safeAreaTop;
        public static int safeAreaBottom;
        public static int safeAreaLeft;
        public static int safeAreaRight;

        /// <summary>
        /// Stays null until OnStart runs SetupAppController, and OnResume uses it without a check,
        /// so start must come first.
        /// </summary>
        AppController AppController;

        public App()
        {
            InitializeComponent();
        }


        private void SetupAppController()
        {
            Pushwoosh.PushManager.Instance.Register(); // Register device for push notifications.

            AppController = new AppController();
            // Each handler builds a new NavigationPage, so any pages pushed before the switch are
            // dropped.
            AppController.LoggedIn += AppController_LoggedIn;
            AppController.LoggedOut += AppController_LoggedOut;

            AppController.GetAppSettings();

            // Add thickness depending on the safe area.
            AppController.MainGridThickness =
                new Thickness(App.safeAreaLeft,
                              App.safeAreaTop,
                              App.safeAreaRight,
                              App.safeAreaBottom);

            MainPage = new NavigationPage(new LoginPage(AppController));
        }
        private void AppController_LoggedOut(object sender, EventArgs e)
        {
            MainPage = new NavigationPage(new LoginPage(AppController));
        }

        private void AppController_LoggedIn(object sender, EventArgs e)
        {
            MainPage = new NavigationPage(new HomePage(AppController));
        }

        protected override void OnStart()
        {
            SetupAppController();
            // The call is not awaited, and any exception from the permission service is swallowed,
            // so start-up goes on either way.
            CheckNotificationPermissions();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            AppController.GetAppSettings();
            AppController.Loyalty_UpdatePoints(0);
        }

        public async void CheckNotificationPermissions()
        {
            try
            {
                await DependencyService.Get<IPostNotificationPermissionService>().CheckAndRequestPermissions();
            }
            catch (Exception)
            {
            }
        }
    }
}
