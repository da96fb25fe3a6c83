-- The _vw views of the [UseView] models of users' roles and laboratories and of the FGIS lists:
-- every column of the base table (x.*) plus the names of the rows it refers to.

CREATE VIEW dbo.users_rights_vw AS
SELECT x.*, u.Name AS UserName
  FROM dbo.users_rights x
       LEFT JOIN dbo.users u ON u.Id = x.UserId;
GO

CREATE VIEW dbo.users_laboratories_vw AS
SELECT x.*, u.Name AS UserName, l.Name AS LaboratoryName
  FROM dbo.users_laboratories x
       LEFT JOIN dbo.users u ON u.Id = x.UserId
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.fgis_equipments_vw AS
SELECT x.*, l.Name AS LaboratoryName, g.GaugeName
  FROM dbo.fgis_equipments x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.gauges g ON g.Id = x.GaugeId;
GO

CREATE VIEW dbo.map_measures_vw AS
SELECT x.*, i.DisplayName AS IndicatorName, a.Name AS LaboratoryAddressName, fm.Name AS FgisMeasureName,
       u.Name AS FgisUnitName, nd.Name AS FgisNormDocName, md.Name AS FgisMethodikName
  FROM dbo.map_measures x
       LEFT JOIN dbo.gosts_indicators_vw i ON i.Id = x.IndicatorId
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId
       LEFT JOIN dbo.fgis_measures fm ON fm.Id = x.FgisMeasureId
       LEFT JOIN dbo.fgis_units u ON u.Id = x.FgisUnitId
       LEFT JOIN dbo.fgis_norm_docs nd ON nd.Id = x.FgisNormDocId
       LEFT JOIN dbo.fgis_testing_methods md ON md.Id = x.FgisMethodikId;
GO

CREATE VIEW dbo.fgis_laboratory_settings_vw AS
SELECT x.*, l.Name AS LaboratoryName
  FROM dbo.fgis_laboratory_settings x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.map_norm_docs_vw AS
SELECT x.*, l.Name AS LaboratoryName, d.Name AS FgisNormDocName
  FROM dbo.map_norm_docs x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.fgis_norm_docs d ON d.Id = x.FgisNormDocId;
GO

CREATE VIEW dbo.fgis_employees_vw AS
SELECT x.*, l.Name AS LaboratoryName
  FROM dbo.fgis_employees x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.fgis_employee_roles_vw AS
SELECT x.*, e.Name AS FgisEmployeeName, s.NameShort AS StaffName
  FROM dbo.fgis_employee_roles x
       LEFT JOIN dbo.fgis_employees e ON e.Id = x.FgisEmployeeId
       LEFT JOIN dbo.staff s ON s.Id = x.StaffId;
GO

CREATE VIEW dbo.map_staff_type_fgis_functions_vw AS
SELECT x.*, f.Name AS FgisEmployeeFunctionName
  FROM dbo.map_staff_type_fgis_functions x
       LEFT JOIN dbo.fgis_employee_functions f ON f.Id = x.FgisEmployeeFunctionId;
GO
