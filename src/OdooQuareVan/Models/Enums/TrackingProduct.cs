/*
 * GetOdooFieldValue gives lot for its one member.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Enums;

public enum TrackingProduct
{
    [ModelField("lot")]
    LOT
}
