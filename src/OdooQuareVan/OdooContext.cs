/*
 * Keeps one XML-RPC configuration and registers itself, with four transient service
 * implementations, in a dependency-injection collection, so that container returns this one
 * context wherever it is requested.
 */
using com.evrivo.lib.OdooQuareVan.Models.Config;
using com.evrivo.lib.OdooQuareVan.Services;
using com.evrivo.lib.OdooQuareVan.Services.Implementation;
using Microsoft.Extensions.DependencyInjection;

namespace com.evrivo.lib.OdooQuareVan;

public class OdooContext
{
    public OdooXmlRpcConfig _config { get; }

    public OdooContext(OdooXmlRpcConfig config)
    {
        _config = config;
    }

    public void RegisterServices(IServiceCollection services)
    {
        // The existing instance is registered, so the container never builds another context.
        services.AddSingleton(this);
        // Transient: every resolution creates a new service object.
        services.AddTransient<IOdooCatalogService, OdooCatalogService>();
        services.AddTransient<IOdooProductionService, OdooProductionService>();
        services.AddTransient<IOdooGeneralService, OdooGeneralService>();
        services.AddTransient<IOdooUpdateService, OdooUpdateService>();
    }
}
