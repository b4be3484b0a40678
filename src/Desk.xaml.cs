/*
 * Shows a register photo and two scene images beside a WebView2 screen, and keeps both on one
 * selected theme. The constructor loads the images from the assets folder, hands the photo to a
 * RegisterView that is disposed when the window closes, and fills the theme list. Start readies
 * WebView2, installs the theme files and then opens the local index page. Each finished navigation
 * and each theme change posts the theme name to the page as a web message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;

namespace BellaZa
{
    public partial class Desk : Window
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly RegisterView view;
        /// <summary>
        /// With smoke set, the window closes after the first completed navigation; preview shows
        /// the front view when the window starts.
        /// </summary>
        private readonly bool smoke, preview;

        public Desk(bool smoke, bool preview, bool dragTest)
        {
            InitializeComponent();
            this.smoke = smoke; this.preview = preview;
            BitmapSource photo = Load("register.png");
            Photo.Source = photo; SceneHome.Source = Load("scene-home.png"); SceneFront.Source = Load("scene-front.png");
            view = new RegisterView(this, LiveScreen, photo);
            Closed += (s, e) => view.Dispose();
            // External drops into the web view are allowed only when dragTest is set.
            Web.AllowExternalDrop = dragTest;
            Themes.ItemsSource = DesktopTheme.Names; Themes.SelectedIndex = 0;
        }

        // OnLoad reads the whole file now, so a missing asset throws here and Program shows its start message.
        private static BitmapSource Load(string name) { return BitmapFrame.Create(new Uri(Path.Combine(Folder, "assets", name)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad); }
        private static Brush Paint(string color) { return (Brush)new BrushConverter().ConvertFromString(color); }

        private async void Start(object sender, RoutedEventArgs args)
        {
            if (preview) view.Front(false);
            // async void: a failure (no WebView2 Runtime, a missing theme file) reaches Program's
            // DispatcherUnhandledException, and the app keeps running.
            await Web.EnsureCoreWebView2Async();
            // The theme files are installed before navigation, so the page's first load can find
            // them.
            await DesktopTheme.Install(Web.CoreWebView2, Folder);
            Web.Source = new Uri(Path.Combine(Folder, "screen", "index.html"));
        }

        private void Navigated(object sender, CoreWebView2NavigationCompletedEventArgs args)
        {
            // A new document has lost the theme, so it is posted again.
            PostTheme();
            if (smoke) Close();
        }

        private void ApplyTheme(object sender, SelectionChangedEventArgs args)
        {
            int i = Themes.SelectedIndex;
            // Headers, Accents and Inks are read at the same position as Names, so each needs an
            // entry for every name in the list.
            Header.Background = Paint(DesktopTheme.Headers[i]); Header.BorderBrush = Paint(DesktopTheme.Accents[i]);
            TextElement.SetForeground(Header, Paint(DesktopTheme.Inks[i]));
            PostTheme();
        }

        /// <summary>
        /// Before EnsureCoreWebView2Async completes, CoreWebView2 is null and nothing is posted;
        /// Navigated posts the theme once a page has loaded.
        /// </summary>
        private void PostTheme() { if (Web.CoreWebView2 != null) Web.CoreWebView2.PostWebMessageAsString(DesktopTheme.Names[Themes.SelectedIndex]); }
        private void HomeClick(object sender, RoutedEventArgs args) { view.Home(); }
        private void FrontClick(object sender, RoutedEventArgs args) { view.Front(); }
        private void ExpandedClick(object sender, RoutedEventArgs args) { view.ToggleExpanded(); }
    }
}
