/*
 * Loads four CSS themes and a script from the app's "themes" folder. It packs the CSS into one
 * JSON object, puts that object in front of the script, and registers the result to run in the
 * WebView2 page. The five static arrays line up by index.
 */
using System.IO;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;

namespace BellaZa
{
    public static class DesktopTheme
    {
        /// <summary>
        /// The Names, Accents, Headers and Inks arrays run parallel, five entries each, so index i
        /// in one array goes with index i in the others.
        /// </summary>
        public static readonly string[] Names = { "KIOSK Remote", "Objectlabels", "Bitmap Studio", "Kabelplan", "Jero" };
        public static readonly string[] Accents = { "#3DB3E4", "#0088C4", "#005DA5", "#006D96", "#005DA5" };
        public static readonly string[] Headers = { "#0D1B2A", "#FFFFFF", "#102941", "#FFFFFF", "#0B0C0F" };
        public static readonly string[] Inks = { "#ECF6FC", "#18394D", "#ECF6FC", "#18394D", "#ECF6FC" };
        /// <summary>
        /// MaxJsonLength raises the serializer's character limit to 1048576, so large CSS text can
        /// still be serialized.
        /// </summary>
        public static string Json(object value) { return new JavaScriptSerializer { MaxJsonLength = 1048576 }.Serialize(value); }

        public static async Task Install(CoreWebView2 core, string directory)
        {
            string themes = Path.Combine(directory, "themes");
            string styles = Json(new
            {
                labels = File.ReadAllText(Path.Combine(themes, "labels.css")),
                remote = File.ReadAllText(Path.Combine(themes, "remote.css")),
                bitmap = File.ReadAllText(Path.Combine(themes, "bitmap.css")),
                cable = File.ReadAllText(Path.Combine(themes, "cable.css"))
            });
            // The styles global is assigned before desktop.js runs, so that script can read it as
            // soon as it starts. If any file is missing, File.ReadAllText throws and the returned
            // task faults.
            string script = "window.__bellaZaStyles=" + styles + ";" + File.ReadAllText(Path.Combine(themes, "desktop.js"));
            await core.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }
    }
}
