/*
 * Exposes the property names of ClaimExcelModel as string constants, grouped under PropertyNames.
 * Each value comes from nameof, so it is the bare member name. A rename in ClaimExcelModel carries
 * over here, and a property removed there stops the build. Because the values are const, they can
 * serve as switch case labels and attribute arguments.
 */
namespace JalriTo;

/// <summary>
/// Property names of ClaimExcelModel, raised with its change notifications.
/// </summary>
public static class ClaimExcelModelMetadata
{
    /// <summary>
    /// Nested, so callers write ClaimExcelModelMetadata.PropertyNames.X; the class holds nothing
    /// but constants.
    /// </summary>
    public static class PropertyNames
    {
        /// <summary>
        /// nameof drops the type qualifier: nameof(ClaimExcelModel.Npp) is the string "Npp", and
        /// every constant below follows the same rule.
        /// </summary>
        public const string Npp = nameof(ClaimExcelModel.Npp);
        public const string DocClaimId = nameof(ClaimExcelModel.DocClaimId);
        /// <summary>
        /// Several plain names have a partner with a Found suffix, as Client with ClientFound, Ogrn
        /// with OgrnFound and Address with AddressFound; ClientDocumentFound has no plain partner
        /// in this list.
        /// </summary>
        public const string Client = nameof(ClaimExcelModel.Client);
        public const string ClientFound = nameof(ClaimExcelModel.ClientFound);
        public const string ClientDocumentFound = nameof(ClaimExcelModel.ClientDocumentFound);
        public const string Passport = nameof(ClaimExcelModel.Passport);
        public const string PassportIssued = nameof(ClaimExcelModel.PassportIssued);
        public const string Ogrn = nameof(ClaimExcelModel.Ogrn);
        public const string Phone = nameof(ClaimExcelModel.Phone);
        public const string Email = nameof(ClaimExcelModel.Email);
        public const string OgrnFound = nameof(ClaimExcelModel.OgrnFound);
        public const string Address = nameof(ClaimExcelModel.Address);
        public const string AddressFound = nameof(ClaimExcelModel.AddressFound);
        public const string Inn = nameof(ClaimExcelModel.Inn);
        public const string Snils = nameof(ClaimExcelModel.Snils);
        /// <summary>
        /// Brand, Model and BodyType go with BrandIdFound, ModelIdFound and BodyKindIdFound, whose
        /// names add Id or use another stem instead of a bare Found suffix.
        /// </summary>
        public const string Brand = nameof(ClaimExcelModel.Brand);
        public const string Model = nameof(ClaimExcelModel.Model);
        public const string Vin = nameof(ClaimExcelModel.Vin);
        public const string BodyType = nameof(ClaimExcelModel.BodyType);
        public const string BrandIdFound = nameof(ClaimExcelModel.BrandIdFound);
        public const string ModelIdFound = nameof(ClaimExcelModel.ModelIdFound);
        public const string VinFound = nameof(ClaimExcelModel.VinFound);
        public const string BodyKindIdFound = nameof(ClaimExcelModel.BodyKindIdFound);
        public const string DocChecklistId = nameof(ClaimExcelModel.DocChecklistId);
        public const string ReleaseYear = nameof(ClaimExcelModel.ReleaseYear);
        public const string VehicleDescription = nameof(ClaimExcelModel.VehicleDescription);
        public const string ReleaseYearFound = nameof(ClaimExcelModel.ReleaseYearFound);
        public const string EngineIdFound = nameof(ClaimExcelModel.EngineIdFound);
        public const string EngineCapacity = nameof(ClaimExcelModel.EngineCapacity);
        public const string PowerKw = nameof(ClaimExcelModel.PowerKw);
        public const string Weight = nameof(ClaimExcelModel.Weight);
        public const string MaxWeight = nameof(ClaimExcelModel.MaxWeight);
        public const string Engine = nameof(ClaimExcelModel.Engine);
        public const string EngineCapacityFound = nameof(ClaimExcelModel.EngineCapacityFound);
        public const string PowerKwFound = nameof(ClaimExcelModel.PowerKwFound);
        public const string WeightFound = nameof(ClaimExcelModel.WeightFound);
        public const string MaxWeightFound = nameof(ClaimExcelModel.MaxWeightFound);
        /// <summary>
        /// GlonassId and GlonassModel each have their own Found partner, listed right after them.
        /// </summary>
        public const string GlonassId = nameof(ClaimExcelModel.GlonassId);
        public const string GlonassModel = nameof(ClaimExcelModel.GlonassModel);
        public const string GlonassIdFound = nameof(ClaimExcelModel.GlonassIdFound);
        public const string GlonassModelFound = nameof(ClaimExcelModel.GlonassModelFound);
        public const string Color = nameof(ClaimExcelModel.Color);
        public const string SeatsQty = nameof(ClaimExcelModel.SeatsQty);
        public const string DriveType = nameof(ClaimExcelModel.DriveType);
        public const string FileId = nameof(ClaimExcelModel.FileId);
        public const string RowIndex = nameof(ClaimExcelModel.RowIndex);
        /// <summary>
        /// The three blank numbers each have a Found partner, listed in the same order: BlankNo,
        /// BlankAddNo, BlankAdd2No.
        /// </summary>
        public const string BlankNo = nameof(ClaimExcelModel.BlankNo);
        public const string BlankAddNo = nameof(ClaimExcelModel.BlankAddNo);
        public const string BlankAdd2No = nameof(ClaimExcelModel.BlankAdd2No);
        public const string BlankNoFound = nameof(ClaimExcelModel.BlankNoFound);
        public const string BlankAddNoFound = nameof(ClaimExcelModel.BlankAddNoFound);
        public const string BlankAdd2NoFound = nameof(ClaimExcelModel.BlankAdd2NoFound);
        /// <summary>
        /// The Lookup names extend ModelIdFound, BodyKindIdFound and EngineIdFound by a suffix;
        /// BrandIdFound has no Lookup counterpart here.
        /// </summary>
        public const string ModelIdFoundLookup = nameof(ClaimExcelModel.ModelIdFoundLookup);
        public const string BodyKindIdFoundLookup = nameof(ClaimExcelModel.BodyKindIdFoundLookup);
        public const string EngineIdFoundLookup = nameof(ClaimExcelModel.EngineIdFoundLookup);
    }
}
