-- The _vw views of the [UseView] models of users' roles and laboratories, FGIS equipment and
-- measure mapping: every column of the base table (x.*) plus the names of the rows it refers to.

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
SELECT x.*, i.DisplayName AS IndicatorName, a.Name AS LaboratoryAddressName
  FROM dbo.map_measures x
       LEFT JOIN dbo.gosts_indicators_vw i ON i.Id = x.IndicatorId
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId;
GO
