-- Users are SQL Server logins (users.Login = SUSER_SNAME()). These procedures create, re-password
-- and disable the login; the program writes the users row itself (UsersCrudService).
-- The logins the program creates get into the database through the role velsabex_users.

CREATE ROLE velsabex_users;
GO

GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::dbo TO velsabex_users;
GO

-- Creates the login with its password and its database user in velsabex_users; RETURN 1.
CREATE PROCEDURE dbo.user_add
    @login NVARCHAR(128),
    @password NVARCHAR(128)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @name NVARCHAR(300);
    DECLARE @sql NVARCHAR(MAX);
    IF ISNULL(@login, N'') = N'' OR ISNULL(@password, N'') = N''
        RETURN 0;
    SET @name = N'[' + REPLACE(@login, N']', N']]') + N']';
    SET @sql = N'CREATE LOGIN ' + @name + N' WITH PASSWORD = N''' + REPLACE(@password, N'''', N'''''') + N'''';
    EXEC (@sql);
    SET @sql = N'CREATE USER ' + @name + N' FOR LOGIN ' + @name;
    EXEC (@sql);
    SET @sql = N'ALTER ROLE velsabex_users ADD MEMBER ' + @name;
    EXEC (@sql);
    RETURN 1;
END
GO

-- Sets a new password on the login of users row @id; RETURN 1 on success.
CREATE PROCEDURE dbo.user_change_password
    @id INT,
    @newPassword NVARCHAR(128)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @login NVARCHAR(128);
    DECLARE @sql NVARCHAR(MAX);
    SET @login = (SELECT Login FROM dbo.users WHERE Id = @id);
    IF @login IS NULL OR ISNULL(@newPassword, N'') = N''
        RETURN 0;
    SET @sql = N'ALTER LOGIN [' + REPLACE(@login, N']', N']]') + N'] WITH PASSWORD = N'''
        + REPLACE(@newPassword, N'''', N'''''') + N'''';
    EXEC (@sql);
    RETURN 1;
END
GO

-- Disables (@value = 1) or enables (@value = 0) the login of users row @userId and sets
-- users.Locked to match; RETURN 1 on success.
CREATE PROCEDURE dbo.user_disable
    @userId INT,
    @value INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @login NVARCHAR(128);
    DECLARE @sql NVARCHAR(MAX);
    SET @login = (SELECT Login FROM dbo.users WHERE Id = @userId);
    IF @login IS NULL
        RETURN 0;
    IF @value = 1
        SET @sql = N'ALTER LOGIN [' + REPLACE(@login, N']', N']]') + N'] DISABLE';
    ELSE
        SET @sql = N'ALTER LOGIN [' + REPLACE(@login, N']', N']]') + N'] ENABLE';
    EXEC (@sql);
    UPDATE dbo.users SET Locked = CASE WHEN @value = 1 THEN 1 ELSE 0 END WHERE Id = @userId;
    RETURN 1;
END
GO
