-- Velsabex schema: one table per [Table] model of JalriTo and per table named in the program's SQL.
-- Every table has Id (identity), CreatedBy and Created (filled by the server: Dommel never sends them)
-- and OptimisticLockField (the update counter). Enums are stored as their int values.

CREATE TABLE dbo.alerts (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Message NVARCHAR(MAX) NOT NULL,
    Header NVARCHAR(MAX) NOT NULL,
    Type INT NOT NULL,
    Source NVARCHAR(128) NULL,
    SourceId INT NOT NULL,
    Dated DATE NOT NULL
);

CREATE TABLE dbo.brokers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(300) NOT NULL,
    CustomerName NVARCHAR(500) NULL,
    PersonNameFull NVARCHAR(300) NULL,
    Start DATE NOT NULL
);

CREATE TABLE dbo.brokers_emails (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    BrokerId INT NOT NULL REFERENCES dbo.brokers (Id) ON DELETE CASCADE,
    Email NVARCHAR(500) NOT NULL,
    Comments NVARCHAR(500) NULL
);

CREATE TABLE dbo.brokers_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.check_docs (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(300) NOT NULL,
    Description NVARCHAR(MAX) NULL,
    Expression NVARCHAR(MAX) NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    DocType INT NOT NULL,
    Severity INT NOT NULL,
    LaboratoryId INT NULL,
    Start DATE NOT NULL,
    Expired DATE NULL,
    Sort INT NOT NULL
);

CREATE TABLE dbo.claim_tasks (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    ClaimId INT NULL,
    Kind INT NOT NULL,
    TaskStatus INT NOT NULL,
    AssigneeId INT NULL,
    Text NVARCHAR(MAX) NOT NULL,
    Resolution NVARCHAR(MAX) NULL,
    ExternalKey NVARCHAR(100) NULL
);

CREATE TABLE dbo.claims_excel (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Npp NVARCHAR(10) NULL,
    DocClaimId INT NULL,
    Client NVARCHAR(2000) NULL,
    ClientFound NVARCHAR(2000) NULL,
    ClientDocumentFound NVARCHAR(MAX) NULL,
    Passport NVARCHAR(300) NULL,
    PassportIssued NVARCHAR(2000) NULL,
    Ogrn NVARCHAR(15) NULL,
    Phone NVARCHAR(500) NULL,
    Email NVARCHAR(500) NULL,
    OgrnFound NVARCHAR(MAX) NULL,
    Address NVARCHAR(2000) NULL,
    AddressFound NVARCHAR(2000) NULL,
    Inn NVARCHAR(50) NULL,
    Snils NVARCHAR(50) NULL,
    Brand NVARCHAR(500) NULL,
    Model NVARCHAR(500) NULL,
    Vin NVARCHAR(50) NULL,
    BodyType NVARCHAR(50) NULL,
    BrandIdFound INT NULL,
    ModelIdFound INT NULL,
    VinFound NVARCHAR(MAX) NULL,
    BodyKindIdFound INT NULL,
    DocChecklistId INT NULL,
    ReleaseYear NVARCHAR(4) NULL,
    VehicleDescription NVARCHAR(2000) NULL,
    ReleaseYearFound INT NULL,
    EngineIdFound INT NULL,
    EngineCapacity NVARCHAR(20) NULL,
    PowerKw NVARCHAR(20) NULL,
    Weight NVARCHAR(20) NULL,
    MaxWeight NVARCHAR(20) NULL,
    Engine NVARCHAR(250) NULL,
    EngineCapacityFound INT NULL,
    PowerKwFound DECIMAL(18,6) NULL,
    WeightFound INT NULL,
    MaxWeightFound INT NULL,
    GlonassId NVARCHAR(500) NULL,
    GlonassModel NVARCHAR(500) NULL,
    GlonassIdFound NVARCHAR(500) NULL,
    GlonassModelFound NVARCHAR(500) NULL,
    Color NVARCHAR(100) NULL,
    SeatsQty NVARCHAR(250) NULL,
    DriveType NVARCHAR(250) NULL,
    FileId INT NOT NULL,
    RowIndex INT NOT NULL,
    BlankNo NVARCHAR(MAX) NULL,
    BlankAddNo NVARCHAR(MAX) NULL,
    BlankAdd2No NVARCHAR(MAX) NULL,
    BlankNoFound NVARCHAR(MAX) NULL,
    BlankAddNoFound NVARCHAR(MAX) NULL,
    BlankAdd2NoFound NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.claims_excel_mappings (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderKey NVARCHAR(MAX) NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    Type INT NOT NULL
);

CREATE TABLE dbo.claims_excel_mappings_items (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    ClaimExcelMappingId INT NOT NULL,
    ColumnIndex INT NOT NULL,
    RowIndex INT NOT NULL,
    HeaderName NVARCHAR(MAX) NULL,
    PropertyName NVARCHAR(128) NOT NULL
);

CREATE TABLE dbo.customers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(500) NOT NULL,
    FullName NVARCHAR(500) NULL,
    Inn NVARCHAR(12) NULL,
    Kpp NVARCHAR(9) NULL,
    Ogrn NVARCHAR(15) NULL,
    Okpo NVARCHAR(14) NULL,
    Boss NVARCHAR(300) NULL,
    BossRod NVARCHAR(300) NULL,
    BossShort NVARCHAR(300) NULL,
    BossShortRod NVARCHAR(300) NULL,
    BossPosition NVARCHAR(300) NULL,
    BossPositionRod NVARCHAR(300) NULL,
    BossBasis NVARCHAR(300) NOT NULL,
    BankName NVARCHAR(300) NULL,
    BankBik NVARCHAR(9) NULL,
    BankCA NVARCHAR(20) NULL,
    BankAccount NVARCHAR(20) NULL,
    Address NVARCHAR(500) NULL,
    Phone NVARCHAR(500) NULL,
    Fax NVARCHAR(500) NULL,
    Email NVARCHAR(500) NULL
);

CREATE TABLE dbo.doc_blanks_dispose (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderId INT NULL,
    BlankType INT NOT NULL,
    LaboratoryId INT NOT NULL,
    Dated DATE NOT NULL,
    Reason INT NOT NULL,
    ReasonText NVARCHAR(500) NULL,
    Comments NVARCHAR(500) NULL
);

CREATE TABLE dbo.doc_blanks_dispose_items (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    Value BIGINT NOT NULL
);

CREATE TABLE dbo.doc_blanks_income (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderId INT NULL,
    BlankType INT NOT NULL,
    LaboratoryId INT NOT NULL,
    Dated DATE NOT NULL,
    Comments NVARCHAR(500) NULL
);

CREATE TABLE dbo.doc_blanks_income_items (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    Value BIGINT NOT NULL
);

CREATE TABLE dbo.doc_checklists (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderId INT NULL,
    Dated DATE NOT NULL,
    LaboratoryLaneId INT NOT NULL,
    Vin NVARCHAR(50) NOT NULL,
    BrandId INT NOT NULL,
    ModelId INT NOT NULL,
    FrameId INT NULL,
    DriveType INT NULL,
    TransmissionType INT NULL,
    EngineType INT NULL,
    EngineId INT NULL,
    Comments NVARCHAR(500) NULL,
    BossId INT NULL,
    ExpertId INT NULL,
    TraineeId INT NULL,
    BrokerId INT NULL,
    CylinderArrangement INT NULL,
    EnginePlacement INT NULL,
    EngineTurbo INT NULL,
    ParkingBrake INT NULL,
    BrakeSystem INT NULL,
    MufflersCount INT NULL,
    HeadlightsType INT NULL,
    FrontTireWidth INT NULL,
    FrontTireHeight INT NULL,
    FrontTireRadius NVARCHAR(20) NULL,
    RearTireWidth INT NULL,
    RearTireHeight INT NULL,
    RearTireRadius NVARCHAR(20) NULL,
    BodyColor NVARCHAR(100) NULL,
    Mileage INT NULL,
    TirePressureFront DECIMAL(18,6) NULL,
    TirePressureRear DECIMAL(18,6) NULL,
    EngineModel NVARCHAR(200) NULL,
    EngineModelNotApplicable BIT NOT NULL DEFAULT (0),
    EngineNumber NVARCHAR(200) NULL,
    EngineNumberNotApplicable BIT NOT NULL DEFAULT (0),
    EnginePhotoTaken BIT NOT NULL DEFAULT (0),
    ExtraParams BIT NOT NULL DEFAULT (0),
    FrontPlateLower DECIMAL(18,6) NULL,
    FrontPlateUpper DECIMAL(18,6) NULL,
    RearPlateLower DECIMAL(18,6) NULL,
    RearPlateUpper DECIMAL(18,6) NULL,
    LowBeamLower DECIMAL(18,6) NULL,
    LowBeamUpper DECIMAL(18,6) NULL,
    FogFrontLower DECIMAL(18,6) NULL,
    FogFrontUpper DECIMAL(18,6) NULL,
    FrontFogLower DECIMAL(18,6) NULL,
    FrontFogUpper DECIMAL(18,6) NULL,
    StopSignalWidthDistance DECIMAL(18,6) NULL,
    StopLower DECIMAL(18,6) NULL,
    StopUpper DECIMAL(18,6) NULL,
    ExtraStop DECIMAL(18,6) NULL,
    RearFogCount DECIMAL(18,6) NULL,
    RearFogLower DECIMAL(18,6) NULL,
    RearFogUpper DECIMAL(18,6) NULL,
    OptFrontFog BIT NOT NULL DEFAULT (0),
    OptRearFog BIT NOT NULL DEFAULT (0),
    OptDrl BIT NOT NULL DEFAULT (0),
    OptHeadlightWasher BIT NOT NULL DEFAULT (0),
    OptWindDeflectors BIT NOT NULL DEFAULT (0),
    OptRunningBoards BIT NOT NULL DEFAULT (0),
    OptSunStrip BIT NOT NULL DEFAULT (0),
    OptTowbar BIT NOT NULL DEFAULT (0),
    OptWinch BIT NOT NULL DEFAULT (0),
    OptG BIT NOT NULL DEFAULT (0),
    FrontPlateLowerNotApplicable BIT NOT NULL DEFAULT (0),
    FrontPlateUpperNotApplicable BIT NOT NULL DEFAULT (0),
    RearPlateLowerNotApplicable BIT NOT NULL DEFAULT (0),
    RearPlateUpperNotApplicable BIT NOT NULL DEFAULT (0),
    LowBeamLowerNotApplicable BIT NOT NULL DEFAULT (0),
    LowBeamUpperNotApplicable BIT NOT NULL DEFAULT (0),
    FogFrontLowerNotApplicable BIT NOT NULL DEFAULT (0),
    FogFrontUpperNotApplicable BIT NOT NULL DEFAULT (0),
    FrontFogLowerNotApplicable BIT NOT NULL DEFAULT (0),
    FrontFogUpperNotApplicable BIT NOT NULL DEFAULT (0),
    StopSignalWidthDistanceNotApplicable BIT NOT NULL DEFAULT (0),
    StopLowerNotApplicable BIT NOT NULL DEFAULT (0),
    StopUpperNotApplicable BIT NOT NULL DEFAULT (0),
    ExtraStopNotApplicable BIT NOT NULL DEFAULT (0),
    RearFogCountNotApplicable BIT NOT NULL DEFAULT (0),
    RearFogLowerNotApplicable BIT NOT NULL DEFAULT (0),
    RearFogUpperNotApplicable BIT NOT NULL DEFAULT (0),
    SeatsScheme NVARCHAR(50) NULL,
    SeatsCount INT NULL
);

CREATE TABLE dbo.doc_checklists_conditions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL,
    NotApplicable BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.doc_checklists_loads (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    ChecklistId INT NOT NULL,
    GaugeId INT NOT NULL
);

CREATE TABLE dbo.doc_checklists_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL,
    NotApplicable BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.doc_claims (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderId INT NULL,
    StatusId INT NULL,
    LaboratoryId INT NOT NULL,
    [No] INT NOT NULL,
    Dated DATE NOT NULL,
    ClaimType INT NOT NULL,
    Checked BIT NOT NULL DEFAULT (0),
    BrokerId INT NULL,
    Client NVARCHAR(MAX) NOT NULL,
    ClientDocument NVARCHAR(MAX) NULL,
    ClientAddress NVARCHAR(MAX) NULL,
    ExternalKey NVARCHAR(100) NULL,
    Inn NVARCHAR(50) NULL,
    Snils NVARCHAR(50) NULL,
    Ogrn NVARCHAR(15) NULL,
    Phone NVARCHAR(500) NULL,
    Email NVARCHAR(500) NULL,
    MailFrom NVARCHAR(500) NULL,
    MailSubject NVARCHAR(1000) NULL,
    MailDated DATETIME NULL,
    BrandId INT NULL,
    ModelId INT NULL,
    FrameId INT NULL,
    EngineId INT NULL,
    CategoryId INT NULL,
    Vin NVARCHAR(50) NULL,
    VehicleDescription NVARCHAR(MAX) NULL,
    ReleaseYear INT NULL,
    EngineCapacity INT NULL,
    Power DECIMAL(18,6) NULL,
    EquipedWeight INT NULL,
    MaxWeight INT NULL,
    GlonassId NVARCHAR(300) NULL,
    GlonassModel NVARCHAR(300) NULL,
    BackSeatsCnt INT NULL,
    BlankNoId INT NULL,
    BlankAddNoId INT NULL,
    BlankAdd2NoId INT NULL,
    CheckListId INT NULL,
    Comments NVARCHAR(500) NULL,
    Color NVARCHAR(100) NULL,
    DriveType NVARCHAR(250) NULL,
    SeatsQty NVARCHAR(250) NULL
);

CREATE TABLE dbo.doc_claims_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.doc_conditions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    HeaderId INT NULL,
    LaboratoryAddressId INT NOT NULL,
    Dated DATE NOT NULL
);

CREATE TABLE dbo.doc_conditions_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.fgis_address (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL,
    LaboratoryId INT NOT NULL,
    LaboratoryAddressId INT NULL,
    UsePi BIT NOT NULL DEFAULT (0),
    UsePte BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.fgis_consumer_types (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId NVARCHAR(MAX) NULL,
    Name NVARCHAR(MAX) NULL,
    ClaimTypes NVARCHAR(MAX) NULL,
    IsIp BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.fgis_employee_functions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.fgis_employee_roles (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL,
    FgisEmployeeId INT NOT NULL,
    StaffId INT NULL,
    StaffType INT NOT NULL
);

CREATE TABLE dbo.fgis_employees (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL,
    LaboratoryId INT NOT NULL
);

CREATE TABLE dbo.fgis_equipments (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL,
    LaboratoryId INT NOT NULL,
    GaugeId INT NULL,
    InventoryNumber NVARCHAR(100) NULL,
    FactoryNumber NVARCHAR(100) NULL
);

CREATE TABLE dbo.fgis_laboratory_settings (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    UsePi BIT NOT NULL DEFAULT (0),
    UsePte BIT NOT NULL DEFAULT (0),
    FgisPhone NVARCHAR(50) NULL,
    PathToScanProtocols NVARCHAR(500) NULL,
    PiMask NVARCHAR(100) NULL,
    PteMask NVARCHAR(100) NULL
);

CREATE TABLE dbo.fgis_measures (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.fgis_norm_docs (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.fgis_protocols (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    DocClaimId INT NOT NULL,
    FgisId INT NOT NULL,
    Type INT NOT NULL
);

CREATE TABLE dbo.fgis_testing_methods (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.fgis_units (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisId INT NULL,
    Name NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.files (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Type INT NOT NULL,
    Filename NVARCHAR(500) NOT NULL,
    MimeType NVARCHAR(300) NOT NULL
);

CREATE TABLE dbo.files_sources (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Source NVARCHAR(255) NOT NULL,
    SourceId INT NOT NULL,
    FileId INT NOT NULL,
    ClientPhotoId NVARCHAR(128) NULL
);

CREATE TABLE dbo.gauges (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Tag NVARCHAR(300) NOT NULL,
    InvNo NVARCHAR(300) NULL,
    FactoryNo NVARCHAR(300) NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    HasChecks BIT NOT NULL DEFAULT (0),
    GaugeCategory INT NOT NULL,
    MeasurementRange NVARCHAR(MAX) NULL,
    AccuracyClass NVARCHAR(MAX) NULL,
    Purpose NVARCHAR(MAX) NULL,
    GaugeName NVARCHAR(MAX) NOT NULL,
    Sort INT NOT NULL,
    IsLoad BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.gauges_applicable (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GaugeId INT NOT NULL,
    EngineTypes NVARCHAR(100) NULL,
    DateBegin DATE NOT NULL,
    DateEnd DATE NULL
);

CREATE TABLE dbo.gauges_checks (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GaugeId INT NOT NULL,
    Document NVARCHAR(MAX) NOT NULL,
    Start DATE NOT NULL,
    Expired DATE NOT NULL,
    Delimeter INT NOT NULL,
    Format INT NOT NULL
);

CREATE TABLE dbo.gauges_lanes (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GaugeId INT NOT NULL,
    LaboratoryLaneId INT NOT NULL
);

CREATE TABLE dbo.gl_headers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    SourceName NVARCHAR(MAX) NOT NULL,
    SourceId INT NOT NULL
);

CREATE TABLE dbo.gl_blanks (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    Dated DATE NOT NULL,
    [No] BIGINT NOT NULL,
    GlHeaderId INT NOT NULL,
    CONSTRAINT gl_blanks_headers_fk FOREIGN KEY (GlHeaderId) REFERENCES dbo.gl_headers (Id) ON DELETE CASCADE
);

CREATE TABLE dbo.gl_blanks_add (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    Dated DATE NOT NULL,
    [No] BIGINT NOT NULL,
    GlHeaderId INT NOT NULL,
    CONSTRAINT gl_blanks_add_headers_fk FOREIGN KEY (GlHeaderId) REFERENCES dbo.gl_headers (Id) ON DELETE CASCADE
);

CREATE TABLE dbo.gl_blanks_disposed (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Reason INT NOT NULL,
    ReasonText NVARCHAR(500) NULL,
    GlBlankId INT NOT NULL,
    Dated DATE NOT NULL,
    GlHeaderId INT NOT NULL,
    CONSTRAINT gl_blanks_disposed_headers_fk FOREIGN KEY (GlHeaderId) REFERENCES dbo.gl_headers (Id) ON DELETE CASCADE,
    CONSTRAINT gl_blanks_disposed_blanks_fk FOREIGN KEY (GlBlankId) REFERENCES dbo.gl_blanks (Id)
);

CREATE TABLE dbo.gl_blanks_add_disposed (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Reason INT NOT NULL,
    ReasonText NVARCHAR(500) NULL,
    GlBlankId INT NOT NULL,
    Dated DATE NOT NULL,
    GlHeaderId INT NOT NULL,
    CONSTRAINT gl_blanks_add_disposed_headers_fk FOREIGN KEY (GlHeaderId) REFERENCES dbo.gl_headers (Id) ON DELETE CASCADE,
    CONSTRAINT gl_blanks_add_disposed_blanks_fk FOREIGN KEY (GlBlankId) REFERENCES dbo.gl_blanks_add (Id)
);

CREATE TABLE dbo.gost_clauses (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GostId INT NOT NULL,
    Code NVARCHAR(300) NOT NULL,
    Sort INT NOT NULL
);

CREATE TABLE dbo.gosts (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Code NVARCHAR(100) NOT NULL,
    Name NVARCHAR(500) NULL,
    Sort INT NOT NULL,
    Start DATE NOT NULL,
    Expired DATE NULL,
    IsActive BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.gosts_indicator_values (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    TestIndicatorId INT NOT NULL,
    Sort INT NOT NULL,
    Label NVARCHAR(500) NULL,
    ParameterId INT NOT NULL
);

CREATE TABLE dbo.gosts_indicators (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GostClauseId INT NOT NULL,
    ConclusionId INT NULL,
    Sort INT NOT NULL,
    Characteristic NVARCHAR(MAX) NOT NULL,
    Unit NVARCHAR(100) NULL,
    Requirement NVARCHAR(MAX) NULL,
    DecisionCriterion NVARCHAR(MAX) NULL,
    ResultTemplate NVARCHAR(MAX) NULL,
    IsComposite BIT NOT NULL DEFAULT (0),
    ConclusionGroupBreak BIT NOT NULL DEFAULT (0),
    SlotsHeader NVARCHAR(1000) NULL,
    Documents INT NOT NULL,
    Start DATE NOT NULL,
    Expired DATE NULL,
    IsActive BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.gosts_indicators_applicable (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    IndicatorId INT NOT NULL,
    EngineTypes NVARCHAR(100) NULL,
    DateBegin DATE NOT NULL,
    DateEnd DATE NULL
);

CREATE TABLE dbo.inspection_photo_transfers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    InspectionId INT NOT NULL,
    InspectionFileId INT NOT NULL,
    ChecklistId INT NOT NULL,
    CopyFileId INT NOT NULL
);

CREATE TABLE dbo.inspections (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    Vin NVARCHAR(50) NOT NULL,
    ExternalKey NVARCHAR(100) NULL
);

CREATE TABLE dbo.laboratories (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(500) NOT NULL,
    CustomerId INT NOT NULL,
    FullName NVARCHAR(500) NULL,
    LicenseNo NVARCHAR(200) NULL,
    Phone NVARCHAR(500) NULL,
    Email NVARCHAR(500) NULL
);

CREATE TABLE dbo.laboratories_address (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    Address1 NVARCHAR(MAX) NOT NULL,
    Address2 NVARCHAR(MAX) NULL,
    Address3 NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.laboratories_brokers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    BrokerId INT NOT NULL
);

CREATE TABLE dbo.laboratory_lanes (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryAddressId INT NOT NULL,
    Name NVARCHAR(300) NOT NULL
);

CREATE TABLE dbo.laboratory_scope (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    IndicatorId INT NOT NULL,
    DateBegin DATE NOT NULL,
    DateEnd DATE NULL
);

CREATE TABLE dbo.logs (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Operation INT NOT NULL,
    Source NVARCHAR(128) NOT NULL,
    SourceId INT NOT NULL,
    Data NVARCHAR(MAX) NULL,
    CreatedIndex DATE NULL DEFAULT (CAST(GETDATE() AS DATE))
);

CREATE TABLE dbo.map_measures (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    IndicatorId INT NULL,
    LaboratoryAddressId INT NOT NULL,
    ProtocolType INT NOT NULL,
    StartDate DATE NOT NULL,
    EndDate DATE NULL,
    ClaimTypes NVARCHAR(MAX) NULL,
    Value NVARCHAR(MAX) NULL,
    FgisMeasureId INT NULL,
    HasCustomMeasure BIT NOT NULL DEFAULT (0),
    CustomMeasure NVARCHAR(MAX) NULL,
    FgisUnitId INT NULL,
    HasCustomMark BIT NOT NULL DEFAULT (0),
    CustomMark NVARCHAR(MAX) NULL,
    FgisNormDocId INT NULL,
    HasCustomNormDoc BIT NOT NULL DEFAULT (0),
    CustomNormDoc NVARCHAR(MAX) NULL,
    FgisMethodikId INT NULL,
    HasCustomMethodik BIT NOT NULL DEFAULT (0),
    CustomMethodik NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.map_norm_docs (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    FgisNormDocId INT NOT NULL,
    LaboratoryId INT NOT NULL
);

CREATE TABLE dbo.map_staff_type_fgis_functions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    StaffType INT NOT NULL,
    FgisEmployeeFunctionId INT NOT NULL
);

CREATE TABLE dbo.parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Usage INT NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    Start DATE NOT NULL,
    Expired DATE NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    Tag NVARCHAR(300) NOT NULL,
    Source INT NOT NULL,
    Type INT NOT NULL,
    Fraction INT NOT NULL,
    OutputFormat INT NOT NULL,
    DelimeterType INT NOT NULL,
    Multiline BIT NOT NULL DEFAULT (0),
    RangeFrom DECIMAL(18,6) NULL,
    RangeTo DECIMAL(18,6) NULL,
    Delta DECIMAL(18,6) NULL,
    Step DECIMAL(18,6) NULL,
    ParameterView INT NOT NULL,
    NoHistory BIT NOT NULL DEFAULT (0),
    HistoryOptionPath NVARCHAR(256) NULL,
    Path NVARCHAR(MAX) NULL,
    ShowValueWhenSet NVARCHAR(MAX) NULL,
    ShowFallbackWhenSet NVARCHAR(MAX) NULL,
    FallbackText NVARCHAR(200) NULL,
    SecondPath NVARCHAR(MAX) NULL,
    Sort INT NOT NULL,
    DefaultValue NVARCHAR(MAX) NULL,
    Expression NVARCHAR(MAX) NULL
);
CREATE UNIQUE INDEX UQ_parameters_Tag ON dbo.parameters (Tag);

CREATE TABLE dbo.parameters_combo_values (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    ParameterId INT NOT NULL,
    Name NVARCHAR(1000) NULL,
    Sort INT NOT NULL,
    IsArchive BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.select_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    ReportSort INT NOT NULL,
    ReportName NVARCHAR(50) NOT NULL,
    ParameterId INT NOT NULL
);

CREATE TABLE dbo.sign_certificates (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    OwnerName NVARCHAR(250) NOT NULL,
    ValidFrom DATETIME NOT NULL,
    ValidTo DATETIME NOT NULL,
    KeyValidTo DATETIME NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    Thumbprint NVARCHAR(40) NOT NULL,
    SerialNumber NVARCHAR(128) NOT NULL,
    Issuer NVARCHAR(1000) NOT NULL,
    Subject NVARCHAR(1000) NOT NULL,
    RawData VARBINARY(MAX) NOT NULL
);
CREATE UNIQUE INDEX UQ_sign_certificates_Thumbprint ON dbo.sign_certificates (Thumbprint);

CREATE TABLE dbo.sign_certificates_brokers (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    BrokerId INT NOT NULL,
    CertificateId INT NOT NULL
);

CREATE TABLE dbo.sign_certificates_staff (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    StaffId INT NOT NULL,
    CertificateId INT NOT NULL
);

CREATE TABLE dbo.sign_job_files (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    JobId INT NOT NULL,
    Sort INT NOT NULL,
    Kind INT NOT NULL,
    FileType INT NOT NULL,
    Title NVARCHAR(500) NULL,
    FileId INT NOT NULL,
    Sha256 NVARCHAR(64) NULL,
    PagesCount INT NULL
);

CREATE TABLE dbo.sign_job_signatures (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    JobId INT NOT NULL,
    StepId INT NOT NULL,
    JobFileId INT NOT NULL,
    Signature VARBINARY(MAX) NULL,
    SignedAt DATETIME NOT NULL,
    Thumbprint NVARCHAR(40) NULL,
    TimestampAt DATETIME NULL
);

CREATE TABLE dbo.sign_job_steps (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    JobId INT NOT NULL,
    Seq INT NOT NULL,
    DocumentType INT NOT NULL,
    Role INT NOT NULL,
    StaffId INT NULL,
    BrokerId INT NULL,
    CertificateId INT NOT NULL,
    Thumbprint NVARCHAR(40) NULL,
    PauseFromSec INT NOT NULL,
    PauseToSec INT NOT NULL,
    Status INT NOT NULL,
    NotBefore DATETIME NULL,
    Attempts INT NOT NULL,
    NextAttemptAt DATETIME NULL,
    Error NVARCHAR(MAX) NULL,
    SignedAt DATETIME NULL,
    TimestampAt DATETIME NULL
);

CREATE TABLE dbo.sign_jobs (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    DocClaimId INT NOT NULL,
    LaboratoryId INT NOT NULL,
    DocumentType INT NULL,
    Kind INT NOT NULL,
    Status INT NOT NULL,
    SignLevel INT NOT NULL,
    ClaimVersion INT NULL,
    ChecklistId INT NOT NULL,
    ChecklistVersion INT NULL,
    PagesCount INT NOT NULL,
    ClaimHeaderId INT NULL,
    ChecklistHeaderId INT NULL,
    Attempts INT NOT NULL,
    NextAttemptAt DATETIME NULL,
    StartedAt DATETIME NULL,
    FinishedAt DATETIME NULL,
    Error NVARCHAR(MAX) NULL,
    PreviousFileId INT NULL,
    ResultFileId INT NULL,
    ResultSignatureFileId INT NULL
);
-- One active job (ВОчереди 0, Подписывается 1, Дозаверяется 5) per claim; a second one fails with 2601.
CREATE UNIQUE INDEX UQ_sign_jobs_active ON dbo.sign_jobs (DocClaimId) WHERE Status IN (0, 1, 5);

CREATE TABLE dbo.sign_sequence (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    Seq INT NOT NULL,
    DocumentType INT NOT NULL,
    Role INT NOT NULL,
    PauseFromSec INT NOT NULL,
    PauseToSec INT NOT NULL,
    Start DATE NOT NULL,
    Expired DATE NULL
);

CREATE TABLE dbo.sign_tsp (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(250) NOT NULL,
    Address NVARCHAR(500) NOT NULL,
    Sort INT NOT NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    CheckedAt DATETIME NULL,
    CheckResult NVARCHAR(1000) NULL
);

CREATE TABLE dbo.staff (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    NameFull NVARCHAR(300) NOT NULL,
    NameRod NVARCHAR(300) NULL,
    NameShort NVARCHAR(300) NOT NULL,
    NameShortRod NVARCHAR(300) NULL
);

CREATE TABLE dbo.staff_plan (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryLaneId INT NULL,
    StaffType INT NOT NULL,
    PositionId INT NOT NULL,
    StaffId INT NOT NULL,
    ClaimTypes NVARCHAR(MAX) NULL,
    Start DATE NOT NULL,
    Expired DATE NULL,
    Sort INT NOT NULL
);

CREATE TABLE dbo.staff_positions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(300) NOT NULL,
    NameRod NVARCHAR(300) NULL
);

CREATE TABLE dbo.statuses (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(300) NOT NULL,
    Type INT NOT NULL,
    IsFinal BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.sys_options (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    GaugeChecksDays INT NOT NULL DEFAULT (30),
    VinClipboard BIT NOT NULL DEFAULT (0),
    CheckClaimBlanks BIT NOT NULL DEFAULT (0),
    LoadWeightKg INT NOT NULL DEFAULT (25),
    LoadPercentN1 INT NOT NULL DEFAULT (70),
    FgisPauseFromSec INT NOT NULL DEFAULT (10),
    FgisPauseToSec INT NOT NULL DEFAULT (20),
    DadataKey NVARCHAR(250) NULL,
    DadataToken NVARCHAR(250) NULL,
    SignLevel INT NOT NULL DEFAULT (0),
    SignCertificateReserveDays INT NOT NULL DEFAULT (7),
    SignCertificateWarnDays INT NOT NULL DEFAULT (30)
);
-- The single options row; the table is new in this transaction, so its Id is 1.
INSERT INTO dbo.sys_options (VinClipboard) VALUES (0);

CREATE TABLE dbo.templates (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    LaboratoryAddressId INT NULL,
    Name NVARCHAR(300) NOT NULL,
    ClaimType INT NULL,
    Categories NVARCHAR(MAX) NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    Start DATE NOT NULL,
    Expired DATE NULL
);

CREATE TABLE dbo.templates_blanks (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    LaboratoryId INT NOT NULL,
    BlankType INT NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    IsActive BIT NOT NULL DEFAULT (0),
    Start DATE NOT NULL,
    Expired DATE NULL
);

CREATE TABLE dbo.test_conclusions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Text NVARCHAR(MAX) NOT NULL,
    Sort INT NOT NULL
);

CREATE TABLE dbo.users (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Login NVARCHAR(128) NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    Type INT NOT NULL,
    Locked BIT NOT NULL DEFAULT (0),
    ShowAlerts BIT NOT NULL DEFAULT (0)
);
CREATE UNIQUE INDEX UQ_users_Login ON dbo.users (Login);

CREATE TABLE dbo.users_alerts_read (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    AlertId INT NOT NULL
);
CREATE UNIQUE INDEX UQ_users_alerts_read ON dbo.users_alerts_read (AlertId, CreatedBy);

CREATE TABLE dbo.users_default_values (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    UserId INT NOT NULL,
    LaboratoryLaneId INT NULL
);

CREATE TABLE dbo.users_laboratories (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    UserId INT NOT NULL,
    LaboratoryId INT NOT NULL
);

CREATE TABLE dbo.users_menus_visible (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    UserType INT NOT NULL,
    MenuType NVARCHAR(500) NOT NULL,
    Visible BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.users_rights (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    UserId INT NOT NULL,
    UserType INT NOT NULL
);

CREATE TABLE dbo.users_roles_rights (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    UserType INT NOT NULL,
    ObjectType NVARCHAR(500) NOT NULL,
    HasRead BIT NOT NULL DEFAULT (0),
    HasWrite BIT NOT NULL DEFAULT (0),
    HasDelete BIT NOT NULL DEFAULT (0),
    HasDoc BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.vehicle_brands (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(50) NOT NULL,
    Code1C NVARCHAR(50) NULL
);

CREATE TABLE dbo.vehicle_brands_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.vehicle_categories (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Code NVARCHAR(4) NOT NULL,
    Name NVARCHAR(300) NULL,
    Code1C NVARCHAR(50) NULL,
    CanBeG BIT NOT NULL DEFAULT (0)
);

CREATE TABLE dbo.vehicle_categories_conditions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL,
    ClaimType INT NOT NULL
);

CREATE TABLE dbo.vehicle_categories_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.vehicle_engines (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    BrandId INT NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    EngineType INT NULL,
    Checked BIT NOT NULL DEFAULT (0),
    Code1C NVARCHAR(50) NULL
);

CREATE TABLE dbo.vehicle_engines_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.vehicle_frames (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    Name NVARCHAR(300) NOT NULL,
    TransmissionType INT NULL,
    DriveType INT NULL,
    Comments NVARCHAR(500) NULL,
    ModelId INT NOT NULL,
    CategoryId INT NOT NULL,
    EngineId INT NULL,
    Checked BIT NOT NULL DEFAULT (0),
    Code1C NVARCHAR(50) NULL
);

CREATE TABLE dbo.vehicle_frames_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.vehicle_models (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    BrandId INT NOT NULL,
    Name NVARCHAR(300) NOT NULL,
    Code1C NVARCHAR(50) NULL
);

CREATE TABLE dbo.vehicle_models_parameters (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    MasterId INT NOT NULL,
    ParameterId INT NOT NULL,
    Value NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.vehicle_test_history (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NULL DEFAULT (SUSER_SNAME()),
    Created DATETIME NULL DEFAULT (GETDATE()),
    OptimisticLockField INT NULL,
    ParameterId INT NOT NULL,
    FrameId INT NOT NULL,
    EngineId INT NULL,
    OptionKind INT NULL,
    OptionState INT NOT NULL,
    Value NVARCHAR(2000) NULL,
    NotApplicable BIT NOT NULL DEFAULT (0),
    ChecklistId INT NULL,
    Specificity AS (CASE WHEN EngineId IS NULL THEN 0 ELSE 1 END) PERSISTED,
    CONSTRAINT CK_vehicle_test_history_value CHECK (NotApplicable = 1 OR ISNULL([Value], N'') <> N'')
);
CREATE UNIQUE INDEX UQ_vehicle_test_history ON dbo.vehicle_test_history (ParameterId, FrameId, EngineId, OptionKind, OptionState);

-- Per-login list state, keyed by login (CreatedBy) and the list's view name.
CREATE TABLE dbo.sys_user_periods (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NOT NULL DEFAULT (SUSER_SNAME()),
    SourceName NVARCHAR(128) NOT NULL,
    [Start] DATETIME NULL,
    [End] DATETIME NULL
);
CREATE UNIQUE INDEX UQ_sys_user_periods ON dbo.sys_user_periods (CreatedBy, SourceName);

CREATE TABLE dbo.sys_user_list_views (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CreatedBy NVARCHAR(128) NOT NULL DEFAULT (SUSER_SNAME()),
    SourceName NVARCHAR(128) NOT NULL,
    ZipXml VARBINARY(MAX) NULL
);
CREATE UNIQUE INDEX UQ_sys_user_list_views ON dbo.sys_user_list_views (CreatedBy, SourceName);
