-- Foreign keys for the reference columns that the models mark with [Source]: a record that others
-- refer to can't be deleted (error 547, and the program offers the list of links). WITH NOCHECK:
-- rows left orphaned by earlier deletes don't stop the upgrade; the keys hold for every change.
-- Import rows (claims_excel) lose their found links with the record; a file markup's items
-- (claims_excel_mappings_items, rewritten by the import) go with their markup.

ALTER TABLE dbo.check_docs WITH NOCHECK
    ADD CONSTRAINT FK_check_docs_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.claim_tasks WITH NOCHECK
    ADD CONSTRAINT FK_claim_tasks_AssigneeId FOREIGN KEY (AssigneeId) REFERENCES dbo.users (Id),
        CONSTRAINT FK_claim_tasks_ClaimId FOREIGN KEY (ClaimId) REFERENCES dbo.doc_claims (Id),
        CONSTRAINT FK_claim_tasks_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.claims_excel WITH NOCHECK
    ADD CONSTRAINT FK_claims_excel_BrandIdFound FOREIGN KEY (BrandIdFound) REFERENCES dbo.vehicle_brands (Id) ON DELETE SET NULL,
        CONSTRAINT FK_claims_excel_DocChecklistId FOREIGN KEY (DocChecklistId) REFERENCES dbo.doc_checklists (Id) ON DELETE SET NULL,
        CONSTRAINT FK_claims_excel_DocClaimId FOREIGN KEY (DocClaimId) REFERENCES dbo.doc_claims (Id) ON DELETE SET NULL,
        CONSTRAINT FK_claims_excel_EngineIdFound FOREIGN KEY (EngineIdFound) REFERENCES dbo.vehicle_engines (Id) ON DELETE SET NULL,
        CONSTRAINT FK_claims_excel_FileId FOREIGN KEY (FileId) REFERENCES dbo.files (Id),
        CONSTRAINT FK_claims_excel_ModelIdFound FOREIGN KEY (ModelIdFound) REFERENCES dbo.vehicle_models (Id) ON DELETE SET NULL;

ALTER TABLE dbo.claims_excel_mappings_items WITH NOCHECK
    ADD CONSTRAINT FK_claims_excel_mappings_items_ClaimExcelMappingId FOREIGN KEY (ClaimExcelMappingId) REFERENCES dbo.claims_excel_mappings (Id) ON DELETE CASCADE;

ALTER TABLE dbo.doc_blanks_dispose WITH NOCHECK
    ADD CONSTRAINT FK_doc_blanks_dispose_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.doc_blanks_income WITH NOCHECK
    ADD CONSTRAINT FK_doc_blanks_income_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.doc_checklists WITH NOCHECK
    ADD CONSTRAINT FK_doc_checklists_BossId FOREIGN KEY (BossId) REFERENCES dbo.staff (Id),
        CONSTRAINT FK_doc_checklists_BrandId FOREIGN KEY (BrandId) REFERENCES dbo.vehicle_brands (Id),
        CONSTRAINT FK_doc_checklists_BrokerId FOREIGN KEY (BrokerId) REFERENCES dbo.brokers (Id),
        CONSTRAINT FK_doc_checklists_EngineId FOREIGN KEY (EngineId) REFERENCES dbo.vehicle_engines (Id),
        CONSTRAINT FK_doc_checklists_ExpertId FOREIGN KEY (ExpertId) REFERENCES dbo.staff (Id),
        CONSTRAINT FK_doc_checklists_FrameId FOREIGN KEY (FrameId) REFERENCES dbo.vehicle_frames (Id),
        CONSTRAINT FK_doc_checklists_LaboratoryLaneId FOREIGN KEY (LaboratoryLaneId) REFERENCES dbo.laboratory_lanes (Id),
        CONSTRAINT FK_doc_checklists_ModelId FOREIGN KEY (ModelId) REFERENCES dbo.vehicle_models (Id),
        CONSTRAINT FK_doc_checklists_TraineeId FOREIGN KEY (TraineeId) REFERENCES dbo.staff (Id);

ALTER TABLE dbo.doc_checklists_loads WITH NOCHECK
    ADD CONSTRAINT FK_doc_checklists_loads_ChecklistId FOREIGN KEY (ChecklistId) REFERENCES dbo.doc_checklists (Id),
        CONSTRAINT FK_doc_checklists_loads_GaugeId FOREIGN KEY (GaugeId) REFERENCES dbo.gauges (Id);

ALTER TABLE dbo.doc_claims WITH NOCHECK
    ADD CONSTRAINT FK_doc_claims_BlankAdd2NoId FOREIGN KEY (BlankAdd2NoId) REFERENCES dbo.gl_blanks_add (Id),
        CONSTRAINT FK_doc_claims_BlankAddNoId FOREIGN KEY (BlankAddNoId) REFERENCES dbo.gl_blanks_add (Id),
        CONSTRAINT FK_doc_claims_BlankNoId FOREIGN KEY (BlankNoId) REFERENCES dbo.gl_blanks (Id),
        CONSTRAINT FK_doc_claims_BrandId FOREIGN KEY (BrandId) REFERENCES dbo.vehicle_brands (Id),
        CONSTRAINT FK_doc_claims_BrokerId FOREIGN KEY (BrokerId) REFERENCES dbo.brokers (Id),
        CONSTRAINT FK_doc_claims_CategoryId FOREIGN KEY (CategoryId) REFERENCES dbo.vehicle_categories (Id),
        CONSTRAINT FK_doc_claims_CheckListId FOREIGN KEY (CheckListId) REFERENCES dbo.doc_checklists (Id),
        CONSTRAINT FK_doc_claims_EngineId FOREIGN KEY (EngineId) REFERENCES dbo.vehicle_engines (Id),
        CONSTRAINT FK_doc_claims_FrameId FOREIGN KEY (FrameId) REFERENCES dbo.vehicle_frames (Id),
        CONSTRAINT FK_doc_claims_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id),
        CONSTRAINT FK_doc_claims_ModelId FOREIGN KEY (ModelId) REFERENCES dbo.vehicle_models (Id),
        CONSTRAINT FK_doc_claims_StatusId FOREIGN KEY (StatusId) REFERENCES dbo.statuses (Id);

ALTER TABLE dbo.doc_conditions WITH NOCHECK
    ADD CONSTRAINT FK_doc_conditions_LaboratoryAddressId FOREIGN KEY (LaboratoryAddressId) REFERENCES dbo.laboratories_address (Id);

ALTER TABLE dbo.fgis_address WITH NOCHECK
    ADD CONSTRAINT FK_fgis_address_LaboratoryAddressId FOREIGN KEY (LaboratoryAddressId) REFERENCES dbo.laboratories_address (Id),
        CONSTRAINT FK_fgis_address_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.fgis_employee_roles WITH NOCHECK
    ADD CONSTRAINT FK_fgis_employee_roles_FgisEmployeeId FOREIGN KEY (FgisEmployeeId) REFERENCES dbo.fgis_employees (Id),
        CONSTRAINT FK_fgis_employee_roles_StaffId FOREIGN KEY (StaffId) REFERENCES dbo.staff (Id);

ALTER TABLE dbo.fgis_employees WITH NOCHECK
    ADD CONSTRAINT FK_fgis_employees_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.fgis_equipments WITH NOCHECK
    ADD CONSTRAINT FK_fgis_equipments_GaugeId FOREIGN KEY (GaugeId) REFERENCES dbo.gauges (Id),
        CONSTRAINT FK_fgis_equipments_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.fgis_protocols WITH NOCHECK
    ADD CONSTRAINT FK_fgis_protocols_DocClaimId FOREIGN KEY (DocClaimId) REFERENCES dbo.doc_claims (Id);

ALTER TABLE dbo.files_sources WITH NOCHECK
    ADD CONSTRAINT FK_files_sources_FileId FOREIGN KEY (FileId) REFERENCES dbo.files (Id);

ALTER TABLE dbo.gauges_applicable WITH NOCHECK
    ADD CONSTRAINT FK_gauges_applicable_GaugeId FOREIGN KEY (GaugeId) REFERENCES dbo.gauges (Id);

ALTER TABLE dbo.gauges_checks WITH NOCHECK
    ADD CONSTRAINT FK_gauges_checks_GaugeId FOREIGN KEY (GaugeId) REFERENCES dbo.gauges (Id);

ALTER TABLE dbo.gauges_lanes WITH NOCHECK
    ADD CONSTRAINT FK_gauges_lanes_GaugeId FOREIGN KEY (GaugeId) REFERENCES dbo.gauges (Id),
        CONSTRAINT FK_gauges_lanes_LaboratoryLaneId FOREIGN KEY (LaboratoryLaneId) REFERENCES dbo.laboratory_lanes (Id);

ALTER TABLE dbo.gl_blanks WITH NOCHECK
    ADD CONSTRAINT FK_gl_blanks_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.gl_blanks_add WITH NOCHECK
    ADD CONSTRAINT FK_gl_blanks_add_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.gost_clauses WITH NOCHECK
    ADD CONSTRAINT FK_gost_clauses_GostId FOREIGN KEY (GostId) REFERENCES dbo.gosts (Id);

ALTER TABLE dbo.gosts_indicator_values WITH NOCHECK
    ADD CONSTRAINT FK_gosts_indicator_values_ParameterId FOREIGN KEY (ParameterId) REFERENCES dbo.parameters (Id),
        CONSTRAINT FK_gosts_indicator_values_TestIndicatorId FOREIGN KEY (TestIndicatorId) REFERENCES dbo.gosts_indicators (Id);

ALTER TABLE dbo.gosts_indicators WITH NOCHECK
    ADD CONSTRAINT FK_gosts_indicators_ConclusionId FOREIGN KEY (ConclusionId) REFERENCES dbo.test_conclusions (Id),
        CONSTRAINT FK_gosts_indicators_GostClauseId FOREIGN KEY (GostClauseId) REFERENCES dbo.gost_clauses (Id);

ALTER TABLE dbo.gosts_indicators_applicable WITH NOCHECK
    ADD CONSTRAINT FK_gosts_indicators_applicable_IndicatorId FOREIGN KEY (IndicatorId) REFERENCES dbo.gosts_indicators (Id);

ALTER TABLE dbo.inspections WITH NOCHECK
    ADD CONSTRAINT FK_inspections_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.laboratories WITH NOCHECK
    ADD CONSTRAINT FK_laboratories_CustomerId FOREIGN KEY (CustomerId) REFERENCES dbo.customers (Id);

ALTER TABLE dbo.laboratories_address WITH NOCHECK
    ADD CONSTRAINT FK_laboratories_address_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.laboratories_brokers WITH NOCHECK
    ADD CONSTRAINT FK_laboratories_brokers_BrokerId FOREIGN KEY (BrokerId) REFERENCES dbo.brokers (Id),
        CONSTRAINT FK_laboratories_brokers_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.laboratory_lanes WITH NOCHECK
    ADD CONSTRAINT FK_laboratory_lanes_LaboratoryAddressId FOREIGN KEY (LaboratoryAddressId) REFERENCES dbo.laboratories_address (Id);

ALTER TABLE dbo.laboratory_scope WITH NOCHECK
    ADD CONSTRAINT FK_laboratory_scope_IndicatorId FOREIGN KEY (IndicatorId) REFERENCES dbo.gosts_indicators (Id),
        CONSTRAINT FK_laboratory_scope_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.map_measures WITH NOCHECK
    ADD CONSTRAINT FK_map_measures_IndicatorId FOREIGN KEY (IndicatorId) REFERENCES dbo.gosts_indicators (Id),
        CONSTRAINT FK_map_measures_LaboratoryAddressId FOREIGN KEY (LaboratoryAddressId) REFERENCES dbo.laboratories_address (Id);

ALTER TABLE dbo.parameters_combo_values WITH NOCHECK
    ADD CONSTRAINT FK_parameters_combo_values_ParameterId FOREIGN KEY (ParameterId) REFERENCES dbo.parameters (Id);

ALTER TABLE dbo.sign_certificates_brokers WITH NOCHECK
    ADD CONSTRAINT FK_sign_certificates_brokers_BrokerId FOREIGN KEY (BrokerId) REFERENCES dbo.brokers (Id),
        CONSTRAINT FK_sign_certificates_brokers_CertificateId FOREIGN KEY (CertificateId) REFERENCES dbo.sign_certificates (Id);

ALTER TABLE dbo.sign_certificates_staff WITH NOCHECK
    ADD CONSTRAINT FK_sign_certificates_staff_CertificateId FOREIGN KEY (CertificateId) REFERENCES dbo.sign_certificates (Id),
        CONSTRAINT FK_sign_certificates_staff_StaffId FOREIGN KEY (StaffId) REFERENCES dbo.staff (Id);

ALTER TABLE dbo.sign_jobs WITH NOCHECK
    ADD CONSTRAINT FK_sign_jobs_ChecklistId FOREIGN KEY (ChecklistId) REFERENCES dbo.doc_checklists (Id),
        CONSTRAINT FK_sign_jobs_DocClaimId FOREIGN KEY (DocClaimId) REFERENCES dbo.doc_claims (Id),
        CONSTRAINT FK_sign_jobs_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.sign_sequence WITH NOCHECK
    ADD CONSTRAINT FK_sign_sequence_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.staff WITH NOCHECK
    ADD CONSTRAINT FK_staff_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.staff_plan WITH NOCHECK
    ADD CONSTRAINT FK_staff_plan_LaboratoryLaneId FOREIGN KEY (LaboratoryLaneId) REFERENCES dbo.laboratory_lanes (Id),
        CONSTRAINT FK_staff_plan_PositionId FOREIGN KEY (PositionId) REFERENCES dbo.staff_positions (Id),
        CONSTRAINT FK_staff_plan_StaffId FOREIGN KEY (StaffId) REFERENCES dbo.staff (Id);

ALTER TABLE dbo.templates WITH NOCHECK
    ADD CONSTRAINT FK_templates_LaboratoryAddressId FOREIGN KEY (LaboratoryAddressId) REFERENCES dbo.laboratories_address (Id),
        CONSTRAINT FK_templates_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.templates_blanks WITH NOCHECK
    ADD CONSTRAINT FK_templates_blanks_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.users_default_values WITH NOCHECK
    ADD CONSTRAINT FK_users_default_values_LaboratoryLaneId FOREIGN KEY (LaboratoryLaneId) REFERENCES dbo.laboratory_lanes (Id);

ALTER TABLE dbo.users_laboratories WITH NOCHECK
    ADD CONSTRAINT FK_users_laboratories_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id),
        CONSTRAINT FK_users_laboratories_UserId FOREIGN KEY (UserId) REFERENCES dbo.users (Id);

ALTER TABLE dbo.users_rights WITH NOCHECK
    ADD CONSTRAINT FK_users_rights_UserId FOREIGN KEY (UserId) REFERENCES dbo.users (Id);

ALTER TABLE dbo.vehicle_engines WITH NOCHECK
    ADD CONSTRAINT FK_vehicle_engines_BrandId FOREIGN KEY (BrandId) REFERENCES dbo.vehicle_brands (Id);

ALTER TABLE dbo.vehicle_frames WITH NOCHECK
    ADD CONSTRAINT FK_vehicle_frames_CategoryId FOREIGN KEY (CategoryId) REFERENCES dbo.vehicle_categories (Id),
        CONSTRAINT FK_vehicle_frames_EngineId FOREIGN KEY (EngineId) REFERENCES dbo.vehicle_engines (Id),
        CONSTRAINT FK_vehicle_frames_ModelId FOREIGN KEY (ModelId) REFERENCES dbo.vehicle_models (Id);

ALTER TABLE dbo.vehicle_models WITH NOCHECK
    ADD CONSTRAINT FK_vehicle_models_BrandId FOREIGN KEY (BrandId) REFERENCES dbo.vehicle_brands (Id);

ALTER TABLE dbo.vehicle_test_history WITH NOCHECK
    ADD CONSTRAINT FK_vehicle_test_history_ChecklistId FOREIGN KEY (ChecklistId) REFERENCES dbo.doc_checklists (Id),
        CONSTRAINT FK_vehicle_test_history_EngineId FOREIGN KEY (EngineId) REFERENCES dbo.vehicle_engines (Id),
        CONSTRAINT FK_vehicle_test_history_FrameId FOREIGN KEY (FrameId) REFERENCES dbo.vehicle_frames (Id),
        CONSTRAINT FK_vehicle_test_history_ParameterId FOREIGN KEY (ParameterId) REFERENCES dbo.parameters (Id);
