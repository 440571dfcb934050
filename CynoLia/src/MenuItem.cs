/*
 * Describes one menu entry; each new item reads its text color default from the application's
 * TextColor resource.
 */
using System;
using Xamarin.Forms;

namespace CynoLia
{
    public class MenuItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool Enabled { get; set; }

        public Color TextColor { get; set; } = (Color)Application.Current.Resources["TextColor"];

    }
}
