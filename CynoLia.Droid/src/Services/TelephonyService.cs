/*
 * Gives the shared code the SIM's ISO country code, read from Android's telephony system service
 * and registered with the Xamarin.Forms DependencyService.
 */
using Android.Content;
using Android.Telephony;
using CynoLia.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CynoLia.Droid.Services.TelephonyService))]
namespace CynoLia.Droid.Services
{
    public class TelephonyService : ITelephonyService
    {
        /// <summary>
        /// The SIM's country, lower case.
        /// </summary>
        public string IsoCountryCode
        {
            // Read again on every get, not cached.
            get { return ((TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService)).SimCountryIso; }
        }
    }
}
