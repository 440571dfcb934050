/*
 * Sets up the Xamarin.Forms application with shared colour resources and the root menu page, and
 * uses the lifecycle hooks to keep Settings.IsOpen true while the app is in the foreground.
 * OnSleep also clears IsColdStarted, and OnResume raises Resumed.
 */
using System;
using CynoLia.Views;
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia
{
    public class App : Application
    {
        public App()
        {
            Resources = new ResourceDictionary
            {
                { "TextColor", Color.Black },
                { "DisabledMenuItemTextColor", Color.Gray }
            };
            MainPage = new RootPage();
        }

        /// <summary>
        /// True until the app first goes to sleep.
        /// </summary>
        public bool IsColdStarted { get; private set; } = true;

        public event EventHandler Resumed;

        protected override void OnStart()
        {
            Settings.Instance.IsOpen = true;
        }

        protected override void OnSleep()
        {
            IsColdStarted = false;
            Settings.Instance.IsOpen = false;
        }

        protected override void OnResume()
        {
            Settings.Instance.IsOpen = true;
            // Resumed fires after IsOpen is set again, so handlers already see the app as open.
            Resumed?.Invoke(this, EventArgs.Empty);
        }
    }
}
