/*
 * Root licenses element holding repeated license elements directly, with no wrapper element, as a
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CynoLia.Models {
    [XmlRoot("licenses")]
    public class LicenseSet {
        public LicenseSet ()
        {
            Licenses = new List<License>();
        }

        [XmlElement("license")]
        public List<License> Licenses { get; set; }
    }
}
