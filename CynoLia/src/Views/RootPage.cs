using System;
using CynoLia.Menu;
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia.Views
{
    /// <summary>
    /// The side menu in the master and the chosen page in the detail.
    /// </summary>
    public class RootPage : MasterDetailPage
    {
        private readonly MenuListView _menu;

        public RootPage()
        {
            _menu = new MenuListView();
            _menu.ItemSelected += OnMenuItemSelected;
            Master = new ContentPage { Title = "Menu", Content = _menu };
            // Runs after _menu exists, because NavigateToStart fills its items before setting
            // Detail.
            NavigateToStart();
        }

        /// <summary>
        /// Shows the message page when the phone is provisioned, else the provisioning page.
        /// </summary>
        public void NavigateToStart()
        {
            UpdateMenu();
            Show(Settings.Instance.IsProvisioned ? typeof(MessagePage) : typeof(ProvisioningPage));
        }

        /// <summary>
        /// Shows the menu items of the provisioning state.
        /// </summary>
        public void UpdateMenu()
        {
            // The cast gives the conditional a common type, which the two menu data types don't
            // share.
            _menu.ItemsSource = Settings.Instance.IsProvisioned ? new MenuListData() : (System.Collections.IEnumerable)new ProvisionOnlyMenuListData();
        }

        public void DisableMenu(bool disable)
        {
            if (disable)
                _menu.ItemsSource = new DisabledMenuListData();
            else
                UpdateMenu();
        }

        /// <summary>
        /// Provisioning is refused for this phone: only the license agreement and about remain.
        /// </summary>
        public void ShowBlacklistedMenu()
        {
            _menu.ItemsSource = new LicenseAgreementMenuListData();
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuItem;
            // Clearing SelectedItem below raises ItemSelected again with null. That call and
            // disabled items are ignored.
            if (item == null || !item.Enabled)
                return;

            Show(item.TargetType);
            IsPresented = false;
            _menu.SelectedItem = null;
        }

        private void Show(Type pageType)
        {
            // Every navigation creates a fresh page, so pageType needs a public parameterless
            // constructor.
            Detail = (Page)Activator.CreateInstance(pageType);
        }
    }
}
