-- Foreign keys for the reference columns of the FGIS lists that the models mark with [Source], as
-- 005_foreign_keys.sql has them for the others.

ALTER TABLE dbo.fgis_laboratory_settings WITH NOCHECK
    ADD CONSTRAINT FK_fgis_laboratory_settings_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);

ALTER TABLE dbo.map_measures WITH NOCHECK
    ADD CONSTRAINT FK_map_measures_FgisMeasureId FOREIGN KEY (FgisMeasureId) REFERENCES dbo.fgis_measures (Id),
        CONSTRAINT FK_map_measures_FgisUnitId FOREIGN KEY (FgisUnitId) REFERENCES dbo.fgis_units (Id),
        CONSTRAINT FK_map_measures_FgisNormDocId FOREIGN KEY (FgisNormDocId) REFERENCES dbo.fgis_norm_docs (Id),
        CONSTRAINT FK_map_measures_FgisMethodikId FOREIGN KEY (FgisMethodikId) REFERENCES dbo.fgis_testing_methods (Id);

ALTER TABLE dbo.map_staff_type_fgis_functions WITH NOCHECK
    ADD CONSTRAINT FK_map_staff_type_fgis_functions_FgisEmployeeFunctionId FOREIGN KEY (FgisEmployeeFunctionId) REFERENCES dbo.fgis_employee_functions (Id);

ALTER TABLE dbo.map_norm_docs WITH NOCHECK
    ADD CONSTRAINT FK_map_norm_docs_FgisNormDocId FOREIGN KEY (FgisNormDocId) REFERENCES dbo.fgis_norm_docs (Id),
        CONSTRAINT FK_map_norm_docs_LaboratoryId FOREIGN KEY (LaboratoryId) REFERENCES dbo.laboratories (Id);
