/*
 * Hides the Android soft keyboard for the shared code, which finds this class through the
 * Xamarin.Forms DependencyService by the assembly attribute below.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using CynoLia.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CynoLia.Droid.Services.KeyboardService))]
namespace CynoLia.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        public void HideKeyboard()
        {
            var inputMethodManager = (InputMethodManager)Forms.Context.GetSystemService(Context.InputMethodService);
            // CurrentFocus can be null, so the window token passed may be null; the cast assumes
            // Forms.Context is an Activity.
            inputMethodManager.HideSoftInputFromWindow(((Activity)Forms.Context).CurrentFocus?.WindowToken, 0);
        }
    }
}
