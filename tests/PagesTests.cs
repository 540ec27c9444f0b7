/*
 * Integration tests that run the back end in process through WebApplicationFactory and read its
 * pages as strings, parsing playlists with Channels. Each test instance owns a fresh temporary
 * folder for plugin and treeview files, and tests needing remote content start small local servers
 * through Serve; Dispose stops those servers and deletes the folder. Settings passed to Start
 * override the configuration, so Plugins and UserUrls can point at test data.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace RemoteForkCP.Tests
{
    public class PagesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own empty folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        private readonly List<WebApplication> servers = new List<WebApplication>();

        public void Dispose()
        {
            servers.ForEach(server => server.StopAsync().Wait());
            Directory.Delete(folder, true);
        }

        // The back end as the start joins it, with the given settings on top of appsettings.json.
        private static HttpClient Start(params (string Key, string Value)[] settings)
        {
            // Each tuple becomes a configuration key, so "UserUrls:Films" lands in the UserUrls
            // section under the key Films.
            var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.ConfigureAppConfiguration(
                (_, configuration) => configuration.AddInMemoryCollection(settings.ToDictionary(setting => setting.Key, setting => setting.Value))));
            return factory.CreateClient();
        }

        // A small server on 127.0.0.1 that answers each path with its text; returns its address.
        private async Task<string> Serve(Dictionary<string, string> files)
        {
            var server = WebApplication.Create();
            // Port 0 lets the system choose a free port; after StartAsync, Urls holds the bound
            // address with that port.
            server.Urls.Add("http://127.0.0.1:0");
            // Every request is answered with the text stored under its path, so tests control
            // exactly what the back end fetches.
            server.Run(context => context.Response.WriteAsync(files[context.Request.Path]));
            await server.StartAsync();
            servers.Add(server);
            return server.Urls.First();
        }

        private static JsonElement[] Channels(string json)
        {
            return JsonDocument.Parse(json).RootElement.GetProperty("channels").EnumerateArray().ToArray();
        }

        [Fact]
        public async Task TestNamesTheAddress()
        {
            var page = await Start().GetStringAsync("/Test");

            Assert.Contains("works", page);
            // The in-process test client addresses the host as localhost, which the page repeats
            // from Request.Host.
            Assert.Contains("localhost", page);
        }

        [Fact]
        public async Task MenuListsFoldersUserLinksAndPlugins()
        {
            File.WriteAllText(Path.Combine(folder, "films.json"), "{}");

            var menu = Channels(await Start(("Plugins", folder)).GetStringAsync("/"));

            // The fixed entries come before the plugin files whatever the files are named.
            Assert.Equal(new[] { "Folders", "User links", "films.json" }, menu.Select(entry => entry.GetProperty("title").GetString()));
            Assert.Equal("http://localhost/Treeview", menu[0].GetProperty("playlist_url").GetString());
            Assert.Equal("http://localhost/Plugin?name=films.json", menu[2].GetProperty("playlist_url").GetString());
        }

        [Fact]
        public async Task TreeviewListsFoldersThenFilesAndServesAFile()
        {
            Directory.CreateDirectory(Path.Combine(folder, "series"));
            File.WriteAllText(Path.Combine(folder, "film.mp4"), "0123456789");
            var client = Start();

            var listing = Channels(await client.GetStringAsync("/Treeview?path=" + Uri.EscapeDataString(folder)));

            Assert.Equal(new[] { "series", "film.mp4" }, listing.Select(entry => entry.GetProperty("title").GetString()));
            Assert.EndsWith(Uri.EscapeDataString(Path.Combine(folder, "series")), listing[0].GetProperty("playlist_url").GetString());
            var file = listing[1].GetProperty("stream_url").GetString();
            Assert.Equal("0123456789", await client.GetStringAsync(file));
            var range = new HttpRequestMessage(HttpMethod.Get, file);
            // The range 2 to 4 is inclusive, so three bytes, "234", come back with status 206.
            range.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(2, 4);
            var part = await client.SendAsync(range);
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, part.StatusCode);
            Assert.Equal("234", await part.Content.ReadAsStringAsync());
            // A missing path is neither a file nor a folder, so listing it fails and the page
            // carries the exception text.
            Assert.Contains("Could not find", await client.GetStringAsync("/Treeview?path=" + Uri.EscapeDataString(Path.Combine(folder, "gone"))));
        }

        [Fact]
        public async Task TreeviewWithoutPathListsDrives()
        {
            var drives = Channels(await Start().GetStringAsync("/Treeview"));

            // Assumes a system whose drives include the root "/".
            Assert.Contains(drives, drive => drive.GetProperty("title").GetString() == "/");
        }

        [Fact]
        public async Task UserUrlsListsTheConfiguredLinks()
        {
            var links = Channels(await Start(("UserUrls:Films", "http://films.test/list")).GetStringAsync("/UserUrls"));

            Assert.Contains(links, link => link.GetProperty("title").GetString() == "Films"
                && link.GetProperty("playlist_url").GetString() == "http://films.test/list");
        }

        [Fact]
        public async Task PluginShowsTheFileOrTheError()
        {
            File.WriteAllText(Path.Combine(folder, "films.json"), "{\"channels\":[]}");
            var client = Start(("Plugins", folder));

            Assert.Equal("{\"channels\":[]}", await client.GetStringAsync("/Plugin?name=films.json"));
            Assert.Contains("Could not find", await client.GetStringAsync("/Plugin?name=gone.json"));
        }

        [Fact]
        public async Task ParserlinkShowsThePageAndMissingUrlShowsTheError()
        {
            var site = await Serve(new Dictionary<string, string> { ["/page"] = "<b>Films</b>" });
            var client = Start();

            Assert.Equal("<b>Films</b>", await client.GetStringAsync("/Parserlink?url=" + Uri.EscapeDataString(site + "/page")));
            // Without url, GetStringAsync gets null and throws, and Show puts its message on the
            // page.
            Assert.Contains("invalid request URI", await client.GetStringAsync("/Parserlink"));
        }

        [Fact]
        public async Task ProxyM3U8MakesUrisAbsoluteAndSendsPlaylistsThroughItself()
        {
            var site = await Serve(new Dictionary<string, string>
            {
                ["/live/master.m3u8"] = "#EXTM3U\n#EXT-X-STREAM-INF:BANDWIDTH=1\nlow/index.m3u8\n\nhttp://cdn.test/high.m3u8?key=1\n",
                ["/live/low/index.m3u8"] = "#EXTM3U\n#EXTINF:10,\nsegment1.ts\n#EXTINF:10,\n/other/segment2.ts",
            });
            var client = Start();

            var master = await client.GetStringAsync("/ProxyM3U8?url=" + Uri.EscapeDataString(site + "/live/master.m3u8"));
            var low = "http://localhost/ProxyM3U8?url=" + Uri.EscapeDataString(site + "/live/low/index.m3u8");
            // "low/index.m3u8" resolves to site/live/low/index.m3u8 and, being a playlist, is
            // wrapped in a ProxyM3U8 link; the blank line and the trailing newline survive; the
            // absolute cdn URL is wrapped too, with its query escaped inside url.
            Assert.Equal("#EXTM3U\n#EXT-X-STREAM-INF:BANDWIDTH=1\n" + low + "\n\nhttp://localhost/ProxyM3U8?url="
                + Uri.EscapeDataString("http://cdn.test/high.m3u8?key=1") + "\n", master);
            // Segments are only made absolute: "segment1.ts" resolves beside the low playlist, and
            // "/other/segment2.ts" resolves against the site root.
            Assert.Equal("#EXTM3U\n#EXTINF:10,\n" + site + "/live/low/segment1.ts\n#EXTINF:10,\n" + site + "/other/segment2.ts",
                await client.GetStringAsync(low));
        }

        [Fact]
        public async Task TorrentFileListsFilesWithMagnetLinks()
        {
            var single = "d4:name8:film.mkv6:lengthi100ee";
            // A multi-file info dictionary whose two path lists join to s01/e1.mkv and s01/e2.mkv.
            var multi = "d5:filesld6:lengthi1e4:pathl3:s016:e1.mkveed6:lengthi2e4:pathl3:s016:e2.mkveee4:name6:Series12:piece lengthi16384ee";
            var site = await Serve(new Dictionary<string, string>
            {
                ["/single.torrent"] = "d8:announce9:http://x/4:info" + single + "e",
                ["/multi.torrent"] = "d4:info" + multi + "e",
                ["/page"] = "<html>not a torrent</html>",
            });
            var client = Start();
            // Files turns a TorrentFile page into title and stream_url pairs, in channel order.
            async Task<string[][]> Files(string path) => Channels(await client.GetStringAsync("/TorrentFile?url=" + Uri.EscapeDataString(site + path)))
                .Select(entry => new[] { entry.GetProperty("title").GetString(), entry.GetProperty("stream_url").GetString() }).ToArray();
            // Hashes the info text itself; the torrents are ASCII, so these bytes equal the slice
            // Bencode captures as Info.
            string Hash(string info) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(info)));

            Assert.Equal(new[] { new[] { "film.mkv", $"magnet:?xt=urn:btih:{Hash(single)}&dn=film.mkv&so=0" } }, await Files("/single.torrent"));
            Assert.Equal(new[]
            {
                new[] { "s01/e1.mkv", $"magnet:?xt=urn:btih:{Hash(multi)}&dn=Series&so=0" },
                new[] { "s01/e2.mkv", $"magnet:?xt=urn:btih:{Hash(multi)}&dn=Series&so=1" },
            }, await Files("/multi.torrent"));
            // The page is not bencode, so reading it throws and the response holds the error text
            // instead of a playlist.
            Assert.DoesNotContain("channels", await client.GetStringAsync("/TorrentFile?url=" + Uri.EscapeDataString(site + "/page")));
        }
    }
}
