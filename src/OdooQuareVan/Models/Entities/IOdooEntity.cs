namespace com.evrivo.lib.OdooQuareVan.Models.Entities;

/// <summary>
/// Element of an Odoo model
/// </summary>
public interface IOdooEntity
{
    int Id { get; set; }
}
