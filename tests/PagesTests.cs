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
    }
}
