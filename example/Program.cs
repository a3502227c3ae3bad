// The host's part: build the services with the EPiServer stand-in and the add-on, then write the
// manifest of the fresh host to standard output.
using Dalnonix.Cms.DependencyInjection;
using Dalnonix.Cms.Preview1.Content;
using Microsoft.Extensions.DependencyInjection;

var services = new ServiceCollection()
    .AddEPiServerStandIn()
    .AddDalnonixCmsContentOnEPiServerPreview1();

using var provider = services.BuildServiceProvider();
var packageHandler = provider.GetRequiredService<IPackageHandler>();

using var output = Console.OpenStandardOutput();
await packageHandler.ExportAsync(output, PackageType.Manifest, new ExportPackageOptions { FormatOutput = true });
Console.WriteLine();
