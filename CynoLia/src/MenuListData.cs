/*
 * Builds the full four-entry menu: Message, Provision, License Agreement and About. All entries
 * are enabled and keep MenuItem's default text color. MenuListView uses this list directly as its
 * items, so the order they are added is the row order.
 */
using CynoLia.Views;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CynoLia
{
    public class MenuListData : List<MenuItem>
    {
        public MenuListData()
        {
            // Message appears only in this list among the three menu lists.
            Add(new MenuItem()
            {
                Title = "Message",
                IconSource = "messages",
                TargetType = typeof(MessagePage),
                Enabled = true
            });

            Add(new MenuItem()
            {
                Title = "Provision",
                IconSource = "provisioning",
                TargetType = typeof(ProvisioningPage),
                Enabled = true
            });

            Add(new MenuItem()
            {
                Title = "License Agreement",
                IconSource = "eula",
                TargetType = typeof(LicenseAgreementPage),
                Enabled = true
            });

            Add(new MenuItem()
            {
                Title = "About",
                IconSource = "about",
                TargetType = typeof(AboutPage),
                Enabled = true
            });
        }
    }
}
