/*
 * Checks the login: with the default OdooServer credentials a read of units of measure succeeds,
 * and a server given a wrong key makes the same read throw UnauthorizedAccessException.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Services;

namespace OdooQuareVan.Tests;

public class ConnectionTests
{
    [Fact]
    public async Task GoodCredentialsReachTheData()
    {
        using OdooServer odoo = new OdooServer();
        IEnumerable<UnityOfMeasure> uoms = await odoo.Get<IOdooGeneralService>().GetAll<UnityOfMeasure>(null);
        Assert.Equal(["Unités", "m²"], uoms.Select(u => u.Name));
    }

    [Fact]
    public async Task WrongApiKeyIsRefused()
    {
        using OdooServer odoo = new OdooServer("wrong-key");
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => odoo.Get<IOdooGeneralService>().GetAll<UnityOfMeasure>(null));
    }
}
