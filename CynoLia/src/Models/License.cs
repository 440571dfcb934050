/*
 * XML-mapped license entry with lowercase name, uri and description elements and a platforms array
 * of target platforms.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace CynoLia.Models {
    public class License {
        public License ()
        {
            // A newly built License starts with an empty Platforms list rather than null.
            Platforms = new List<TargetPlatform>();
        }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("uri")]
        public string Uri { get; set; }

        [XmlArray("platforms")]
        public List<TargetPlatform> Platforms { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
    }
}
