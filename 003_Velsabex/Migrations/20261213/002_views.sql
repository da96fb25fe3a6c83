-- The _vw views that BaseCrudService reads for [UseView] models: every column of the base table
-- (x.*) plus the read-only display columns of the model (names of referenced rows, counts,
-- statuses). Views used by other views come first.

CREATE VIEW dbo.parameters_vw AS
SELECT x.*,
       CONCAT(x.Name, N' (', x.Tag, N')') AS DisplayName,
       (SELECT c.Id, c.Name, c.IsArchive
          FROM dbo.parameters_combo_values c
         WHERE c.ParameterId = x.Id
         ORDER BY c.Sort, c.Id
           FOR JSON PATH) AS ComboValues,
       ISNULL(x.OptimisticLockField, 0) AS VersionSeq
  FROM dbo.parameters x;
GO

CREATE VIEW dbo.parameters_combo_values_vw AS
SELECT x.*, p.Name AS ParameterName
  FROM dbo.parameters_combo_values x
       LEFT JOIN dbo.parameters p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.select_parameters_vw AS
SELECT x.*, p.Name, p.Tag, p.Type
  FROM dbo.select_parameters x
       LEFT JOIN dbo.parameters p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.check_docs_vw AS
SELECT x.*, ISNULL(x.OptimisticLockField, 0) AS VersionSeq
  FROM dbo.check_docs x;
GO

CREATE VIEW dbo.laboratories_vw AS
SELECT x.*, c.Name AS CustomerName
  FROM dbo.laboratories x
       LEFT JOIN dbo.customers c ON c.Id = x.CustomerId;
GO

CREATE VIEW dbo.laboratories_address_vw AS
SELECT x.*, l.Name AS LaboratoryName
  FROM dbo.laboratories_address x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.laboratories_brokers_vw AS
SELECT x.*, l.Name AS LaboratoryName, b.Name AS BrokerName
  FROM dbo.laboratories_brokers x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.brokers b ON b.Id = x.BrokerId;
GO

CREATE VIEW dbo.laboratory_lanes_vw AS
SELECT x.*, l.Name AS LaboratoryName, a.Name AS LaboratoryAddressName,
       CONCAT(a.Name, N' / ', x.Name) AS DisplayName
  FROM dbo.laboratory_lanes x
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId
       LEFT JOIN dbo.laboratories l ON l.Id = a.LaboratoryId;
GO

CREATE VIEW dbo.laboratory_scope_vw AS
SELECT x.*, l.Name AS LaboratoryName, i.Characteristic AS IndicatorName
  FROM dbo.laboratory_scope x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.gosts_indicators i ON i.Id = x.IndicatorId;
GO

CREATE VIEW dbo.staff_vw AS
SELECT x.*, l.Name AS LaboratoryName, x.NameShort AS Name
  FROM dbo.staff x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.staff_plan_vw AS
SELECT x.*, l.Name AS LaboratoryName, ll.Name AS LaboratoryLaneName, sp.Name AS PositionName,
       s.NameShort AS StaffName
  FROM dbo.staff_plan x
       LEFT JOIN dbo.staff s ON s.Id = x.StaffId
       LEFT JOIN dbo.laboratories l ON l.Id = s.LaboratoryId
       LEFT JOIN dbo.laboratory_lanes ll ON ll.Id = x.LaboratoryLaneId
       LEFT JOIN dbo.staff_positions sp ON sp.Id = x.PositionId;
GO

CREATE VIEW dbo.fgis_address_vw AS
SELECT x.*, l.Name AS LaboratoryName, a.Name AS LaboratoryAddressName
  FROM dbo.fgis_address x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId;
GO

CREATE VIEW dbo.inspections_vw AS
SELECT x.*, l.Name AS LaboratoryName, CONCAT(N'Досмотр № ', x.Id, N' ', x.Vin) AS Name
  FROM dbo.inspections x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.templates_vw AS
SELECT x.*, l.Name AS LaboratoryName, a.Name AS LaboratoryAddressName
  FROM dbo.templates x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId;
GO

CREATE VIEW dbo.templates_blanks_vw AS
SELECT x.*, l.Name AS LaboratoryName
  FROM dbo.templates_blanks x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.sign_sequence_vw AS
SELECT x.*, l.Name AS LaboratoryName
  FROM dbo.sign_sequence x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.sign_certificates_staff_vw AS
SELECT x.*, s.NameShort AS StaffName, c.OwnerName, c.ValidFrom, c.ValidTo, c.KeyValidTo,
       c.IsActive AS CertificateIsActive, c.SerialNumber, c.Thumbprint
  FROM dbo.sign_certificates_staff x
       LEFT JOIN dbo.staff s ON s.Id = x.StaffId
       LEFT JOIN dbo.sign_certificates c ON c.Id = x.CertificateId;
GO

CREATE VIEW dbo.sign_certificates_brokers_vw AS
SELECT x.*, b.Name AS BrokerName, c.OwnerName, c.ValidFrom, c.ValidTo, c.KeyValidTo,
       c.IsActive AS CertificateIsActive, c.SerialNumber, c.Thumbprint
  FROM dbo.sign_certificates_brokers x
       LEFT JOIN dbo.brokers b ON b.Id = x.BrokerId
       LEFT JOIN dbo.sign_certificates c ON c.Id = x.CertificateId;
GO

-- Gauges: Name is the gauge's own name; LaboratoryLanesName lists its lanes.
CREATE VIEW dbo.gauges_vw AS
SELECT x.*,
       (SELECT STRING_AGG(ll.Name, N', ')
          FROM dbo.gauges_lanes gl
               JOIN dbo.laboratory_lanes ll ON ll.Id = gl.LaboratoryLaneId
         WHERE gl.GaugeId = x.Id) AS LaboratoryLanesName,
       x.GaugeName AS Name
  FROM dbo.gauges x;
GO

CREATE VIEW dbo.gauges_applicable_vw AS
SELECT x.*, g.LaboratoryLanesName AS LaboratoryLaneName, g.Name AS GaugeName
  FROM dbo.gauges_applicable x
       LEFT JOIN dbo.gauges_vw g ON g.Id = x.GaugeId;
GO

CREATE VIEW dbo.gauges_checks_vw AS
SELECT x.*, g.Name AS GaugeName, g.LaboratoryLanesName AS LaboratoryLaneName
  FROM dbo.gauges_checks x
       LEFT JOIN dbo.gauges_vw g ON g.Id = x.GaugeId;
GO

CREATE VIEW dbo.gauges_lanes_vw AS
SELECT x.*, g.GaugeName, ll.Name AS LaboratoryLaneName
  FROM dbo.gauges_lanes x
       LEFT JOIN dbo.gauges g ON g.Id = x.GaugeId
       LEFT JOIN dbo.laboratory_lanes ll ON ll.Id = x.LaboratoryLaneId;
GO

CREATE VIEW dbo.gosts_vw AS
SELECT x.*
  FROM dbo.gosts x;
GO

CREATE VIEW dbo.gost_clauses_vw AS
SELECT x.*, g.Code AS GostName
  FROM dbo.gost_clauses x
       LEFT JOIN dbo.gosts g ON g.Id = x.GostId;
GO

CREATE VIEW dbo.test_conclusions_vw AS
SELECT x.*
  FROM dbo.test_conclusions x;
GO

-- Indicators: NormDocText is the GOST and its clause, Name the characteristic.
CREATE VIEW dbo.gosts_indicators_vw AS
SELECT x.*, cl.Code AS GostClauseName, tc.Text AS ConclusionName, tc.Text AS ConclusionText,
       CONCAT(g.Code, N' п. ', cl.Code) AS NormDocText,
       x.Characteristic AS Name,
       CONCAT(g.Code, N' п. ', cl.Code, N' ', x.Characteristic) AS DisplayName
  FROM dbo.gosts_indicators x
       LEFT JOIN dbo.gost_clauses cl ON cl.Id = x.GostClauseId
       LEFT JOIN dbo.gosts g ON g.Id = cl.GostId
       LEFT JOIN dbo.test_conclusions tc ON tc.Id = x.ConclusionId;
GO

CREATE VIEW dbo.gosts_indicator_values_vw AS
SELECT x.*, i.Characteristic AS TestIndicatorName, p.Name AS ParameterName,
       p.Name AS ParameterPlainName, p.Tag AS ParameterTag
  FROM dbo.gosts_indicator_values x
       LEFT JOIN dbo.gosts_indicators i ON i.Id = x.TestIndicatorId
       LEFT JOIN dbo.parameters p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.gosts_indicators_applicable_vw AS
SELECT x.*, i.Characteristic AS IndicatorName
  FROM dbo.gosts_indicators_applicable x
       LEFT JOIN dbo.gosts_indicators i ON i.Id = x.IndicatorId;
GO

CREATE VIEW dbo.vehicle_models_vw AS
SELECT x.*, b.Name AS BrandName
  FROM dbo.vehicle_models x
       LEFT JOIN dbo.vehicle_brands b ON b.Id = x.BrandId;
GO

CREATE VIEW dbo.vehicle_engines_vw AS
SELECT x.*, b.Name AS BrandName
  FROM dbo.vehicle_engines x
       LEFT JOIN dbo.vehicle_brands b ON b.Id = x.BrandId;
GO

CREATE VIEW dbo.vehicle_frames_vw AS
SELECT x.*, m.Name AS ModelName, b.Name AS BrandName, c.Code AS CategoryCode, e.Name AS EngineName
  FROM dbo.vehicle_frames x
       LEFT JOIN dbo.vehicle_models m ON m.Id = x.ModelId
       LEFT JOIN dbo.vehicle_brands b ON b.Id = m.BrandId
       LEFT JOIN dbo.vehicle_categories c ON c.Id = x.CategoryId
       LEFT JOIN dbo.vehicle_engines e ON e.Id = x.EngineId;
GO

-- Blanks: Name is the blank's number.
CREATE VIEW dbo.gl_blanks_vw AS
SELECT x.*, l.Name AS LaboratoryName, CAST(x.[No] AS NVARCHAR(20)) AS Name
  FROM dbo.gl_blanks x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.gl_blanks_add_vw AS
SELECT x.*, l.Name AS LaboratoryName, CAST(x.[No] AS NVARCHAR(20)) AS Name
  FROM dbo.gl_blanks_add x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.gl_blanks_disposed_vw AS
SELECT x.*, b.LaboratoryId, l.Name AS LaboratoryName, b.[No], CAST(b.[No] AS NVARCHAR(20)) AS Name,
       b.Dated AS IncomeDated
  FROM dbo.gl_blanks_disposed x
       LEFT JOIN dbo.gl_blanks b ON b.Id = x.GlBlankId
       LEFT JOIN dbo.laboratories l ON l.Id = b.LaboratoryId;
GO

CREATE VIEW dbo.gl_blanks_add_disposed_vw AS
SELECT x.*, b.LaboratoryId, l.Name AS LaboratoryName, b.[No], CAST(b.[No] AS NVARCHAR(20)) AS Name,
       b.Dated AS IncomeDated
  FROM dbo.gl_blanks_add_disposed x
       LEFT JOIN dbo.gl_blanks_add b ON b.Id = x.GlBlankId
       LEFT JOIN dbo.laboratories l ON l.Id = b.LaboratoryId;
GO

CREATE VIEW dbo.doc_blanks_income_vw AS
SELECT x.*, l.Name AS LaboratoryName,
       (SELECT COUNT(*) FROM dbo.doc_blanks_income_items i WHERE i.MasterId = x.Id) AS Cnt,
       CAST(x.Created AS DATE) AS CreatedIndex,
       CONCAT(N'Оприходование бланков № ', x.Id, N' от ', CONVERT(NVARCHAR(10), x.Dated, 104)) AS Name
  FROM dbo.doc_blanks_income x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.doc_blanks_dispose_vw AS
SELECT x.*, l.Name AS LaboratoryName,
       (SELECT COUNT(*) FROM dbo.doc_blanks_dispose_items i WHERE i.MasterId = x.Id) AS Cnt,
       CAST(x.Created AS DATE) AS CreatedIndex,
       CONCAT(N'Списание бланков № ', x.Id, N' от ', CONVERT(NVARCHAR(10), x.Dated, 104)) AS Name
  FROM dbo.doc_blanks_dispose x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

CREATE VIEW dbo.doc_conditions_vw AS
SELECT x.*, a.Name AS LaboratoryAddressName, CAST(x.Created AS DATE) AS CreatedIndex
  FROM dbo.doc_conditions x
       LEFT JOIN dbo.laboratories_address a ON a.Id = x.LaboratoryAddressId;
GO

-- Checklists: Dc tells that a posted conditions document exists for the lane's address and date.
CREATE VIEW dbo.doc_checklists_vw AS
SELECT x.*,
       CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.doc_conditions d
                               WHERE d.LaboratoryAddressId = ll.LaboratoryAddressId
                                 AND d.Dated = x.Dated AND d.HeaderId IS NOT NULL)
                 THEN 1 ELSE 0 END AS BIT) AS Dc,
       ll.Name AS LaboratoryLaneName, b.Name AS BrandName, m.Name AS ModelName, f.Name AS FrameName,
       e.Name AS EngineName, CAST(x.Created AS DATE) AS CreatedIndex,
       CONCAT(N'Чек-лист № ', x.Id, N' от ', CONVERT(NVARCHAR(10), x.Dated, 104), N' ', x.Vin) AS Name,
       sb.NameShort AS BossName, se.NameShort AS ExpertName, st.NameShort AS TraineeName,
       br.Name AS BrokerName
  FROM dbo.doc_checklists x
       LEFT JOIN dbo.laboratory_lanes ll ON ll.Id = x.LaboratoryLaneId
       LEFT JOIN dbo.vehicle_brands b ON b.Id = x.BrandId
       LEFT JOIN dbo.vehicle_models m ON m.Id = x.ModelId
       LEFT JOIN dbo.vehicle_frames f ON f.Id = x.FrameId
       LEFT JOIN dbo.vehicle_engines e ON e.Id = x.EngineId
       LEFT JOIN dbo.staff sb ON sb.Id = x.BossId
       LEFT JOIN dbo.staff se ON se.Id = x.ExpertId
       LEFT JOIN dbo.staff st ON st.Id = x.TraineeId
       LEFT JOIN dbo.brokers br ON br.Id = x.BrokerId;
GO

CREATE VIEW dbo.doc_checklists_loads_vw AS
SELECT x.*, g.GaugeName,
       ISNULL((SELECT o.LoadWeightKg FROM dbo.sys_options o WHERE o.Id = 1), 0) AS WeightKg
  FROM dbo.doc_checklists_loads x
       LEFT JOIN dbo.gauges g ON g.Id = x.GaugeId;
GO

-- Claims: WorkReady - not posted while its checklist is, WorkQueued - since the checklist's
-- posting; SignStatus - status of the claim's latest signing job.
CREATE VIEW dbo.doc_claims_vw AS
SELECT x.*, s.Name AS StatusName,
       CAST(CASE WHEN x.HeaderId IS NULL AND ch.HeaderId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS WorkReady,
       CASE WHEN x.HeaderId IS NULL THEN h.Created END AS WorkQueued,
       (SELECT TOP 1 j.Status FROM dbo.sign_jobs j WHERE j.DocClaimId = x.Id ORDER BY j.Id DESC) AS SignStatus,
       l.Name AS LaboratoryName, br.Name AS BrokerName, b.Name AS BrandName, m.Name AS ModelName,
       f.Name AS FrameName, e.Name AS EngineName, c.Code AS CategoryCode,
       CAST(bn.[No] AS NVARCHAR(20)) AS BlankNoName, CAST(ba.[No] AS NVARCHAR(20)) AS BlankAddNoName,
       CAST(ba2.[No] AS NVARCHAR(20)) AS BlankAdd2NoName,
       ch.Name AS CheckListName,
       CAST(x.Created AS DATE) AS CreatedIndex,
       CONCAT(N'Заявка № ', x.[No], N' от ', CONVERT(NVARCHAR(10), x.Dated, 104)) AS Name,
       ch.Comments AS CheckListComments
  FROM dbo.doc_claims x
       LEFT JOIN dbo.statuses s ON s.Id = x.StatusId
       LEFT JOIN dbo.doc_checklists_vw ch ON ch.Id = x.CheckListId
       LEFT JOIN dbo.gl_headers h ON h.Id = ch.HeaderId
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.brokers br ON br.Id = x.BrokerId
       LEFT JOIN dbo.vehicle_brands b ON b.Id = x.BrandId
       LEFT JOIN dbo.vehicle_models m ON m.Id = x.ModelId
       LEFT JOIN dbo.vehicle_frames f ON f.Id = x.FrameId
       LEFT JOIN dbo.vehicle_engines e ON e.Id = x.EngineId
       LEFT JOIN dbo.vehicle_categories c ON c.Id = x.CategoryId
       LEFT JOIN dbo.gl_blanks bn ON bn.Id = x.BlankNoId
       LEFT JOIN dbo.gl_blanks_add ba ON ba.Id = x.BlankAddNoId
       LEFT JOIN dbo.gl_blanks_add ba2 ON ba2.Id = x.BlankAdd2NoId;
GO

-- FGIS drafts: posted claims (FgisDraftProtocolModel reads Id and ClaimDated).
CREATE VIEW dbo.fgis_draft_protocols_vw AS
SELECT x.Id, x.CreatedBy, x.Created, x.OptimisticLockField, x.Dated AS ClaimDated
  FROM dbo.doc_claims x
 WHERE x.HeaderId IS NOT NULL;
GO

CREATE VIEW dbo.claim_tasks_vw AS
SELECT x.*, l.Name AS LaboratoryName, c.Name AS ClaimName, u.Name AS AssigneeName,
       CAST(x.Created AS DATE) AS CreatedIndex, CONCAT(N'Задача № ', x.Id) AS Name
  FROM dbo.claim_tasks x
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId
       LEFT JOIN dbo.doc_claims_vw c ON c.Id = x.ClaimId
       LEFT JOIN dbo.users u ON u.Id = x.AssigneeId;
GO

CREATE VIEW dbo.sign_jobs_vw AS
SELECT x.*, c.Name AS DocClaimName, l.Name AS LaboratoryName,
       (SELECT COUNT(*) FROM dbo.sign_job_files f WHERE f.JobId = x.Id AND f.Kind = 0) AS DocumentsCount,
       (SELECT COUNT(*) FROM dbo.sign_job_files f WHERE f.JobId = x.Id AND f.Kind = 1) AS PhotosCount,
       (SELECT COUNT(*) FROM dbo.sign_job_steps s WHERE s.JobId = x.Id) AS StepsCount,
       (SELECT COUNT(*) FROM dbo.sign_job_steps s WHERE s.JobId = x.Id AND s.Status = 1) AS StepsSigned
  FROM dbo.sign_jobs x
       LEFT JOIN dbo.doc_claims_vw c ON c.Id = x.DocClaimId
       LEFT JOIN dbo.laboratories l ON l.Id = x.LaboratoryId;
GO

-- History: OptionText names the option and its state (HistoryOptionKind, TestValueOptionState).
CREATE VIEW dbo.vehicle_test_history_vw AS
SELECT x.*, p.Name AS ParameterName, f.Name AS FrameName, e.Name AS EngineName,
       CASE WHEN x.OptionKind IS NOT NULL THEN
            CONCAT(CASE x.OptionKind WHEN 0 THEN N'Передний ПТФ' WHEN 1 THEN N'Задний ПТФ'
                                     WHEN 2 THEN N'Дневные ходовые огни' WHEN 3 THEN N'Фароочистка'
                                     WHEN 4 THEN N'Ветровики' WHEN 5 THEN N'Подножки'
                                     WHEN 6 THEN N'Светозащитная полоса' WHEN 7 THEN N'Стояночный тормоз' END,
                   N': ',
                   CASE x.OptionState WHEN 1 THEN N'Да' WHEN 2 THEN N'Нет' ELSE N'Не важно' END)
       END AS OptionText,
       ch.Name AS ChecklistName, p.Type AS ParameterType, p.Fraction AS ParameterFraction,
       p.ComboValues AS ParameterComboValues, p.OutputFormat, p.RangeFrom, p.RangeTo, p.Delta, p.Step
  FROM dbo.vehicle_test_history x
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId
       LEFT JOIN dbo.vehicle_frames f ON f.Id = x.FrameId
       LEFT JOIN dbo.vehicle_engines e ON e.Id = x.EngineId
       LEFT JOIN dbo.doc_checklists_vw ch ON ch.Id = x.ChecklistId;
GO

-- Parameter values of a master row: MasterName names the master; the rest describes the parameter.
CREATE VIEW dbo.brokers_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.brokers_parameters x
       LEFT JOIN dbo.brokers m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.doc_checklists_conditions_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.doc_checklists_conditions x
       LEFT JOIN dbo.doc_checklists_vw m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.doc_checklists_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.doc_checklists_parameters x
       LEFT JOIN dbo.doc_checklists_vw m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.doc_claims_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo, p.Tag AS ParameterTag
  FROM dbo.doc_claims_parameters x
       LEFT JOIN dbo.doc_claims_vw m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.doc_conditions_parameters_vw AS
SELECT x.*, CONCAT(N'№ ', m.Id, N' от ', CONVERT(NVARCHAR(10), m.Dated, 104)) AS MasterName,
       p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.doc_conditions_parameters x
       LEFT JOIN dbo.doc_conditions m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_brands_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_brands_parameters x
       LEFT JOIN dbo.vehicle_brands m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_categories_conditions_vw AS
SELECT x.*, m.Code AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_categories_conditions x
       LEFT JOIN dbo.vehicle_categories m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_categories_parameters_vw AS
SELECT x.*, m.Code AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_categories_parameters x
       LEFT JOIN dbo.vehicle_categories m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_engines_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_engines_parameters x
       LEFT JOIN dbo.vehicle_engines m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_frames_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_frames_parameters x
       LEFT JOIN dbo.vehicle_frames m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO

CREATE VIEW dbo.vehicle_models_parameters_vw AS
SELECT x.*, m.Name AS MasterName, p.Name AS ParameterName, p.Type AS ParameterType,
       p.Fraction AS ParameterFraction, p.ComboValues AS ParameterComboValues, p.Sort, p.OutputFormat,
       p.RangeFrom, p.RangeTo
  FROM dbo.vehicle_models_parameters x
       LEFT JOIN dbo.vehicle_models m ON m.Id = x.MasterId
       LEFT JOIN dbo.parameters_vw p ON p.Id = x.ParameterId;
GO
