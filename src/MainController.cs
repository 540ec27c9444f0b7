/*
 * Serves playlist pages: each public action builds a string, mostly a JSON list of channels, and
 * hands it to Show, which stores either that string or the failing call's error text as the view's
 * Message. Folder entries point at another playlist and Stream entries at playable content, and
 * Link makes absolute URLs back into this controller. Actions read local drives, the Plugins
 * folder, the UserUrls section, or remote text through one shared HttpClient.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace RemoteForkCP
{
    public class MainController : Controller
    {
        /// <summary>
        /// One client shared by every request, so remote fetches reuse it instead of creating a
        /// client per call.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private readonly IConfiguration configuration;

        public MainController(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        private string PluginsFolder => configuration["Plugins"];

        public Task<IActionResult> Test()
        {
            return Show(() => Task.FromResult($"<html><body><h1>Back end works</h1><p>Reached at {Request.Host}</p></body></html>"));
        }

        public Task<IActionResult> ForkPlayer()
        {
            // The menu always starts with the two fixed entries, followed by one entry per file in
            // the Plugins folder, sorted by name, each linking to Plugin with that file name.
            return Show(() => Task.FromResult(Playlist(new[] { Folder("Folders", Link("Treeview")), Folder("User links", Link("UserUrls")) }
                .Concat(Directory.GetFiles(PluginsFolder).Select(Path.GetFileName).Order()
                    .Select(name => Folder(name, Link("Plugin", new { name })))))));
        }

        public Task<IActionResult> Treeview(string path)
        {
            // A path naming an existing file is sent as its bytes; range processing is on, so a
            // Range request gets a partial 206 answer.
            if (System.IO.File.Exists(path))
            {
                return Task.FromResult<IActionResult>(PhysicalFile(Path.GetFullPath(path), "application/octet-stream", true));
            }
            // Without a path the drives are listed; otherwise subfolders come before files, each
            // sorted, and a path that is neither ends in Show's error text.
            return Show(() => Task.FromResult(Playlist(path == null
                ? DriveInfo.GetDrives().Select(drive => Folder(drive.Name, Link("Treeview", new { path = drive.Name })))
                : Directory.GetDirectories(path).Order().Select(folder => Folder(Path.GetFileName(folder), Link("Treeview", new { path = folder })))
                    .Concat(Directory.GetFiles(path).Order().Select(file => Stream(Path.GetFileName(file), Link("Treeview", new { path = file })))))));
        }

        public Task<IActionResult> UserUrls()
        {
            return Show(() => Task.FromResult(Playlist(configuration.GetSection("UserUrls").GetChildren().Select(link => Folder(link.Key, link.Value)))));
        }

        public Task<IActionResult> Plugin(string name)
        {
            return Show(() => System.IO.File.ReadAllTextAsync(Path.Combine(PluginsFolder, name)));
        }

        public Task<IActionResult> Parserlink(string url)
        {
            return Show(() => Client.GetStringAsync(url));
        }

        public Task<IActionResult> ProxyM3U8(string url)
        {
            return Show(async () =>
            {
                var playlist = await Client.GetStringAsync(url);
                return string.Join("\n", playlist.Split('\n').Select(line =>
                {
                    if (line.Trim().Length == 0 || line.StartsWith('#'))
                    {
                        return line;
                    }
                    // Relative lines resolve against the playlist's own URL, so "low/index.m3u8"
                    // fetched from .../live/master.m3u8 becomes .../live/low/index.m3u8.
                    var uri = new Uri(new Uri(url), line.Trim());
                    // AbsolutePath excludes the query, so "high.m3u8?key=1" still counts as a
                    // playlist and is routed back through this action; other URIs, such as
                    // segments, come back absolute but direct.
                    return uri.AbsolutePath.EndsWith(".m3u8") ? Link("ProxyM3U8", new { url = uri.AbsoluteUri }) : uri.AbsoluteUri;
                }));
            });
        }

        public Task<IActionResult> TorrentFile(string url)
        {
            return Show(async () =>
            {
                var torrent = new Bencode(await Client.GetByteArrayAsync(url));
                // Read must run before torrent.Info is used, since Read is what fills Info.
                var info = (Dictionary<string, object>)((Dictionary<string, object>)torrent.Read())["info"];
                var hash = Convert.ToHexStringLower(SHA1.HashData(torrent.Info));
                var name = Encoding.UTF8.GetString((byte[])info["name"]);
                // An info dictionary with length describes one file called name; otherwise each
                // files entry's path list is joined with "/".
                var titles = info.ContainsKey("length")
                    ? new[] { name }
                    : ((List<object>)info["files"]).Select(file => string.Join("/", ((List<object>)((Dictionary<string, object>)file)["path"])
                        .Select(part => Encoding.UTF8.GetString((byte[])part))));
                return Playlist(titles.Select((title, index) =>
                    Stream(title, $"magnet:?xt=urn:btih:{hash}&dn={Uri.EscapeDataString(name)}&so={index}")));
            });
        }

        // Every page shows the error's text as its Message when it cannot do its work on its input.
        private async Task<IActionResult> Show(Func<Task<string>> message)
        {
            try
            {
                ViewData["Message"] = await message();
            }
            catch (Exception error)
            {
                ViewData["Message"] = error.Message;
            }
            return View();
        }

        private string Link(string action, object values = null)
        {
            return Url.Action(action, null, values, Request.Scheme);
        }

        private static object Folder(string title, string url)
        {
            return new { title, playlist_url = url };
        }

        private static object Stream(string title, string url)
        {
            return new { title, stream_url = url };
        }

        private static string Playlist(IEnumerable<object> channels)
        {
            return JsonSerializer.Serialize(new { channels });
        }
    }
}
