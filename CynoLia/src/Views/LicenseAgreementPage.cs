/*
 * Shows the license text, then one label per third-party license, read from the embedded
 * licenses.xml resource and kept only where the license lists the current runtime platform.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using CynoLia.Models;
using Xamarin.Forms;

namespace CynoLia.Views
{
    public class LicenseAgreementPage : ContentPage
    {
        private const string _AGREEMENT = "Security: CynoLia is licensed to you for receiving the secure messages sent to the phone number " +
            "it is provisioned for. You may not copy, modify or redistribute it. It is provided as is, without warranty of any kind. " +
            "It uses the third-party software listed below under their own licenses.";

        public LicenseAgreementPage()
        {
            Title = "License Agreement";
            LicenseSet licenseSet;
            // The resource name must match the embedded file exactly; a missing resource gives a
            // null stream, and the page can't be built.
            using (var stream = typeof(LicenseAgreementPage).Assembly.GetManifestResourceStream("licenses.xml"))
            {
                licenseSet = (LicenseSet)new XmlSerializer(typeof(LicenseSet)).Deserialize(stream);
            }

            // The TryParse result is not checked: a platform name that isn't a TargetPlatform
            // member leaves platform at the enum's default (0), and only licenses that list that
            // value are shown.
            Enum.TryParse(Device.RuntimePlatform, out TargetPlatform platform);
            var layout = new StackLayout { Children = { new Label { Text = _AGREEMENT } } };
            foreach (var license in licenseSet.Licenses.Where(x => x.Platforms.Contains(platform)))
            {
                layout.Children.Add(new Label { Text = $"{license.Name}{Environment.NewLine}{license.Uri}{Environment.NewLine}{license.Description}" });
            }
            Content = layout;
        }
    }
}
