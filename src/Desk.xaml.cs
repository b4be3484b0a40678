using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BellaZa
{
    public partial class Desk : Window
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly RegisterView view;
        private readonly bool preview;

        public Desk(bool smoke, bool preview, bool dragTest)
        {
            InitializeComponent();
            this.preview = preview;
            BitmapSource photo = Load("register.png");
            Photo.Source = photo; SceneHome.Source = Load("scene-home.png"); SceneFront.Source = Load("scene-front.png");
            view = new RegisterView(this, LiveScreen, photo);
            Closed += (s, e) => view.Dispose();
            Web.AllowExternalDrop = dragTest;
        }

        // OnLoad reads the whole file now, so a missing asset throws here and Program shows its start message.
        private static BitmapSource Load(string name) { return BitmapFrame.Create(new Uri(Path.Combine(Folder, "assets", name)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad); }

        private void Start(object sender, RoutedEventArgs args) { if (preview) view.Front(false); }
        private void HomeClick(object sender, RoutedEventArgs args) { view.Home(); }
        private void FrontClick(object sender, RoutedEventArgs args) { view.Front(); }
        private void ExpandedClick(object sender, RoutedEventArgs args) { view.ToggleExpanded(); }
    }
}
