/*
 * Gives the shared code the screen height in density-independent units, registered with the
 * Xamarin.Forms DependencyService.
 */
using CynoLia.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CynoLia.Droid.Services.ScreenService))]
namespace CynoLia.Droid.Services
{
    public class ScreenService : IScreenService
    {
        /// <summary>
        /// Screen height in device-independent units.
        /// </summary>
        public double Height
        {
            get
            {
                var metrics = Forms.Context.Resources.DisplayMetrics;
                // Pixels are divided by density, so 1920 pixels at density 3 give 640 units.
                return metrics.HeightPixels / metrics.Density;
            }
        }
    }
}
