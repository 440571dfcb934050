/*
 * Builds a fixed three-entry menu where every item is disabled and shown in the disabled text
 * color; the Message entry is left out. Each entry looks up its color in the running application's
 * resources, so the constructor needs Application.Current to be set with that key present.
 */
using CynoLia.Views;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CynoLia
{
    public class DisabledMenuListData : List<MenuItem>
    {
        public DisabledMenuListData()
        {
            // Setting TextColor here overrides the TextColor default that MenuItem reads while it
            // is constructed.
            Add(new MenuItem()
            {
                Title = "Provision",
                IconSource = "provisioning",
                TargetType = typeof(ProvisioningPage),
                Enabled = false,
                TextColor = (Color)Application.Current.Resources["DisabledMenuItemTextColor"]

            });

            Add(new MenuItem()
            {
                Title = "License Agreement",
                IconSource = "eula",
                TargetType = typeof(LicenseAgreementPage),
                Enabled = false,
                TextColor = (Color)Application.Current.Resources["DisabledMenuItemTextColor"]
            });

            Add(new MenuItem()
            {
                Title = "About",
                IconSource = "about",
                TargetType = typeof(AboutPage),
                Enabled = false,
                TextColor = (Color)Application.Current.Resources["DisabledMenuItemTextColor"]
            });
        }
    }
}
