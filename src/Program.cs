/*
 * Entry point: builds the WPF Application, shows a Desk window configured by three command-line
 * switches, then runs the dispatcher loop.
 */
using System;
using System.Linq;
using System.Windows;

namespace BellaZa
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            // Setting Handled keeps the app running after the message box, instead of letting the
            // exception end the dispatcher loop.
            app.DispatcherUnhandledException += (s, e) => { MessageBox.Show("De app kon deze actie niet afronden. Sluit de app en probeer opnieuw.\n" + e.Exception.Message, "TALMEVEX Werkplek"); e.Handled = true; };
            // Each flag is true only when that exact argument is present. Any startup exception
            // shows a message and Main returns.
            try
            { new Desk(args.Contains("--smoke"), args.Contains("--preview"), args.Contains("--drag-test")).Show(); app.Run(); }
            catch (Exception ex) { MessageBox.Show("TALMEVEX Werkplek kan niet starten. Pak het volledige ZIP-bestand uit en probeer opnieuw.\n\n" + ex.Message, "TALMEVEX Werkplek"); }
        }
    }
}
