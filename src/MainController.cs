using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace RemoteForkCP
{
    public class MainController : Controller
    {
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
            return Show(() => Task.FromResult(Playlist(new[] { Folder("Folders", Link("Treeview")), Folder("User links", Link("UserUrls")) }
                .Concat(Directory.GetFiles(PluginsFolder).Select(Path.GetFileName).Order()
                    .Select(name => Folder(name, Link("Plugin", new { name })))))));
        }

        public Task<IActionResult> Treeview(string path)
        {
            if (System.IO.File.Exists(path))
            {
                return Task.FromResult<IActionResult>(PhysicalFile(Path.GetFullPath(path), "application/octet-stream", true));
            }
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
