// The start: Desk must hold every element RegisterView looks up, and the build must ship the assets Desk reads.
const test = require("node:test");
const assert = require("node:assert");
const fs = require("node:fs");
const path = require("node:path");

const src = path.join(__dirname, "..", "src");
const read = (name) => fs.readFileSync(path.join(src, name), "utf8");

test("Desk declares each element RegisterView finds, and the output folder holds Desk's assets", () =>
{
    const lookups = [...read("RegisterView.cs").matchAll(/\((\w+)\)window\.FindName\("(\w+)"\)/g)];
    assert.strictEqual(lookups.length, 9);
    const xaml = read("Desk.xaml");
    for (const [, type, name] of lookups)
    {
        const element = xaml.match(new RegExp(`<([\\w:]+)[^>]*\\sx:Name="${name}"`));
        assert.ok(element, `${name} is not declared in Desk.xaml`);
        assert.strictEqual(element[1], type, `${name} is not a ${type}`);
    }
    const assets = [...read("Desk.xaml.cs").matchAll(/Load\("([\w.-]+)"\)/g)].map((match) => match[1]);
    assert.deepStrictEqual(assets.sort(), ["register.png", "scene-front.png", "scene-home.png"]);
    for (const asset of assets) assert.ok(fs.existsSync(path.join(src, "bin", "Debug", "net48", "assets", asset)), `${asset} is not in the build's output`);
});
