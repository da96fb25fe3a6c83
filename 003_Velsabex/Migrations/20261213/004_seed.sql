-- Rows the program needs to start (the sys_options row is inserted with its table in 001_tables.sql).

-- The administrator: login admin, UserType Администратор (9), with that role in users_rights.
-- The login running the migration, when it is another one, is made an administrator as well,
-- since administrators can't be created from the program.
INSERT INTO dbo.users (Login, Name, Type, Locked, ShowAlerts)
VALUES (N'admin', N'Администратор', 9, 0, 1);

INSERT INTO dbo.users (Login, Name, Type, Locked, ShowAlerts)
SELECT SUSER_SNAME(), SUSER_SNAME(), 9, 0, 1
 WHERE SUSER_SNAME() <> N'admin';

INSERT INTO dbo.users_rights (UserId, UserType)
SELECT Id, 9 FROM dbo.users WHERE Type = 9;

-- Parameters the code finds by Tag. Source 99 (Предопределенный) takes its value from Path,
-- Source 3 (СправочникКузова) is filled per vehicle frame; Type 0 Строка, 2 Выбор.
INSERT INTO dbo.parameters (Usage, Name, Start, IsActive, Tag, Source, Type, Fraction, OutputFormat,
                            DelimeterType, ParameterView, Path, Sort)
VALUES (0, N'Цвет кузова', '20000101', 1, N'v_body_color', 99, 2, 0, 0, 0, 0, N'DocChecklistModel|BodyColor', 1),
       (0, N'Схема пассажирских мест (передние/задние ряды)', '20000101', 1, N'v_seats_front_rear', 99, 2, 0, 0, 0, 0, N'DocChecklistModel|SeatsScheme', 2),
       (0, N'Трансмиссия', '20000101', 1, N'v_transmission', 3, 0, 0, 0, 0, 0, NULL, 3),
       (0, N'Коробка передач', '20000101', 1, N'v_gearbox', 3, 0, 0, 0, 0, 0, NULL, 4),
       (0, N'Компоновка', '20000101', 1, N'v_layout', 3, 0, 0, 0, 0, 0, NULL, 5),
       (0, N'Марка', '20000101', 1, N'v_brand', 99, 0, 0, 0, 0, 0, N'DocChecklistModel|BrandName', 6),
       (0, N'Коммерческое наименование', '20000101', 1, N'v_model', 99, 0, 0, 0, 0, 0, N'DocChecklistModel|ModelName', 7),
       (0, N'Категория ТС', '20000101', 1, N'v_category', 99, 0, 0, 0, 0, 0, N'DocChecklistModel|FrameId|CategoryCode', 8),
       (0, N'VIN', '20000101', 1, N'v_vin', 99, 0, 0, 0, 0, 0, N'DocChecklistModel|Vin', 9);
