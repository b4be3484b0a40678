// Runs on every document the screen creates, after DesktopTheme.Install has set window.__bellaZaStyles.
// Desk posts the theme's name from DesktopTheme.Names; Jero has no sheet, so the page keeps its own look.
(function ()
{
    var webview = window.chrome && window.chrome.webview;
    if (!webview) return;
    var sheets = { "KIOSK Remote": "remote", "Objectlabels": "labels", "Bitmap Studio": "bitmap", "Kabelplan": "cable" };
    // One element serves every message, so a new theme replaces the previous one instead of stacking on it.
    var style = document.createElement("style");
    webview.addEventListener("message", function (event)
    {
        var sheet = sheets.hasOwnProperty(event.data) ? window.__bellaZaStyles[sheets[event.data]] : null;
        if (!sheet) { style.remove(); return; }
        style.textContent = sheet;
        // The document had no head yet when this script ran, so the element is added now.
        if (!style.isConnected) (document.head || document.documentElement).appendChild(style);
    });
})();
