/*
 * GetOdooFieldValue gives product for its STOCKABLE member.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Enums;

public enum TypeProduct
{
    [ModelField("product")]
    STOCKABLE
}
