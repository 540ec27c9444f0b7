using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using RemoteForkCP;
using Xunit;

namespace RemoteForkCP.Tests
{
    public class PagesTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The back end as the start joins it, with the given settings on top of appsettings.json.
        private static HttpClient Start(params (string Key, string Value)[] settings)
        {
            var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.ConfigureAppConfiguration(
                (_, configuration) => configuration.AddInMemoryCollection(settings.ToDictionary(setting => setting.Key, setting => setting.Value))));
            return factory.CreateClient();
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
            Assert.Contains("localhost", page);
        }

        [Fact]
        public async Task MenuListsFoldersUserLinksAndPlugins()
        {
            File.WriteAllText(Path.Combine(folder, "films.json"), "{}");

            var menu = Channels(await Start(("Plugins", folder)).GetStringAsync("/"));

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
            range.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(2, 4);
            var part = await client.SendAsync(range);
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, part.StatusCode);
            Assert.Equal("234", await part.Content.ReadAsStringAsync());
            Assert.Contains("Could not find", await client.GetStringAsync("/Treeview?path=" + Uri.EscapeDataString(Path.Combine(folder, "gone"))));
        }

        [Fact]
        public async Task TreeviewWithoutPathListsDrives()
        {
            var drives = Channels(await Start().GetStringAsync("/Treeview"));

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
    }
}
