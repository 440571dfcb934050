// Plays the Android host: launches MainActivity as Android would, prints the page shown and the
// menu's items, then keeps the app running until Enter.
using System;
using Android.App;
using CynoLia.Droid;
using CynoLia.Views;
using Xamarin.Forms;

Activity.Launch<MainActivity>();
var root = (RootPage)Application.Current.MainPage;
Console.WriteLine($"Page: {root.Detail.Title}");
foreach (CynoLia.MenuItem item in ((ListView)((ContentPage)root.Master).Content).ItemsSource)
    Console.WriteLine($"Menu: {item.Title}{(item.Enabled ? string.Empty : " (disabled)")}");
Console.WriteLine("Press Enter to quit.");
Console.ReadLine();
