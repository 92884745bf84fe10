// Stand-in for the display client that the box serves: a window titled with its version that
// stays until it is closed.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace DigitalTab
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Console.WriteLine("DigitalTab " + version + " läuft.");
            Application.Run(new Form { Text = "DigitalTab " + version, Width = 400, Height = 200 });
        }
    }
}
