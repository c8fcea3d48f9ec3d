using com.evrivo.lib.OdooQuareVan;
using com.evrivo.lib.OdooQuareVan.Models.Config;
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using com.evrivo.lib.OdooQuareVan.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;

namespace OdooQuareVan.Tests;

/// <summary>
/// The Odoo stand-in (stubs/odoo/server.py) on a free port, with fresh data, and the services built on it as a caller does
/// </summary>
public sealed class OdooServer : IDisposable
{
    private readonly Process _process;
    private readonly ServiceProvider _provider;

    public OdooServer(string apiKey = "demo-api-key")
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the build folder to the one holding stubs/odoo/server.py, and throws once
        // the file-system root is passed.
        while (!File.Exists(Path.Combine(root, "stubs", "odoo", "server.py")))
            root = Path.GetDirectoryName(root) ?? throw new FileNotFoundException("stubs/odoo/server.py");
        // Port 0 lets the OS choose a free port, so each test gets its own server with fresh data.
        _process = Process.Start(new ProcessStartInfo("python3", "stubs/odoo/server.py --port 0")
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true
        })!;
        // Blocks until the server prints its base URL; null means the process ended first.
        string url = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("the Odoo stand-in did not start");

        ServiceCollection services = new ServiceCollection();
        // Services are registered as a caller would, so the tests go through the same wiring and
        // config.
        new OdooContext(new OdooXmlRpcConfig
        {
            OdooXmlRpcCommonUrl = url + "/xmlrpc/2/common",
            OdooXmlRpcObjectUrl = url + "/xmlrpc/2/object",
            Database = "quarevan",
            Username = "api@quarevan.test",
            ApiKey = apiKey,
            Timeout = 10000
        }).RegisterServices(services);
        _provider = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull
    {
        return _provider.GetRequiredService<T>();
    }

    /// <summary>
    /// Read a record back from the server, through a new general service (so no cache)
    /// </summary>
    public async Task<T> Read<T>(int id) where T : IOdooEntity, new()
    {
        return (await Get<IOdooGeneralService>().GetById<T>(id))!;
    }

    public void Dispose()
    {
        _provider.Dispose();
        // The server runs as a separate process and would otherwise outlive the test.
        _process.Kill();
        _process.Dispose();
    }
}
