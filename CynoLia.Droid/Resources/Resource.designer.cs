// The Resource class that Xamarin.Android generates from Resources/, with the ids the app uses.
namespace CynoLia.Droid
{
    public partial class Resource
    {
        public partial class String
        {
            public const int app_label = 0x7f0b0000;
        }
    }
}
