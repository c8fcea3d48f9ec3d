// Lists the finished products and the manufacturing orders of an Odoo server.
// Arguments: server URL, database, login, API key (by default those of the stand-in in stubs/odoo).
using com.evrivo.lib.OdooQuareVan;
using com.evrivo.lib.OdooQuareVan.Models.Config;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Services;
using Microsoft.Extensions.DependencyInjection;

// Builds an XML-RPC configuration from up to four positional arguments, each falling back to a
// default when missing. It then registers the library's services in a DI container through
// OdooContext, resolves the catalog and production services, and prints one line per product and
// per manufacturing order.
string url = args.ElementAtOrDefault(0) ?? "http://127.0.0.1:8069";
OdooXmlRpcConfig config = new OdooXmlRpcConfig
{
    OdooXmlRpcCommonUrl = url + "/xmlrpc/2/common",
    OdooXmlRpcObjectUrl = url + "/xmlrpc/2/object",
    Database = args.ElementAtOrDefault(1) ?? "quarevan",
    Username = args.ElementAtOrDefault(2) ?? "api@quarevan.test",
    ApiKey = args.ElementAtOrDefault(3) ?? "demo-api-key"
};

ServiceCollection services = new ServiceCollection();
// Registration has to happen before BuildServiceProvider, because services added afterwards are
// not in the built provider and GetRequiredService would then throw InvalidOperationException.
new OdooContext(config).RegisterServices(services);
using ServiceProvider provider = services.BuildServiceProvider();

Console.WriteLine("Finished products:");
// Related records and id lists can be null here, and the null-conditional operators then print an
// empty name and a count of 0 instead of throwing.
foreach (Product product in await provider.GetRequiredService<IOdooCatalogService>().GetFinishedProducts())
    Console.WriteLine($"  {product.Name} ({product.ProductCategory?.Name}), {product.Nomenclatures?.Count() ?? 0} bill(s) of materials");

Console.WriteLine("Manufacturing orders:");
foreach (FabricationOrder order in await provider.GetRequiredService<IOdooProductionService>().GetFabricationOrders())
    Console.WriteLine($"  {order.Name}: {order.QuantityToProduce} {order.UnityOfMeasure?.Name} of {order.Article?.Name}, "
        + $"{order.Components?.Count() ?? 0} component move(s), {order.Workorders?.Count() ?? 0} work order(s)");
