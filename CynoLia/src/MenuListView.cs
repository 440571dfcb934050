/*
 * Shows MenuListData as a transparent list that fills the available height. Each row is an image
 * cell bound to one MenuItem's title, color, icon and enabled flag.
 */
using Xamarin.Forms;

namespace CynoLia
{
	public class MenuListView : ListView
    {
        public MenuListView ()
        {
            var data = new MenuListData();

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            var cell = new DataTemplate(typeof(ImageCell));
            // The bindings name MenuItem properties as strings, so renaming a property leaves that
            // cell field unbound without a build error.
            cell.SetBinding(ImageCell.TextProperty, "Title");
            cell.SetBinding(ImageCell.TextColorProperty, "TextColor");
            cell.SetBinding(ImageCell.ImageSourceProperty, "IconSource");
            cell.SetBinding(ImageCell.IsEnabledProperty, "Enabled");

            ItemTemplate = cell;
        }
    }
}
