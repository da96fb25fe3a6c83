/*
 * Runs the program's own start-up and services against a live database. One shared fixture
 * upgrades the schema and signs in once for every class in the "Program" collection. The facts
 * then check sign-in refusal, CRUD through the view with the optimistic lock, the refused delete
 * and its link list, the alerts job, and how MainForm builds its menu. Program.CurrentUser,
 * LocalSettings and MainForm are static, so facts that change them put them back in finally blocks
 * for the facts that follow.
 */
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using Dapper;
using DevExpress.Xpo.DB.Exceptions;
using JalriTo;
using JalriTo.Gosts;
using Velsabex.Forms;
using Velsabex.Jobs;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

/// <summary>
/// The start as Program runs it, on the fresh database that tests/run.sh names in the settings
/// file: schema upgrade, then the signed-in user.
/// </summary>
public class StartFixture
{
    /// <summary>
    /// Set by the constructor before and after the upgrade, so a fact can check that the upgrade
    /// was needed and then done.
    /// </summary>
    public bool UpgradeRequiredBefore { get; }
    public bool UpgradeRequiredAfter { get; }

    public StartFixture()
    {
        // Forms made by the tests must not take over the test thread's synchronization context:
        // no message loop runs there to carry awaits on.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        // Settings are set before the migrator and sign-in run, and sign-in runs only after the
        // schema is upgraded.
        Program.LocalSettings = LocalSettings.Instance();
        var migrator = new DbUpMigrator();
        UpgradeRequiredBefore = migrator.IsUpgradeRequired();
        migrator.Upgrade();
        UpgradeRequiredAfter = migrator.IsUpgradeRequired();
        // Blocking on sign-in is possible here because AutoInstall is off above, so no UI context
        // captures its continuation.
        Program.CurrentUser = Program.SignInAsync().GetAwaiter().GetResult();
    }
}

/// <summary>
/// xUnit creates the fixture once and shares it with every class marked [Collection("Program")].
/// Classes in one collection do not run in parallel with each other.
/// </summary>
[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<StartFixture>;

[Collection("Program")]
public class StartTests(StartFixture start)
{
    [Fact]
    public void Start_UpgradesTheSchemaAndSignsInTheAdministrator()
    {
        // The fresh database needs the upgrade and needs none after it. The fixture's sign-in
        // gives admin, with the administrator role and no menu rows.
        Assert.True(start.UpgradeRequiredBefore);
        Assert.False(start.UpgradeRequiredAfter);
        Assert.Equal("admin", Program.CurrentUser!.Login);
        Assert.Contains(UserType.Администратор, Program.CurrentUser.Roles);
        Assert.Empty(Program.CurrentUser.Menus);
    }

    [Fact]
    public async Task SignIn_RefusesALoginThatIsNoUser()
    {
        // TickCount gives a different login on each run against the same database.
        var login = "stranger" + Environment.TickCount;
        // A login with access to the database, as user_add makes one, but with no users row.
        using (var db = new SqlConnection(Program.LocalSettings!.ConnectionString))
            await db.ExecuteProcedureWithRetValAsync<int>("dbo.user_add", new { login, password = "Str4nger!" });
        var settings = Program.LocalSettings;
        try
        {
            // Points the program at the new login for this sign-in only. Finally puts the shared
            // settings back for the other facts.
            Program.LocalSettings = new LocalSettings { ConnectionString = new SqlConnectionStringBuilder(settings.ConnectionString) { UserID = login, Password = "Str4nger!" }.ConnectionString };
            // The refusal message names the login.
            var refused = await Assert.ThrowsAsync<UnauthorizedAccessException>(Program.SignInAsync);
            Assert.Contains(login, refused.Message);
        }
        finally
        {
            Program.LocalSettings = settings;
        }
    }

    [Fact]
    public async Task Crud_InsertsReadsThroughTheViewUpdatesWithTheLockAndDeletes()
    {
        var gost = new GostModel { Code = "ГОСТ 33997", Name = "Колесные транспортные средства", Start = DateTime.Today, IsActive = true };
        // The GOST id is written back so the clause can refer to it.
        gost.Id = await UiExts.GetCrudService<GostModel>().InsertAsync(gost);
        var clauses = UiExts.GetCrudService<GostClauseModel>();
        var id = await clauses.InsertAsync(new GostClauseModel { GostId = gost.Id, Code = "4.2", Sort = 1 });

        // Reads go through the view, which adds the joined GOST name and the login of whoever
        // created the row.
        var clause = (await clauses.GetAsync(id))!;
        Assert.Equal("ГОСТ 33997", clause.GostName);
        Assert.Equal("admin", clause.CreatedBy);

        // This second copy is read before the update, so it keeps the old lock value. Its later
        // update is refused with LockingException, while the fresh copy's update goes through.
        var stale = (await clauses.GetAsync(id))!;
        clause.Code = "4.3";
        Assert.True(await clauses.UpdateAsync(clause));
        Assert.Equal("4.3", (await clauses.GetAsync(id))!.Code);
        stale.Code = "4.4";
        await Assert.ThrowsAsync<LockingException>(() => clauses.UpdateAsync(stale));

        // After the delete, Get returns null rather than throwing.
        Assert.True(await clauses.DeleteAsync(id));
        Assert.Null(await clauses.GetAsync(id));
    }

    [Fact]
    public void Delete_OfARecordOthersReferTo_IsRefusedWith547AndItsLinksAreListed()
    {
        // A new laboratory already has an address that refers to it, so SQL Server refuses the
        // delete with error 547, the constraint conflict.
        var lab = Seed.NewLaboratory();
        var refused = Assert.Throws<SqlException>(() => UiExts.GetCrudService<JalriTo.Laboratory.LaboratoryModel>().DeleteAsync(lab.Id).GetAwaiter().GetResult());
        Assert.Equal(547, refused.Number);

        using var links = new Velsabex.Forms.Utils.RecordsLinksListForm(typeof(JalriTo.Laboratory.LaboratoryModel), lab.Id);
        // Reads the rows bound to the grid through its private field, since the form fills it only
        // after Show.
        List<RecordLinkModel> Rows() => ((System.ComponentModel.BindingList<RecordLinkModel>)((DevExpress.XtraGrid.GridControl)Ui.Member(links, "_grid")!).DataSource).ToList();
        // The second delegate is the condition to wait for. The list that Ui.Run returns must be
        // empty.
        Assert.Empty(Ui.Run(() => { links.Show(); return Task.CompletedTask; }, () => Rows().Count > 0));
        Assert.Contains(Rows(), r => r.TableName == "laboratories_address" && r.Id == lab.AddressId);
    }

    [Fact]
    public void AlertsJob_ShowsAnUnreadAlertUntilItIsRead()
    {
        // The job runs with ShowAlerts on and MainForm set. One more open form afterwards is the
        // alert it showed.
        Program.CurrentUser!.ShowAlerts = true;
        var alerts = new AlertService();
        var alert = new AlertModel { Header = "Поверка", Message = "Истекает поверка", Dated = DateTime.Now };
        alert.Id = alerts.InsertAsync(alert).GetAwaiter().GetResult();
        using var form = Shown(new MainForm());
        Program.MainForm = form;
        try
        {
            var before = Application.OpenForms.Count;
            // DoEvents lets the form the job opens appear in OpenForms before counting.
            new AlertsJob().Execute(null!).GetAwaiter().GetResult();
            Application.DoEvents();
            Assert.Equal(before + 1, Application.OpenForms.Count);

            // Once marked read, the alert leaves the unread list.
            alerts.SetReadAsync(alert).GetAwaiter().GetResult();
            Assert.DoesNotContain(alerts.GetUnReadListAsync().GetAwaiter().GetResult(), a => a.Id == alert.Id);
        }
        finally
        {
            // Clears the static MainForm and stops the form's scheduler so no job keeps running
            // into later facts.
            Program.MainForm = null;
            form.Scheduler?.Shutdown().GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void MainMenu_IsBuiltFromMenuPathForTheUsersRolesAndMenus()
    {
        var user = Program.CurrentUser!;
        // Keeps the current user's id and login but gives only the manager role, so the database
        // identity stays the same.
        var manager = new UserModel { Id = user.Id, Login = user.Login, Roles = [UserType.Менеджер] };
        try
        {
            using (var form = Shown(new MainForm()))
            {
                // Captions are joined as Top/Sub/Item. The administrator sees reference, settings
                // and report items.
                var items = MenuItems(form);
                Assert.Contains("Справочники/Контрагенты", items);
                Assert.Contains(items, i => i.StartsWith("Справочники/Бланки/"));
                Assert.Contains("Настройки/Статусы", items);
                Assert.Contains("Отчеты/Для ФГИС", items);
                form.Scheduler?.Shutdown().GetAwaiter().GetResult();
            }

            // A manager with visible menus set sees those only, and not the ones of other roles.
            manager.Menus = [new UsersMenuVisibleModel { UserType = UserType.Менеджер, MenuType = typeof(CustomerModel).FullName, Visible = true }];
            // With a visible-menu row set, the manager sees only that item, not the blanks or
            // statuses.
            Program.CurrentUser = manager;
            using (var form = Shown(new MainForm()))
            {
                var items = MenuItems(form);
                Assert.Contains("Справочники/Контрагенты", items);
                Assert.DoesNotContain(items, i => i.StartsWith("Справочники/Бланки"));
                Assert.DoesNotContain("Настройки/Статусы", items);
                form.Scheduler?.Shutdown().GetAwaiter().GetResult();
            }
        }
        finally
        {
            // Restores the administrator for the rest of the collection.
            Program.CurrentUser = user;
        }
    }

    [Fact]
    public void MainMenu_PathPartGivesOrderAndGroupOrRefusesABadPath()
    {
        using var form = new MainForm();
        // The private parser takes a caption and one path part and returns (order, flag, flag). A
        // bare name gives 999 and two falses. "#order" sets the order and the last flag, and ",
        // true" after it sets the middle flag. Spaces around the pieces are allowed.
        var parse = typeof(MainForm).GetMethod("GetOrderSortByPath", BindingFlags.Instance | BindingFlags.NonPublic)!;
        Tuple<int, bool, bool> Parse(string part) => (Tuple<int, bool, bool>)parse.Invoke(form, ["T", part])!;

        Assert.Equal(Tuple.Create(999, false, false), Parse("Бланки"));
        Assert.Equal(Tuple.Create(10, true, true), Parse("Отчеты # 10, true"));
        Assert.Equal(Tuple.Create(5, false, true), Parse("Отчеты#5"));
        // An empty order, a second '#', a non-numeric order or a non-boolean flag each throw an
        // ArgumentException that names the caption. Reflection wraps it in
        // TargetInvocationException.
        foreach (var bad in new[] { "Отчеты#", "Отчеты#5#6", "Отчеты#x", "Отчеты#5,да" })
        {
            var error = Assert.Throws<TargetInvocationException>(() => Parse(bad)).InnerException;
            Assert.IsType<ArgumentException>(error);
            Assert.Equal("Неправильно указан путь к меню T в части доп. параметров", error!.Message);
        }
    }

    /// <summary>
    /// Shows the form and pumps pending messages once so its load handlers run before the asserts.
    /// </summary>
    private static T Shown<T>(T form) where T : Form
    {
        form.Show();
        Application.DoEvents();
        return form;
    }

    /// <summary>The main menu as "Top/Sub/Item" captions.</summary>
    private static List<string> MenuItems(Form form)
    {
        // Finds the first MenuStrip anywhere under the form, searching depth first.
        var strip = form.Controls.Cast<Control>().SelectMany(Descendants).OfType<MenuStrip>().First();
        var items = new List<string>();
        // Adds each item, then recurses into its drop-down with the item's caption added to the
        // prefix.
        void Walk(ToolStripItemCollection collection, string prefix)
        {
            foreach (var item in collection.OfType<ToolStripMenuItem>())
            {
                items.Add(prefix + item.Text);
                Walk(item.DropDownItems, prefix + item.Text + "/");
            }
        }
        Walk(strip.Items, "");
        return items;
    }

    private static IEnumerable<Control> Descendants(Control control) =>
        new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Descendants));
}
