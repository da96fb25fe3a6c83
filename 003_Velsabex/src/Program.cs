/*
 * Starts the desktop app in a fixed order. It sets folders and file logging, then reads local
 * settings, checks for an update, upgrades the database schema if needed and signs in the database
 * login's user. It then runs the pre-load under a splash and runs the main window. The static
 * properties are shared state set along this path and read elsewhere, such as by the policies and
 * the alerts job. Any failure before or during the run is logged and shown, and the finally block
 * always stops the scheduler and flushes the logs.
 */
using System.Data.SqlClient;
using Dapper;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using JalriTo;
using NLog;
using Velopack;
using Velsabex.Forms;
using Velsabex.Forms.Utils;
using Velsabex.Services;
using Velsabex.Utils;

namespace Velsabex;

/// <summary>
/// The start: logging, local settings, update check, schema upgrade, the signed-in user, the splash
/// with the pre-load, then the main window.
/// </summary>
public static class Program
{
    public static Logger Log { get; } = LogManager.GetLogger("Velsabex");

    /// <summary>
    /// Null until Main reads it; SignInAsync dereferences it with !, so it must be set before
    /// sign-in.
    /// </summary>
    public static LocalSettings? LocalSettings { get; set; }

    public static UserModel? CurrentUser { get; set; }

    /// <summary>
    /// Set only after the pre-load finishes; the alerts job checks it for null, disposal and a
    /// created handle before use.
    /// </summary>
    public static MainForm? MainForm { get; set; }

    public static FgisLibV2.FgisBiApi? FgisBiApi { get; set; }

    public static string DataFolder { get; set; } = "";

    public static string ExeFolder { get; set; } = "";

    public static UiZoom CurrentZoom { get; set; } = UiZoom.Normal;

    [STAThread]
    public static void Main()
    {
        VelopackApp.Build().Run();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        DataFolder = Exts.GetAppDataFolder("Velsabex");
        ExeFolder = Exts.GetAppExeFolder();
        // The log path is built from DataFolder, so this has to follow GetAppDataFolder.
        LogManager.Setup().LoadConfiguration(b => b.ForLogger().WriteToFile(Path.Combine(DataFolder, "logs", "velsabex.log")));
        try
        {
            LocalSettings = LocalSettings.Instance();
            // Update comes before the migration, so a restart into a newer build happens before
            // this build changes the schema.
            CheckForUpdate();

            var migrator = new DbUpMigrator();
            if (migrator.IsUpgradeRequired())
                migrator.Upgrade();

            // An unknown or locked login throws here, so the error box is shown and no main window
            // is made.
            CurrentUser = SignInAsync().GetAwaiter().GetResult();

            SplashScreenManager.ShowForm(typeof(LoadingWaitForm));
            MainForm.PreLoad();
            SplashScreenManager.CloseForm();

            MainForm = new MainForm();
            Application.Run(MainForm);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Velsabex", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // The null-conditional calls let this run even when startup failed before the main
            // form or its scheduler existed.
            MainForm?.Scheduler?.Shutdown().GetAwaiter().GetResult();
            LogManager.Shutdown();
        }
    }

    /// <summary>
    /// An installed build looks for a newer one and restarts into it; otherwise start goes on.
    /// </summary>
    private static void CheckForUpdate()
    {
        try
        {
            var updates = new UpdateService();
            if (!updates.IsInstalled)
                return;
            var info = updates.CheckForUpdatesAsync().GetAwaiter().GetResult();
            if (info == null)
                return;
            // Download progress is ignored; ApplyAndRestart is reached only after the download has
            // finished.
            updates.DownloadAsync(info, _ => { }).GetAwaiter().GetResult();
            updates.ApplyAndRestart(info);
        }
        catch (Exception ex)
        {
            // Any update failure is only logged as a warning, and start goes on with the current
            // build.
            Log.Warn(ex, "Проверка обновлений не удалась");
        }
    }

    /// <summary>
    /// The user of the login that the connection string signs in with, with roles, laboratories,
    /// rights and visible menus; an unknown or locked login is refused.
    /// </summary>
    public static async Task<UserModel> SignInAsync()
    {
        using var db = new SqlConnection(LocalSettings!.ConnectionString);
        // suser_sname() gives the login the connection authenticated with, so the app user is
        // whoever the connection string signs in as.
        var login = await db.ExecuteScalarAsync<string>("select suser_sname()");
        var user = await DbExts.GetUserByLogin(login);
        if (user == null)
            throw new UnauthorizedAccessException($"Пользователь '{login}' не зарегистрирован в программе");
        if (user.Locked)
            throw new UnauthorizedAccessException($"Пользователь '{login}' заблокирован");

        // Roles are the user's own type first, followed by any extra types granted in
        // users_rights.
        user.Roles = [user.Type, .. await db.QueryAsync<UserType>("select UserType from users_rights where UserId = @Id", user)];
        user.Laboratories = (await db.QueryAsync<int>("select LaboratoryId from users_laboratories where UserId = @Id", user)).ToList();
        user.Menus = (await db.QueryAsync<UsersMenuVisibleModel>("select * from users_menus_visible where Visible = 1 and UserType in @Roles", new { Roles = user.Roles.ToList() })).ToList();

        // Model types are keyed by full name to match the ObjectType strings. Rights whose
        // ObjectType names no such type are skipped.
        var models = typeof(BaseModel).Assembly.GetTypes().ToDictionary(t => t.FullName!);
        var rights = await db.QueryAsync<UserRoleRightModel>("select * from users_roles_rights where UserType in @Roles", new { Roles = user.Roles.ToList() });
        // Rights are merged per object type with OR. For example, one role granting read only and
        // another granting write gives HasRead and HasWrite both true.
        foreach (var group in rights.Where(r => r.ObjectType != null && models.ContainsKey(r.ObjectType)).GroupBy(r => r.ObjectType!))
        {
            // A user with several roles has what any of them allows.
            user.Rights[models[group.Key]] = new UserRoleRightModel
            {
                UserType = group.First().UserType,
                ObjectType = group.Key,
                ObjectTypeName = group.Key,
                HasRead = group.Any(r => r.HasRead),
                HasWrite = group.Any(r => r.HasWrite),
                HasDelete = group.Any(r => r.HasDelete),
                HasDoc = group.Any(r => r.HasDoc),
            };
        }
        return user;
    }
}
