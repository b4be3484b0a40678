// The theme job: the script DesktopTheme.Install composes, driven by the names Desk posts.
const test = require("node:test");
const assert = require("node:assert");
const fs = require("node:fs");
const path = require("node:path");
const { JSDOM } = require("jsdom");

const src = path.join(__dirname, "..", "src");
const themes = path.join(src, "bin", "Debug", "net48", "themes");
const sheet = (name) => fs.readFileSync(path.join(themes, name + ".css"), "utf8");
const names = JSON.parse("[" + fs.readFileSync(path.join(src, "DesktopTheme.cs"), "utf8").match(/Names = \{([^}]*)\}/)[1] + "]");

test("each theme name leaves only its own sheet on the page, and Jero none", () =>
{
    const { window } = new JSDOM(fs.readFileSync(path.join(src, "screen", "index.html"), "utf8"), { runScripts: "outside-only" });
    window.chrome = { webview: new window.EventTarget() };
    const styles = { labels: sheet("labels"), remote: sheet("remote"), bitmap: sheet("bitmap"), cable: sheet("cable") };
    window.eval("window.__bellaZaStyles=" + JSON.stringify(styles) + ";" + fs.readFileSync(path.join(themes, "desktop.js"), "utf8"));
    const post = (name) => window.chrome.webview.dispatchEvent(new window.MessageEvent("message", { data: name }));
    const shown = () => [...window.document.querySelectorAll("style")].map((style) => style.textContent);

    [styles.remote, styles.labels, styles.bitmap, styles.cable].forEach((css, i) =>
    {
        post(names[i]);
        assert.deepStrictEqual(shown(), [css], names[i]);
    });
    post(names[4]);
    assert.deepStrictEqual(shown(), []);
    post(names[0]); post(names[1]);
    assert.deepStrictEqual(shown(), [styles.labels]);
});
