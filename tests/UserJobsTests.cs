/*
 * Tests for SQL-login users, role rights and menus, per-user defaults, status change history, and
 * list period, layout and copy settings. SignIn signs in the way the program starts, by swapping
 * Program.LocalSettings for a connection string that carries the given login and password. Tests
 * that act as another user replace Program.CurrentUser and, where needed, Program.LocalSettings,
 * and restore both in finally blocks. Restoring them matters because every test in the "Program"
 * collection shares that static state and runs as the admin by default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using JalriTo;
using Velsabex.Forms.Utils;
using Velsabex.Reports.QueryReports.DocClaimsQueryReport;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

[Collection("Program")]
public class UserJobsTests
{
    /// <summary>Signs in as the login with the password, as the program starts.</summary>
    internal static UserModel SignIn(string login, string password)
    {
        // Keeps the admin settings so the finally block can put them back, even when the sign-in
        // throws for a bad password or a locked login.
        var settings = Program.LocalSettings!;
        try
        {
            // Pooling is turned off so each sign-in opens a new connection. A pooled connection
            // left over from an earlier login could otherwise let an old password or a locked
            // login still appear to work.
            Program.LocalSettings = new LocalSettings { ConnectionString = new SqlConnectionStringBuilder(settings.ConnectionString) { UserID = login, Password = password, Pooling = false }.ConnectionString };
            return Program.SignInAsync().GetAwaiter().GetResult();
        }
        finally
        {
            Program.LocalSettings = settings;
        }
    }

    [Fact]
    public void J56_Users_AreSqlLoginsThatSignInChangePasswordAndGetLocked()
    {
        var users = new UsersCrudService();
        var login = "user" + Seed.Next();
        // Inserting without a password is refused with the required-field message.
        Assert.Equal("Пароль - обязательное поле", Assert.Throws<ValidationException>(() => users.InsertAsync(new UserModel { Login = login, Name = "Пётр", Type = UserType.Эксперт }).GetAwaiter().GetResult()).Message);
        // An insert with the administrator type and a short password is also refused with a
        // ValidationException; the assertion doesn't single out which rule caused it.
        Assert.Throws<ValidationException>(() => users.InsertAsync(new UserModel { Login = login, Name = "x", Type = UserType.Администратор, Password = "P4ss!" }).GetAwaiter().GetResult());
        var id = users.InsertAsync(new UserModel { Login = login, Name = "Пётр", Type = UserType.Эксперт, Password = "Old-P4ss" }).GetAwaiter().GetResult();
        // The new login signs in with its password, and the signed-in user carries the inserted id
        // and the expert type.
        Assert.Equal((id, UserType.Эксперт), (SignIn(login, "Old-P4ss").Id, SignIn(login, "Old-P4ss").Type));

        var user = users.GetAsync(id).GetAwaiter().GetResult()!;
        user.Password = "New-P4ss";
        Assert.True(users.UpdateAsync(user).GetAwaiter().GetResult());
        // After the password change, signing in with the old password fails at the SQL login with
        // a SqlException, while the new one succeeds.
        Assert.ThrowsAny<SqlException>(() => SignIn(login, "Old-P4ss"));
        Assert.Equal(id, SignIn(login, "New-P4ss").Id);

        // Locking sets Locked and blocks sign-in; unlocking lets the same password in again.
        Assert.True(users.LockUnlockAsync(id, true).GetAwaiter().GetResult());
        Assert.True(users.GetAsync(id).GetAwaiter().GetResult()!.Locked);
        Assert.ThrowsAny<SqlException>(() => SignIn(login, "New-P4ss"));
        Assert.True(users.LockUnlockAsync(id, false).GetAwaiter().GetResult());
        Assert.Equal(id, SignIn(login, "New-P4ss").Id);
        // Users can't be deleted; DeleteAsync throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => users.DeleteAsync(id).GetAwaiter().GetResult());
    }

    [Fact]
    public void AUserOtherThanAdmin_GetsTheIdsOfWhatItSaves_AndNoSignersReadNoFgisRoles()
    {
        var lab = Seed.NewLaboratory();
        var parameter = Seed.Parameter(JalriTo.Parameters.ParameterType.Строка);
        var login = "expert" + Seed.Next();
        new UsersCrudService().InsertAsync(new UserModel { Login = login, Name = "Эксперт", Type = UserType.Эксперт, Password = "Exp-3rt" }).GetAwaiter().GetResult();
        // The admin's settings and user are saved together and restored together in the finally
        // block.
        var (settings, admin) = (Program.LocalSettings!, Program.CurrentUser);
        Program.CurrentUser = SignIn(login, "Exp-3rt");
        // The expert's connection keeps the admin's PathToFiles, so only the login and password
        // change.
        Program.LocalSettings = new LocalSettings { ConnectionString = new SqlConnectionStringBuilder(settings.ConnectionString) { UserID = login, Password = "Exp-3rt" }.ConnectionString, PathToFiles = settings.PathToFiles };
        try
        {
            var doc = Seed.Id(new JalriTo.Documents.DocConditionModel { LaboratoryAddressId = lab.AddressId, Dated = DateTime.Today });
            var rows = new[] { "20", "45" }.Select(v => Seed.Id(new JalriTo.Parameters.DocConditionParameterModel { MasterId = doc, ParameterId = parameter.Id, Value = v })).ToList();
            // Saving as the expert still returns positive ids, and the second detail row gets a
            // larger id than the first.
            Assert.True(doc > 0 && rows[0] > 0 && rows[1] > rows[0]);
            Assert.Equal([doc, doc], rows.Select(r => Seed.Get<JalriTo.Parameters.DocConditionParameterModel>(r).MasterId));

            // GetApprovedUsersAsync is private and static, so it is reached by reflection and
            // invoked with a null target. The returned Task is awaited so that the refusal for a
            // claim with no signers in its checklist comes out of the task.
            var approved = typeof(Velsabex.Forms.Fgis.FgisDraftProtocolsListForm).GetMethod("GetApprovedUsersAsync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
            Assert.StartsWith("В чек-листе нет подписантов", Assert.ThrowsAny<Exception>(() => ((Task)approved.Invoke(null, [new FgisDocClaimModel { LaboratoryId = lab.Id }, null])!).GetAwaiter().GetResult()).Message);
        }
        finally
        {
            (Program.LocalSettings, Program.CurrentUser) = (settings, admin);
        }
    }

    [Fact]
    public void J57_J58_RoleRightsAndMenus_AreFilledForEveryRole_AndLimitTheSignedInUser()
    {
        // Pre-filling creates the right and menu rows for the roles, which the Single() below
        // depends on.
        new UserRoleRightsService().PreFillAsync().GetAwaiter().GetResult();
        new UsersMenuVisibleService().PreFillAsync().GetAwaiter().GetResult();
        var rights = UiExts.GetCrudService<UserRoleRightModel>();
        // Single() requires exactly one metrologist right for customers, and pre-filling makes it
        // writable.
        var right = rights.GetListAsync("x.UserType = @role AND x.ObjectType = @type", new { role = UserType.Метролог, type = typeof(CustomerModel).FullName }).GetAwaiter().GetResult().Single();
        Assert.True(right.HasWrite);
        // The administrator role has no right rows, and inserting one is refused.
        Assert.Empty(rights.GetListAsync("x.UserType = @role", new { role = UserType.Администратор }).GetAwaiter().GetResult());
        Assert.Equal("Управлять ролью администратора запрещено", Assert.ThrowsAny<Exception>(() => rights.InsertAsync(new UserRoleRightModel { UserType = UserType.Администратор, ObjectType = "x" }).GetAwaiter().GetResult()).Message);
        // Write access to customers is taken from the metrologist role before a metrologist signs
        // in.
        right.HasWrite = false;
        rights.UpdateAsync(right).GetAwaiter().GetResult();

        var login = "metrolog" + Seed.Next();
        new UsersCrudService().InsertAsync(new UserModel { Login = login, Name = "Метролог", Type = UserType.Метролог, Password = "M3tr-olog" }).GetAwaiter().GetResult();
        var metrolog = SignIn(login, "M3tr-olog");
        // The customer menu stays visible to the role after write access is removed.
        Assert.Contains(metrolog.Menus, m => m.MenuType == typeof(CustomerModel).FullName);
        var admin = Program.CurrentUser;
        Program.CurrentUser = metrolog;
        try
        {
            // As the metrologist, customers can still be read, but an insert throws
            // UnauthorizedAccessException with the role-limits text.
            Assert.NotEmpty(UiExts.GetCrudService<CustomerModel>().GetListAsync().GetAwaiter().GetResult());
            Assert.Contains("(ограничения по ролям)", Assert.Throws<UnauthorizedAccessException>(() => Seed.Id(new CustomerModel { Name = "Нельзя", BossBasis = "Устава" })).Message);
        }
        finally
        {
            Program.CurrentUser = admin;
        }
    }

    [Fact]
    public void J59_MyDefaults_AreMineAndGiveTheReportItsAddress()
    {
        var lab = Seed.NewLaboratory();
        var defaults = UiExts.GetCrudService<UsersDefaultValueModel>();
        // Looks up the current user's defaults row; a missing row is created in the if branch and
        // an existing one is updated in the else branch.
        var mine = defaults.GetListAsync("x.UserId = @Id", new { Program.CurrentUser!.Id }).GetAwaiter().GetResult().FirstOrDefault();
        if (mine == null)
            Seed.Id(mine = new UsersDefaultValueModel { UserId = -1, LaboratoryLaneId = lab.LaneId });
        else
        {
            mine.LaboratoryLaneId = lab.LaneId;
            mine.UserId = -1;
            defaults.UpdateAsync(mine).GetAwaiter().GetResult();
        }
        Assert.Equal(Program.CurrentUser.Id, Seed.Get<UsersDefaultValueModel>(mine.Id).UserId);
        using var report = new DocClaimsQueryReportForm();
        // The report's default parameters are read through its private method. The laboratory
        // address default must come from the lane saved in the user's defaults.
        var values = ((Task<Dictionary<string, object>>)Ui.Member(report, "GetParametersDefaultValuesAsync")!).GetAwaiter().GetResult();
        Assert.Equal(lab.AddressId, values["LaboratoryAddressId"]);
    }

    [Fact]
    public void J47_J48_Statuses_AndTheirChangeHistory()
    {
        var id = Seed.Id(new StatusModel { Name = "Принята", Type = StatusType.Информационный });
        var status = Seed.Get<StatusModel>(id);
        status.IsFinal = true;
        UiExts.GetCrudService<StatusModel>().UpdateAsync(status).GetAwaiter().GetResult();

        var logs = UiExts.GetCrudService<LogModel>();
        // Polls at most 100 times with 50 ms pauses, about five seconds, until the create and
        // change log rows for the status both exist.
        for (var i = 0; i < 100 && logs.GetListAsync("x.Source = 'statuses' AND x.SourceId = @id", new { id }).GetAwaiter().GetResult().Count < 2; i++)
            Thread.Sleep(50);
        using var history = new LogsListForm(typeof(StatusModel), id);
        List<LogModel> Rows() => ((System.Windows.Forms.BindingSource)Ui.Member(history, "BindingSource")!).Cast<LogModel>().ToList();
        // The history form is shown and waited on until it lists exactly the two log rows.
        Assert.Empty(Ui.Run(() => { history.Show(); return Task.CompletedTask; }, () => Rows().Count == 2));
        var rows = Rows();
        // Rows come newest first: the change, then the creation.
        Assert.Equal([LogOperationType.Изменение, LogOperationType.Создание], rows.Select(r => r.Operation));
        // The change entry records IsFinal as false, the value it had before the update.
        Assert.Contains("\"IsFinal\":false", rows[0].Data);
    }
}

/// <summary>
/// Tests that a document list keeps a per-user period and layout, and that copying a record resets
/// its identity fields.
/// </summary>
[Collection("Program")]
public class ListJobsTests
{
    [Fact]
    public void J55_Lists_KeepTheirPeriodAndLayout_AndCopyARecordAsNew()
    {
        var lab = Seed.NewLaboratory();
        // The 40-day-old record falls outside the 10-day period set below, while today's record
        // falls inside it.
        var old = Seed.Id(new JalriTo.Documents.DocConditionModel { LaboratoryAddressId = lab.AddressId, Dated = DateTime.Today.AddDays(-40) });
        var recent = Docs.Conditions(lab, DateTime.Today);
        new SysUserPeriodsService<JalriTo.Documents.DocConditionModel>().SetAsync(new PeriodModel { Start = DateTime.Today.AddDays(-10), End = DateTime.Today }).GetAwaiter().GetResult();
        using var list = new Velsabex.Forms.Documents.DocConditionListForm();
        List<JalriTo.Documents.DocConditionModel> Rows() => ((System.Windows.Forms.BindingSource)Ui.Member(list, "BindingSource")!).Cast<JalriTo.Documents.DocConditionModel>().ToList();
        // The list is shown and waited on until today's record appears; the old record must not be
        // listed.
        Assert.Empty(Ui.Run(() => { list.Show(); return Task.CompletedTask; }, () => Rows().Any(r => r.Id == recent)));
        Assert.DoesNotContain(Rows(), r => r.Id == old);

        var layouts = new SysUserLayoutsService<JalriTo.Documents.DocConditionModel>();
        // A layout saved for the document type is read back unchanged.
        layouts.SetAsync("<layout />").GetAwaiter().GetResult();
        Assert.Equal("<layout />", layouts.GetAsync().GetAwaiter().GetResult());

        var copy = UiExts.GetCrudService<JalriTo.Documents.DocConditionModel>().GetCopyAsync(recent).GetAwaiter().GetResult();
        // The copy gets a zero Id and null HeaderId, lock field and author, so saving it adds a
        // new record; the laboratory address is carried over.
        Assert.Equal((0, null, null, null, lab.AddressId), (copy.Id, copy.HeaderId, copy.OptimisticLockField, copy.CreatedBy, copy.LaboratoryAddressId));
    }
}
