/*
 * A menu list that fills itself on construction with two enabled entries, License Agreement and
 * About, each with its icon name and the page type it targets.
 */
using System.Collections.Generic;
using CynoLia.Views;

namespace CynoLia.Menu {
    class LicenseAgreementMenuListData : List<MenuItem> {
        public LicenseAgreementMenuListData()
        {
            Add (new MenuItem {
                Title = "License Agreement",
                IconSource = "eula",
                TargetType = typeof (LicenseAgreementPage),
                Enabled = true
            });
            Add (new MenuItem {
                Title = "About",
                IconSource = "about",
                TargetType = typeof (AboutPage),
                Enabled = true
            });
        }
    }
}
