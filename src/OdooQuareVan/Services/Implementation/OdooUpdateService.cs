/*
 * Creates or updates manufacturing records through the generic entity DAO: finished products, half
 * products, RIM products, variants, nomenclatures and their lines, operations, fabrication orders
 * with their component and finished moves, work orders and stock move lines. Most public methods
 * build a fresh DAO and attach the data context from InitContext, which loads the reference lists
 * once and caches them on the instance. Each method then turns a unit name into an id, builds the
 * entity, and collects the names of the properties to send. If an id is passed it calls Update and
 * throws when that returns false; otherwise it inserts. Component moves and the procurement fix
 * read the fabrication order through a per-instance cache, so the order has to exist before they
 * are called.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Helpers;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;
using com.evrivo.lib.OdooQuareVan.Models.Enums;
using System.Collections.Concurrent;

namespace com.evrivo.lib.OdooQuareVan.Services.Implementation;

/// <summary>
/// Keeps per-instance state: the lazily built data context, the reference lists loaded with it, and
/// a cache of fabrication orders. Reusing one instance shares that state across calls.
/// </summary>
public class OdooUpdateService : IOdooUpdateService
{
    /// <summary>
    /// Only its _config is read here, to build each DAO.
    /// </summary>
    private readonly OdooContext _odooContext;
    /// <summary>
    /// Stays null until InitContext has finished loading. After that, every DAO that takes its
    /// Context from InitContext shares this object.
    /// </summary>
    private OdooDataContext? _dataContext;
    /// <summary>
    /// These reference lists start empty and are filled by InitContext, so a lookup made before
    /// InitContext finds nothing. Only the head and complex lists are read by the shown methods,
    /// and only by name.
    /// </summary>
    private IEnumerable<ProductCategory> _productCategories = new List<ProductCategory>();
    private IEnumerable<StudioConicite> _studioConicites = new List<StudioConicite>();
    private IEnumerable<Gaufrage> _studioGaufrage = new List<Gaufrage>();
    private IEnumerable<Centilisation> _studioCentilisation = new List<Centilisation>();
    private IEnumerable<StudioHead> _studioHead = new List<StudioHead>();
    private IEnumerable<StudioDecoupe> _studioDecoupe = new List<StudioDecoupe>();
    private IEnumerable<StudioComplexe> _studioComplexes = new List<StudioComplexe>();

    /// <summary>
    /// Fabrication orders keyed by id and filled lazily by GetFabricationOrder. Once stored, an
    /// entry is returned as it is for the lifetime of the instance and is never reread.
    /// </summary>
    private IDictionary<int, FabricationOrder> _fabricationOrders =
        new ConcurrentDictionary<int, FabricationOrder>();
    /// <summary>
    /// Units of measure. Every method that takes a unit name matches it here by exact,
    /// case-sensitive Name.
    /// </summary>
    private IEnumerable<UnityOfMeasure> _uoms = new List<UnityOfMeasure>();

    public OdooUpdateService(OdooContext odooContext)
    {
        _odooContext = odooContext;
    }

    /// <summary>
    /// On the first call it loads all reference lists one after another into a new context. Later
    /// calls return that context without any further reads. _dataContext is assigned only after the
    /// last GetAll succeeds, so if any load throws, the field stays null and the next call repeats
    /// the whole load.
    /// </summary>
    public async Task<OdooDataContext> InitContext()
    {
        if (_dataContext != null)
        {
            return _dataContext;
        }

        var dataContext = new OdooDataContext();
        // The loading DAO is bound to the new context, so loaded entities go through the same
        // context that callers will receive.
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = dataContext
        };
        _productCategories = await dao.GetAll<ProductCategory>();
        _studioConicites = await dao.GetAll<StudioConicite>();
        _studioGaufrage = await dao.GetAll<Gaufrage>();
        _studioCentilisation = await dao.GetAll<Centilisation>();
        _studioHead = await dao.GetAll<StudioHead>();
        _studioDecoupe = await dao.GetAll<StudioDecoupe>();
        _studioComplexes = await dao.GetAll<StudioComplexe>();
        _uoms = await dao.GetAll<UnityOfMeasure>();

        // The assignment both caches the context and returns it.
        return _dataContext = dataContext;
    }

    /// <summary>
    /// Inserts the single finished-product move for a newly created fabrication order. It moves
    /// QuantityToProduce of the order's article from the production location to the
    /// finished-products location, under the order's procurement group. The move's name is read
    /// from the product. The order passed in must be the stored record, so that Id, locations and
    /// ProcurementGroupId are filled.
    /// </summary>
    private static async Task InsertFinishedMoveLines(IOdooEntityDao dao, FabricationOrder fabricationOrder)
    {
        var finishedProduct = await dao.GetById<Product>(fabricationOrder.ArticleId);
        var newFinishedMoveLine = new Move()
        {
            ProductionFabricationOrderId = fabricationOrder.Id,
            ArticleId = fabricationOrder.ArticleId,
            QuantiteAConsommer = fabricationOrder.QuantityToProduce,
            UnityOfMeasureId = fabricationOrder.UnityOfMeasureId,
            EmplacementOrigineId = fabricationOrder.EmplacementProductionId,
            EmplacementDestId = fabricationOrder.EmplacementFinishedProductsId,
            Name =finishedProduct.Name,
            ProcurementGroupId = fabricationOrder.ProcurementGroupId
        };
        
        // Only the named properties are written. PropagateCancel is not set above, so whatever
        // value Move holds by default is sent.
        await dao.Add(newFinishedMoveLine, 
            nameof(newFinishedMoveLine.ProductionFabricationOrderId),
            nameof(newFinishedMoveLine.ArticleId),
            nameof(newFinishedMoveLine.QuantiteAConsommer),
            nameof(newFinishedMoveLine.UnityOfMeasureId),
            nameof(newFinishedMoveLine.EmplacementOrigineId),
            nameof(newFinishedMoveLine.EmplacementDestId),
            nameof(newFinishedMoveLine.PropagateCancel),
            nameof(newFinishedMoveLine.Name),
            nameof(newFinishedMoveLine.ProcurementGroupId));
    }


    /// <summary>
    /// Returns the product id, either the one passed in or the newly inserted one. The head name is
    /// required and must match a loaded head. The complex name is optional. Optional numeric ids
    /// are sent only when positive, so on update an omitted one leaves the stored value unchanged.
    /// </summary>
    public async Task<int> CreateOrUpdateFinishedProduct(int? productId, string name, int categoryId, int conicityId, int? gaufrageId,
        int centilisationId, string head, int cuttingId, int? customerId, int height, string sharePoint, bool saleOk, bool purchaseOk, string complex,
        int? mentionFiscaleId, bool crd, string BATNumber, string? defaultCode = null, int? xCreateApi = default)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        // Both sides are lowercased and trimmed, so " Vis " matches "vis". When no head matches,
        // the method throws before anything is written.
        var studioHead = _studioHead.FirstOrDefault(c => c.DisplayName?.ToLower().Trim() == head?.ToLower().Trim())
                    ?? throw new ArgumentException("head not found");
        // This lookup yields null when the name is unknown or null. ComplexeId then becomes -1 and
        // is not sent.
        var studioComplexe = _studioComplexes.FirstOrDefault(c => c.DisplayName?.ToLower().Trim() == complex?.ToLower().Trim());

        
        // Missing optional ids become -1, but -1 only reaches the store if that property is listed
        // below. LinkedContacts is empty when customerId is null and holds the id otherwise.
        // ClientSpecific needs a positive id: customerId 0 gives LinkedContacts [0] with
        // ClientSpecific false.
        var product = new Product()
        {
            Name = name,
            CategoryId = categoryId,
            IdDecoupe = cuttingId,
            Height = height,
            PartnerId = customerId,
            IdConicite = conicityId,
            CentilisationId = centilisationId,
            GaufrageId = gaufrageId ?? -1,
            IdTypeTete = studioHead?.Id ?? -1,
            LinkedContacts = customerId == default ? [] : [customerId.Value],
            SaleOk = saleOk,
            PurchaseOk = purchaseOk,
            Type = TypeProduct.STOCKABLE.GetOdooFieldValue(),
            Tracking = TrackingProduct.LOT.GetOdooFieldValue(),
            LienSharePoint = sharePoint,
            ComplexeId = studioComplexe?.Id ?? -1,
            MentionFiscaleId = mentionFiscaleId ?? -1,
            CrdPF = crd,
            BatNumber = BATNumber,
            ClientSpecific = customerId != default && customerId > 0,
            CreateApiId = xCreateApi ?? -1
        };

        // These properties are sent on both create and update. Optional ones are appended below
        // only when a usable value was given.
        var propsToUpdate = new List<string>()
        {
            nameof(product.Name),
            nameof(product.CategoryId),
            nameof(product.IdDecoupe),
            nameof(product.CentilisationId),
            nameof(product.IdTypeTete),
            nameof(product.PartnerId),
            nameof(product.IdConicite),
            nameof(product.Height),
            nameof(product.LinkedContacts),
            nameof(product.SaleOk),
            nameof(product.PurchaseOk),
            nameof(product.Type),
            nameof(product.Tracking),
            nameof(product.LienSharePoint),
            nameof(product.CrdPF),
            nameof(product.BatNumber),
            nameof(product.ClientSpecific),
        };
        
        // When present, the default code is written on the product here and copied to its template
        // after the save.
        if (defaultCode != null)
        {
            product.DefaultCode = defaultCode;
            propsToUpdate.Add(nameof(product.DefaultCode));
        }

        // A null or non-positive gaufrageId leaves GaufrageId out of the write. For example,
        // gaufrageId 0 keeps the existing value on update.
        if (gaufrageId != default && gaufrageId > 0)
        {
            propsToUpdate.Add(nameof(product.GaufrageId));
        }
        
        // The complex id is sent only when a complex name matched a loaded entry.
        if (studioComplexe != default)
        {
            propsToUpdate.Add(nameof(product.ComplexeId));
        }
        
        if (mentionFiscaleId != default && mentionFiscaleId > 0)
        {
            propsToUpdate.Add(nameof(product.MentionFiscaleId));
        }
        
        if (xCreateApi != default && xCreateApi > 0)
        {
            propsToUpdate.Add(nameof(product.CreateApiId));
        }

        int returnedId = -1;

        // With an id this is an update, and a false result throws. Without an id the product is
        // inserted with AddWithoutGet, which returns only the new id.
        if (productId.HasValue)
        {
            product.Id = productId.Value;
            var isUpdated = await dao.Update(product, propsToUpdate.ToArray());
            if (isUpdated)
            {
                returnedId = product.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }
        else
        {
            returnedId = await dao.AddWithoutGet(product, propsToUpdate.ToArray());
        }

        // The template id is known only after the save, so the product is read back by the
        // returned id and DefaultCode is then written to that template too.
        if (defaultCode != null)
        {
            var refreshedProduct = await dao.GetById<Product>(returnedId);
            var pt = new ProductTemplate()
            {
                Id = refreshedProduct.TemplateId,
                DefaultCode = defaultCode
            };

            await dao.Update(pt, nameof(pt.DefaultCode));
        }
        
        return returnedId;
    }

    /// <summary>
    /// Same create-or-update flow as the finished product, for a half product with step, laize and
    /// a generic flag. The unit defaults to "m²" and sets both the purchase and the stock unit.
    /// Returns the product id.
    /// </summary>
    public async Task<int> CreateOrUpdateHalfProduct(int? productId, string name, int categoryId,
        int? customerId, bool saleOk, bool purchaseOk, int step, int laize, bool isGeneric, string unity = null,
        string? defaultCode = null)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "m²";
        }

        // This is an exact, case-sensitive match, unlike the trimmed and lowercased head lookup.
        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }
        
        // No sentinel handling here: PartnerId is sent even when customerId is null.
        var product = new Product()
        {
            Name = name,
            CategoryId = categoryId,
            PartnerId = customerId,
            LinkedContacts = customerId == default ? [] : [customerId.Value],
            SaleOk = saleOk,
            PurchaseOk = purchaseOk,
            Type = TypeProduct.STOCKABLE.GetOdooFieldValue(),
            Tracking = TrackingProduct.LOT.GetOdooFieldValue(),
            Step = step,
            LaizeSF = laize,
            UnityOfMeasureBuyId = uomToAssociate.Id,
            UnityOfMeasureId = uomToAssociate.Id,
            IsGenericHalfProduct = isGeneric
        };

        var propsToUpdate = new List<string>()
        {
            nameof(product.Name),
            nameof(product.CategoryId),
            nameof(product.PartnerId),
            nameof(product.LinkedContacts),
            nameof(product.SaleOk),
            nameof(product.PurchaseOk),
            nameof(product.Type),
            nameof(product.Tracking),
            nameof(product.UnityOfMeasureBuyId),
            nameof(product.UnityOfMeasureId),
            nameof(product.Step),
            nameof(product.LaizeSF),
            nameof(product.IsGenericHalfProduct)
        };
        
        if (defaultCode != null)
        {
            product.DefaultCode = defaultCode;
            propsToUpdate.Add(nameof(product.DefaultCode));
        }

        // productId is reused to carry the result of either branch, so it has a value by the time
        // the template step runs.
        if (productId.HasValue)
        {
            product.Id = productId.Value;
            var isUpdated = await dao.Update(product, propsToUpdate.ToArray());
            if (isUpdated)
            {
                productId = product.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }
        else
        {
            productId = await dao.AddWithoutGet(product, propsToUpdate.ToArray());
        }
        
        // The product is read back to find its template, and DefaultCode is mirrored onto it as
        // for finished products.
        if (defaultCode != null)
        {
            var refreshedProduct = await dao.GetById<Product>(productId.Value);
            var pt = new ProductTemplate()
            {
                Id = refreshedProduct.TemplateId,
                DefaultCode = defaultCode
            };

            await dao.Update(pt, nameof(pt.DefaultCode));
        }
        
        return productId.Value;
    }

    /// <summary>
    /// Creates or updates a product that cannot be sold or bought, using one unit for stock and
    /// purchase; the unit defaults to "m²". On update it returns the locally built object, holding
    /// only the fields set here plus Id. On create it returns the entity that dao.Add gives back.
    /// </summary>
    public async Task<Product> CreateOrUpdateRIM(int? productId, string name, int categoryId, string? unity = null)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "m²";
        }

        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }
        
        var product = new Product()
        {
            Name = name,
            CategoryId = categoryId,
            UnityOfMeasureId = uomToAssociate.Id,
            UnityOfMeasureBuyId = uomToAssociate.Id,
            SaleOk = false,
            PurchaseOk = false
        };

        var propsToUpdate = new List<string>()
        {
            nameof(product.Name),
            nameof(product.CategoryId),
            nameof(product.UnityOfMeasureId),
            nameof(product.UnityOfMeasureBuyId),
            nameof(product.SaleOk),
            nameof(product.PurchaseOk),
        };

        if (productId.HasValue)
        {
            product.Id = productId.Value;
            var isUpdated = await dao.Update(product, propsToUpdate.ToArray());
            if (isUpdated)
            {
                return product;
            }
            else
            {
                throw new Exception("update error");
            }
        }

        return await dao.Add(product, propsToUpdate.ToArray());
    }


    /// <summary>
    /// Returns the id of the product variant of productId's template that carries varianteValue,
    /// creating the attribute, value and attribute line when needed. Returns -1 when no product
    /// matches. This DAO is not given the InitContext context at this point.
    /// </summary>
    public async Task<int> CreateOrGetVariante(int productId, string varianteValue, string caracteristicName)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config);
        
        var product = await dao.GetById<Product>(productId);
        var templateId = product.TemplateId;
        var templateCondition =
            new OdooCondition<ProductVarianteValue>(p => p.TemplateId, OdooOperator.EQUAL, templateId);
        IEnumerable<ProductVarianteValue> templateVarianteValues = await dao.GetByCondition(templateCondition);

        // If the template already has a variant value with this exact name, it is used directly
        // and the creation branch is skipped.
        var productVarianteValue =
            templateVarianteValues.FirstOrDefault(v => v.Name == varianteValue);

        if (productVarianteValue == null)
        {
            // The line of the template's first variant value is taken as the template's attribute
            // line. -1 means the template has no variant values yet, so a new line must be
            // created.
            var lineId = templateVarianteValues.FirstOrDefault()?.LineId ?? -1;
            var productAttributeId = -1;
            ProductAttributeValue value;
            if (lineId < 0)
            {
                // The attribute is searched with LIKE on caracteristicName and the first result is
                // taken; a new one is created only if nothing is returned.
                var attributeCondition =
                    new OdooCondition<ProductAttribute>(p => p.Name, OdooOperator.LIKE, caracteristicName);
                IEnumerable<ProductAttribute> productAttributes = await dao.GetByCondition(attributeCondition);
                var productAttribute = productAttributes.FirstOrDefault();
                
                if (productAttribute == null)
                {
                    productAttribute = new ProductAttribute()
                    {
                        Name = caracteristicName
                    };

                    // CreateVariant is sent with whatever value the new attribute holds by
                    // default.
                    productAttribute = await dao.Add(productAttribute, 
                        nameof(productAttribute.Name), 
                        nameof(productAttribute.CreateVariant));
                }
                
                productAttributeId = productAttribute.Id;
                
                var valueAttributeCondition =
                    new OdooCondition<ProductAttributeValue>(p => p.AttributeId, OdooOperator.EQUAL, productAttributeId);
                IEnumerable<ProductAttributeValue> productAttributeValues =
                    await dao.GetByCondition(valueAttributeCondition);
                // Values are matched by exact name within the attribute. A missing value is
                // created under that attribute.
                value = productAttributeValues.FirstOrDefault(v => v.Name == varianteValue);
                if (value == null)
                {
                    value = new ProductAttributeValue()
                    {
                        Name = varianteValue,
                        AttributeId = productAttributeId
                    };

                    value = await dao.Add(value, 
                        nameof(value.Name), 
                        nameof(value.AttributeId));
                }

                // The new line links the attribute to the template with this single value.
                ProductAttributeLine line = new ProductAttributeLine()
                {
                    AttributeId = productAttribute.Id,
                    TemplateId = templateId,
                    valueIds = new List<int>()
                    {
                        value.Id
                    }.ToArray()
                };

                line = await dao.Add(line, 
                    nameof(line.AttributeId), 
                    nameof(line.TemplateId), 
                    nameof(line.valueIds));
                lineId = line.Id;
            }
            else
            {
                // Existing-line branch: the attribute is taken from the template's current line
                // rather than from caracteristicName.
                var line = await dao.GetById<ProductAttributeLine>(lineId);

                productAttributeId = line.AttributeId;
                var productAttributeValueCondition =
                    new OdooCondition<ProductAttributeValue>(p => p.AttributeId, OdooOperator.EQUAL,
                        productAttributeId);
                IEnumerable<ProductAttributeValue> productAttributeValues =
                    await dao.GetByCondition(productAttributeValueCondition);
                value = productAttributeValues.FirstOrDefault(v => v.Name == varianteValue);

                if (value == null)
                {
                    value = new ProductAttributeValue()
                    {
                        Name = varianteValue,
                        AttributeId = productAttributeId
                    };

                    value = await dao.Add(value, 
                        nameof(value.Name), 
                        nameof(value.AttributeId));
                }
                
                // The HashSet drops duplicates, so adding a value the line already has keeps it
                // unchanged. For example, [3, 5] plus 5 stays [3, 5].
                var valueIds = line.valueIds.ToHashSet();
                valueIds.Add(value.Id);
                line.valueIds = valueIds.ToArray();
                await dao.Update(line, nameof(line.valueIds));
            }
            
            // The template's variant values are queried again, this time restricted to the chosen
            // value id, to get the variant value row for it.
            templateVarianteValues = await dao.GetByCondition<ProductVarianteValue>(templateCondition,
                new OdooCondition<ProductVarianteValue>(p => p.ValueId, OdooOperator.EQUAL, value.Id));
            productVarianteValue = templateVarianteValues.FirstOrDefault();
        }
        
        // A new, empty context replaces the previous one, so the reads below run through a context
        // that holds none of the records loaded above.
        dao.Context = new OdooDataContext();

        var templateProductCondition = new OdooCondition<Product>(p => p.TemplateId, OdooOperator.EQUAL, templateId);
        await dao.GetById<ProductTemplate>(templateId);
        
        var properVariantesProducts = await dao.GetByCondition(templateProductCondition);
        // A product with no VarianteValueIds is accepted as a match, as is one whose list contains
        // the variant value id.
        var varianteProduct = properVariantesProducts
            ?.FirstOrDefault(p => 
                p.VarianteValueIds == null 
                || p.VarianteValueIds.Contains(productVarianteValue.Id));

        return varianteProduct?.Id ?? -1;
    }

    /// <summary>
    /// Creates or updates a nomenclature for the product's template and returns its id. The unit
    /// has no default here: a null or unknown name throws. The variant id is always set on the
    /// entity but is sent only when isVariante is true.
    /// </summary>
    public async Task<int> CreateOrUpdateNomenclature(int? nomenclatureId, int productId, string unity, double quantity,
        bool isVariante, int? xCreateApi = default, NomenclatureType type = NomenclatureType.NORMAL)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        
        var foundUom = _uoms.FirstOrDefault(u => u.Name == unity);

        if (foundUom == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }
        
        var condition = new OdooCondition<Product>(p => p.Id, OdooOperator.EQUAL, productId);
        // The product is loaded by an id condition only to obtain its template id.
        var product = (await dao.GetByCondition(condition)).FirstOrDefault();


        var nomenclature = new Nomenclature()
        {
            TemplateId = product.TemplateId,
            Quantity = quantity,
            UnityOfMeasureId = foundUom.Id,
            VarianteId = productId,
        };

        var propsToUpdate = new List<string>()
        {
            nameof(nomenclature.TemplateId),
            nameof(nomenclature.Quantity),
            nameof(nomenclature.UnityOfMeasureId)
        };

        // CreateApiId is sent only for a positive value; null and 0 are skipped.
        if (xCreateApi != default && xCreateApi > 0)
        {
            nomenclature.CreateApiId = xCreateApi.Value;
            propsToUpdate.Add(nameof(nomenclature.CreateApiId));
        }

        // PHANTOM sends the type value "phantom". NORMAL leaves the type out of the write.
        if (type == NomenclatureType.PHANTOM)
        {
            nomenclature.TypeNomenclature = "phantom";
            propsToUpdate.Add(nameof(nomenclature.TypeNomenclature));
        }

        if (isVariante)
        {
            propsToUpdate.Add(nameof(nomenclature.VarianteId));
        }
        
        

        if (nomenclatureId.HasValue)
        {
            nomenclature.Id = nomenclatureId.Value;
            var isUpdated = await dao.Update(nomenclature, propsToUpdate.ToArray());
            if (isUpdated)
            {
                return nomenclature.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }

        return await dao.AddWithoutGet(nomenclature, propsToUpdate.ToArray());
    }

    /// <summary>
    /// Creates or updates a nomenclature line and returns its id. The unit defaults to "Unités".
    /// toolId becomes -1 when null and is sent only when positive.
    /// </summary>
    public async Task<int> CreateOrUpdateNomenclatureLine(int? nomenclatureLineId, int nomenclatureId, int componentId,
        string unity, double step, double width, double quantity, int? toolId)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "Unités";
        }
        
        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }

        var nomenclatureLine = new NomenclatureLine()
        {
            NomenclatureId = nomenclatureId,
            ComponentId = componentId,
            Pas = step,
            Laize = width,
            OutillageId = toolId ?? -1,
            Quantity = quantity,
            UnityOfMeasureId = uomToAssociate.Id
        };

        var propsToUpdate = new List<string>()
        {
            nameof(nomenclatureLine.NomenclatureId),
            nameof(nomenclatureLine.ComponentId),
            nameof(nomenclatureLine.Pas),
            nameof(nomenclatureLine.Laize),
            nameof(nomenclatureLine.Quantity),
            nameof(nomenclatureLine.UnityOfMeasureId)
        };

        if (toolId != default && toolId > 0)
        {
            propsToUpdate.Add(nameof(nomenclatureLine.OutillageId));
        }

        if (nomenclatureLineId.HasValue)
        {
            nomenclatureLine.Id = nomenclatureLineId.Value;
            var isUpdated = await dao.Update(nomenclatureLine, propsToUpdate.ToArray());
            if (isUpdated)
            {
                return nomenclatureLine.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }

        return await dao.AddWithoutGet(nomenclatureLine, propsToUpdate.ToArray());
    }

    /// <summary>
    /// Creates or updates an operation on a nomenclature and returns its id. CalculDuree is listed
    /// for writing but not set here, so its default value is sent.
    /// </summary>
    public async Task<int> CreateOrUpdateOperation(int? operationId, int nomenclatureId, string name, int seq,
        int workcenterId, int[] toolIds, double defaultDuration, double preparationDuration, int cadence)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        var routingWorkcenter = new RoutingWorkcenter()
        {
            Name = name,
            Sequence = seq,
            WorkcenterId = workcenterId,
            NomenclatureId = nomenclatureId,
            Duree = defaultDuration,
            TempsPreparation = preparationDuration,
            Cadence = cadence
        };
        
        var propsToUpdate = new List<string>()
        {
            nameof(routingWorkcenter.Name),
            nameof(routingWorkcenter.Sequence),
            nameof(routingWorkcenter.WorkcenterId),
            nameof(routingWorkcenter.NomenclatureId),
            nameof(routingWorkcenter.Duree),
            nameof(routingWorkcenter.CalculDuree),
            nameof(routingWorkcenter.TempsPreparation),
            nameof(routingWorkcenter.Cadence)
        };

        if (operationId.HasValue)
        {
            routingWorkcenter.Id = operationId.Value;
            var isUpdated = await dao.Update(routingWorkcenter, propsToUpdate.ToArray());
            if (isUpdated)
            {
                return routingWorkcenter.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }

        return await dao.AddWithoutGet(routingWorkcenter, propsToUpdate.ToArray());
    }

    /// <summary>
    /// Creates or updates a fabrication order and returns its id. The unit defaults to "Unités".
    /// Optional locations, order line and API marker are sent only when supplied, with the API
    /// marker also needing a positive value. Only the create path also inserts the finished-product
    /// move; an update leaves moves untouched.
    /// </summary>
    public async Task<int> CreateOrUpdateOrderFabrication(int? fabricationOrderId, int productId,
        int? nomenclatureId, double qty, string unity,
        DateTime planned, int? composantLocationId = default, int? finishedProductsLocationId = default,
        int? productionLocationId = default,
        int? ligneDeBonsDeCommandeId = default,
        int? xCreateApi = default)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "Unités";
        }

        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }

        var fabricationOrder = new FabricationOrder()
        {
            ArticleId = productId,
            NomenclatureId = nomenclatureId ?? -1,
            UnityOfMeasureId = uomToAssociate.Id,
            QuantityToProduce = qty,
            PlannedDate = planned
        };

        var propsToUpdate = new List<string>()
        {
            nameof(fabricationOrder.ArticleId),
            nameof(fabricationOrder.UnityOfMeasureId),
            nameof(fabricationOrder.QuantityToProduce),
            nameof(fabricationOrder.PlannedDate)
        };

        // NomenclatureId becomes -1 when null but is then not sent.
        if (nomenclatureId.HasValue)
        {
            propsToUpdate.Add(nameof(fabricationOrder.NomenclatureId));
        }

        if (composantLocationId.HasValue)
        {
            fabricationOrder.EmplacementComposantId = composantLocationId.Value;
            propsToUpdate.Add(nameof(fabricationOrder.EmplacementComposantId));
        }

        if (finishedProductsLocationId.HasValue)
        {
            fabricationOrder.EmplacementFinishedProductsId = finishedProductsLocationId.Value;
            propsToUpdate.Add(nameof(fabricationOrder.EmplacementFinishedProductsId));
        }
        if (productionLocationId.HasValue)
        {
            fabricationOrder.EmplacementProductionId = productionLocationId.Value;
            propsToUpdate.Add(nameof(fabricationOrder.EmplacementProductionId));
        }

        if (ligneDeBonsDeCommandeId.HasValue)
        {
            fabricationOrder.LigneDeBonsDeCommandeId = ligneDeBonsDeCommandeId.Value;
            propsToUpdate.Add(nameof(fabricationOrder.LigneDeBonsDeCommandeId));
        }
        
        if (xCreateApi != default && xCreateApi > 0)
        {
            fabricationOrder.CreateApiId = xCreateApi.Value;
            propsToUpdate.Add(nameof(fabricationOrder.CreateApiId));
        }

        if (fabricationOrderId.HasValue)
        {
            fabricationOrder.Id = fabricationOrderId.Value;
            var isUpdated = await dao.Update(fabricationOrder, propsToUpdate.ToArray());
            if (isUpdated)
            {
                return fabricationOrder.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }

        // Add is used instead of AddWithoutGet because InsertFinishedMoveLines needs the stored
        // order's Id, locations and ProcurementGroupId.
        FabricationOrder insertedFabricationOrder = await dao.Add(fabricationOrder, propsToUpdate.ToArray());
        await InsertFinishedMoveLines(dao, insertedFabricationOrder);
        return insertedFabricationOrder.Id;
    }

    /// <summary>
    /// Creates or updates a component move for a fabrication order and returns its id. The move
    /// goes from the order's component location to its production location under the order's
    /// procurement group. These values come from the cached order, so they reflect the order as
    /// first read on this instance.
    /// </summary>
    public async Task<int> CreateOrUpdateOrderFabricationComposant(int? fabricationOrderComposantId, int? nomenclatureLineId,
        int fabricationOrderId, int productId, double qty, string unity, string name, int? warehouseId = null)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };

        var fabricationOrder = await GetFabricationOrder(dao, fabricationOrderId);
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "Unités";
        }

        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }

        var stockMove = new Move()
        {
            Name = name,
            ArticleId = productId,
            FabricationOrderId = fabricationOrderId,
            QuantiteAConsommer = qty,
            EmplacementDestId = fabricationOrder.EmplacementProductionId,
            EmplacementOrigineId = fabricationOrder.EmplacementComposantId,
            UnityOfMeasureId = uomToAssociate.Id,
            BomLineId = nomenclatureLineId,
            ProcurementGroupId = fabricationOrder.ProcurementGroupId
        };

        var propsToUpdate = new List<string>()
        {
            nameof(stockMove.Name),
            nameof(stockMove.ArticleId),
            nameof(stockMove.FabricationOrderId),
            nameof(stockMove.UnityOfMeasureId),
            nameof(stockMove.QuantiteAConsommer),
            nameof(stockMove.EmplacementDestId),
            nameof(stockMove.EmplacementOrigineId),
            nameof(stockMove.PropagateCancel),
            nameof(stockMove.ProcurementGroupId)
        };

        // BomLineId is sent only when a nomenclature line id is given, and the warehouse only when
        // it is positive.
        if (nomenclatureLineId.HasValue)
        {
            propsToUpdate.Add(nameof(stockMove.BomLineId));
        }

        if (warehouseId.HasValue && warehouseId > 0)
        {
            stockMove.WarehouseId = warehouseId.Value;
            propsToUpdate.Add(nameof(stockMove.WarehouseId));
        }

        var returnedId = -1;
        if (fabricationOrderComposantId.HasValue)
        {
            stockMove.Id = fabricationOrderComposantId.Value;
            var isUpdated = await dao.Update(stockMove, propsToUpdate.ToArray());
            if (isUpdated)
            {
                returnedId = stockMove.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }
        else
        {
            // Insert path returns the new id straight away, so returnedId is used only by the
            // update path.
            return await dao.AddWithoutGet(stockMove, propsToUpdate.ToArray());
        }

        return returnedId; 
    }
    
    
    /// <summary>
    /// Reads a fabrication order from the store on the first request for its id and serves the
    /// stored copy afterwards.
    /// </summary>
    private async Task<FabricationOrder> GetFabricationOrder(IOdooEntityDao dao, int fabricationOrderId)
    {
        if(!_fabricationOrders.ContainsKey(fabricationOrderId))
        {
            _fabricationOrders[fabricationOrderId] = await dao.GetById<FabricationOrder>(fabricationOrderId);
        }

        return _fabricationOrders[fabricationOrderId];
    }

    /// <summary>
    /// Creates or updates a work order and returns its id. The unit defaults to "Unités".
    /// FabricationOrderId is added to the written properties only on create, so an update never
    /// changes the order a work order belongs to. PlannedDate is sent even when null.
    /// </summary>
    public async Task<int> CreateOrUpdateWorkOrder(int? workOrderId, int fabricationOrderId, string name, int productId, int seq,
        int workcenterId, double defaultDuration, DateTime? planned, string unity = "")
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        if (string.IsNullOrWhiteSpace(unity))
        {
            unity = "Unités";
        }
        
        var uomToAssociate = _uoms.FirstOrDefault(u => u.Name == unity);

        if (uomToAssociate == null)
        {
            throw new KeyNotFoundException($"Unity of measure {unity} was not found");
        }
        
        var workorder = new Workorder()
        {
            Name = name,
            FabricationOrderId = fabricationOrderId,
            WorkcenterId = workcenterId,
            Duration = defaultDuration,
            ArticleId = productId,
            UnityOfMeasureId = uomToAssociate.Id,
            PlannedDate = planned
        };

        var propsToUpdate = new List<string>()
        {
            nameof(workorder.Name),
            nameof(workorder.Duration),
            nameof(workorder.ArticleId),
            nameof(workorder.WorkcenterId),
            nameof(workorder.UnityOfMeasureId),
            nameof(workorder.PlannedDate),
        };
        
        var returnedId = -1;
        
        if (workOrderId.HasValue)
        {
            workorder.Id = workOrderId.Value;
            var isUpdated = await dao.Update(workorder, propsToUpdate.ToArray());
            if (isUpdated)
            {
                returnedId = workorder.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }
        else
        {
            propsToUpdate.Add(nameof(workorder.FabricationOrderId));
            return await dao.AddWithoutGet(workorder, propsToUpdate.ToArray());
        }

        return returnedId;
    }

    /// <summary>
    /// Creates or updates a move line for an existing stock move and returns its id. The article
    /// and unit are copied from the move, which is read first. Owner is sent only when given. On
    /// update the line id travels inside moveLine itself; on create it is -1 and the insert returns
    /// the real id.
    /// </summary>
    public async Task<int> CreateOrUpdateStockMoveLine(int stockMoveId, int? moveLineId, int fromLocationId, int toLocationId,
        int? groupId, int? ownerId, double reservedQuantity, double consumedQuantity)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        
        var stockMove = await dao.GetById<Move>(stockMoveId);

        var moveLine = new MoveLine()
        {
            Id = moveLineId ?? -1,
            ArticleId = stockMove.ArticleId,
            DeId = fromLocationId,
            VersId = toLocationId,
            DoneQantity = consumedQuantity,
            ReservedQuantity =  reservedQuantity,
            MoveId = stockMoveId,
            UnityOfMeasureId = stockMove.UnityOfMeasureId,
            OwnerId = ownerId ?? -1
        };
        
        var propsToUpdate = new List<string>()
        {
            nameof(moveLine.MoveId),
            nameof(moveLine.ArticleId),
            nameof(moveLine.DoneQantity),
            nameof(moveLine.ReservedQuantity),
            nameof(moveLine.DeId),
            nameof(moveLine.VersId),
            nameof(moveLine.UnityOfMeasureId),
        };

        if (ownerId.HasValue)
        {
            propsToUpdate.Add(nameof(moveLine.OwnerId));
        }

        var returnedId = -1;
        
        if (moveLineId.HasValue)
        {
            var isUpdated = await dao.Update(moveLine, propsToUpdate.ToArray());
            if (isUpdated)
            {
                returnedId = moveLine.Id;
            }
            else
            {
                throw new Exception("update error");
            }
        }
        else
        {
            return await dao.AddWithoutGet(moveLine, propsToUpdate.ToArray());
        }

        return returnedId;
    }

    /// <summary>
    /// Sets the fabrication order's procurement group on each of its moves that has a different
    /// one. It covers the finished move, linked through ProductionFabricationOrderId, and the
    /// component moves, linked through FabricationOrderId. The order comes through the cache, so an
    /// order already read on this instance supplies its group as first read.
    /// </summary>
    public async Task FixFabricationOrderProcurmentId(int fabricationOrderId)
    {
        var dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext()
        };
        var fabricationOrder = await GetFabricationOrder(dao, fabricationOrderId);
        var procurementGroupId = fabricationOrder.ProcurementGroupId;

        var finishedMoveLines = await dao.GetByCondition(new OdooCondition<Move>
        (
            m => m.ProductionFabricationOrderId,
            OdooOperator.EQUAL,
            fabricationOrderId)
        );
        
        var componentsMoveLines = await dao.GetByCondition(new OdooCondition<Move>
        (
            m => m.FabricationOrderId,
            OdooOperator.EQUAL,
            fabricationOrderId)
        );

        // Both query results are merged into one list so a single pass covers finished and
        // component moves.
        var allExistingMoveLines = new List<Move>();
        allExistingMoveLines.AddRange(finishedMoveLines);
        allExistingMoveLines.AddRange(componentsMoveLines);
        
        IEnumerable<Move> misconfiguredMoveLines = allExistingMoveLines.AsReadOnly();
        
        // Only mismatching moves are written. For example, with an order group of 12 and moves
        // holding 12, 7 and null, two updates are sent.
        foreach (var misconfiguredMove in misconfiguredMoveLines.Where(m => m.ProcurementGroupId != procurementGroupId))
        {
            misconfiguredMove.ProcurementGroupId = procurementGroupId;
            await dao.Update(misconfiguredMove, nameof(misconfiguredMove.ProcurementGroupId));
        }
    }
}
