#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Main_Plugin), @"mvc.1.0.view", @"/Views/Main/Plugin.cshtml")]

namespace AspNetCore
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"8021f007b86426b4e32a428f2160c78390b5bebc", @"/Views/Main/Plugin.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"09167cf9e6f2604f1301c3aad4105e73c63e4773", @"/Views/_ViewImports.cshtml")]
    public class Views_Main_Plugin : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            #line 2 "C:\Dev\dalneTix TorrentLink(2.0)\RemoteForkCP\RemoteForkCP\Views\Main\Plugin.cshtml"
  
    Layout = null;

#line default
#line hidden
            BeginContext(25, 30, false);
#line 5 "C:\Dev\dalneTix TorrentLink(2.0)\RemoteForkCP\RemoteForkCP\Views\Main\Plugin.cshtml"
Write(Html.Raw(ViewData["Message"]));

#line default
#line hidden
            EndContext();
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
