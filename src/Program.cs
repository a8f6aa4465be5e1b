using System;
using System.Windows;
using System.Windows.Media;

namespace SyleNex
{
    static class Program
    {
        // The logo is a resource of the application's own assembly, so the control is shown
        // from here rather than from a separate host.
        [STAThread]
        static void Main()
        {
            new Application().Run(new Window
            {
                Width = 300,
                Height = 300,
                // The mark is white, so it needs a dark background to be seen.
                Background = Brushes.Black,
                Content = new LogoLed(),
            });
        }
    }
}
