/*
 * Turns the main window into an MDI host whose child forms appear as tabs through a DevExpress
 * DocumentManager, which is created on Load. On Load the form builds the main menu from model
 * types marked with MenuPathAttribute, adds fixed catalog, report and signing entries, shows or
 * hides toolbar buttons by user role, and creates the FGIS API with a callback that asks the user
 * for a token. Every added menu item and toolbar button opens its form through OpenForm, which
 * reuses an open tab with the same control name or adds a new one. After the form is first shown,
 * a Quartz scheduler runs a repeating alerts job. ShowAlert pops up alerts that can open their
 * source record or be marked read. The static PreLoad warms up heavy editors and report templates
 * while the splash screen reports progress.
 */
using System.Data;
using System.Media;
using System.Reflection;
using Velsabex.Controls;
using Velsabex.Forms.Documents;
using Velsabex.Forms.Fgis;
using Velsabex.Forms.Utils;
using Velsabex.Jobs;
using Velsabex.Reports.QueryReports.BlanksAddQueryReport;
using Velsabex.Reports.QueryReports.BlanksQueryReport;
using Velsabex.Reports.QueryReports.DocClaimsAddQueryReport;
using Velsabex.Reports.QueryReports.DocClaimsQueryReport;
using Velsabex.Reports.QueryReports.GaugeChecksQueryReport;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Laboratory;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraSpreadsheet;
using Quartz;
using Quartz.Impl;

namespace Velsabex.Forms;

public partial class MainForm : XtraForm
{
    /// <summary>
    /// Null until OnLoad creates it, so OpenForm, GetDocumentGroup and CloseAllByGroup can only be
    /// used from Load onward.
    /// </summary>
    public DevExpress.XtraBars.Docking2010.DocumentManager DocumentManager;

    /// <summary>
    /// Assigned in SetJobManagerAsync, which runs on Shown, so it is null before the form is first
    /// shown.
    /// </summary>
    public IScheduler Scheduler;

    /// <summary>
    /// The designer also subscribes MainForm_Load, so two handlers run on Load. The four toolbar
    /// buttons that get no image in the designer are given their glyphs here.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        // Must be true because OpenForm sets each child form's MdiParent to this form.
        IsMdiContainer = true;
        KeyPreview = true;
        StartPosition = FormStartPosition.CenterScreen;
        WindowState = FormWindowState.Maximized;
        Load += OnLoad;
        Shown += OnShown;
        
        ClaimsImportToolbarBtn.ImageOptions.Image = Properties.Resources.claims_import_32;
        CheckListsToolbarBtn.ImageOptions.Image = Properties.Resources.checklist_32;
        FgisToolbarBtn.ImageOptions.Image = Properties.Resources.logo_32;
        CatalogToolbarBtn.ImageOptions.Image = Properties.Resources.vehicles_32;
        
    }
    /// <summary>
    /// Static, so it can be read without a reference to the form. It is true while Windows is
    /// asking to end the session and goes back to false if the end is cancelled.
    /// </summary>
    internal static bool SessionEnding { get; private set; }


    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 0x0011) // WM_QUERYENDSESSION
        {
            // Пользователь или система запросали закрытие.
            SessionEnding = true;
        }
        else if (m.Msg == 0x0016 && m.WParam == IntPtr.Zero) // WM_ENDSESSION с параметром 0 — отмена завершения
        {
            // Завершение отменено, можно сбросить флаг
            SessionEnding = false;
        }

        // The flag only watches the messages. Every message, including the session-end ones, still
        // goes through the base handler.
        base.WndProc(ref m);
    }

    /// <summary>
    /// Starts the default Quartz scheduler and schedules AlertsJob. The first run is 30 seconds
    /// from now, then it repeats every 5 minutes with no end. For example, if the form is shown at
    /// 10:00:00, runs happen at 10:00:30, 10:05:30, 10:10:30 and so on. Shown fires once per form,
    /// so the job is registered once; registering the same identity again on the same scheduler
    /// would be rejected by Quartz.
    /// </summary>
    private async Task SetJobManagerAsync()
    {
        Scheduler = await StdSchedulerFactory.GetDefaultScheduler();
        await Scheduler.Start();

        IJobDetail alertsJob = JobBuilder.Create<AlertsJob>().WithIdentity("alertsJob", "group1").Build();
        ITrigger alertsJobTrigger = TriggerBuilder.Create().WithIdentity("alertsTrigger", "group1")
            .StartAt(DateTimeOffset.Now.AddSeconds(30))
            .WithSimpleSchedule(scheduleBuilder => scheduleBuilder.WithIntervalInMinutes(5).RepeatForever())
            .Build();
        await Scheduler.ScheduleJob(alertsJob, alertsJobTrigger);
    }

    /// <summary>
    /// Finds the tab group whose AccessibleName equals the GUID string that OpenForm returned when
    /// it created that group. Returns null when the view is not tabbed or when no group matches,
    /// for example after the group has closed.
    /// </summary>
    internal DevExpress.XtraBars.Docking2010.Views.Tabbed.DocumentGroup GetDocumentGroup(string guid)
    {
        if (DocumentManager.View is DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView group)
            return group.DocumentGroups.FirstOrDefault(f => f.AccessibleName == guid);
        return null;
    }

    /// <summary>
    /// Does nothing when the controller is not a tabbed one.
    /// </summary>
    internal void CloseAllByGroup(DevExpress.XtraBars.Docking2010.Views.Tabbed.DocumentGroup group)
    {
        if (DocumentManager.View.Controller is not DevExpress.XtraBars.Docking2010.Views.Tabbed.ITabbedViewController controller)
            return;
        // Items is copied to an array first because each Close removes a document from the group,
        // which would change the collection during the loop.
        foreach (DevExpress.XtraBars.Docking2010.Views.BaseDocument document in group.Items.ToArray())
            controller.Close(document);
    }
    
    /// <summary>
    /// A tab is identified by controlName plus "FormCtrl", with form.Name used when controlName is
    /// blank. If such a tab already exists, the form passed in is never shown, the old tab is
    /// activated, and null is returned. Calling it twice with "DocClaimListForm" therefore gives
    /// one tab. Callers that want a new tab each time add a GUID to the name. When a new tab is
    /// created, the result is the GUID of a new group (isNewGroup, which takes precedence), the
    /// AccessibleName of the given group, or null.
    /// </summary>
    internal string OpenForm(Form form, string controlName = null, bool isNewGroup = false, DevExpress.XtraBars.Docking2010.Views.Tabbed.DocumentGroup group = null)
    {
        if (form == null)
            return null;
        
        if (string.IsNullOrWhiteSpace(controlName))
            controlName = form.Name;
        var ctrlName = controlName + "FormCtrl";
        string groupGuid = null;
        DevExpress.XtraBars.Docking2010.Views.BaseDocument doc = DocumentManager.View.Documents.FirstOrDefault(f => f.Control.Name == ctrlName);
        if (doc == null)
        {
            form.MdiParent = this;
            
            // AddDocument wraps the form in a tab. Its control is then renamed so that the lookup
            // above finds it next time.
            doc = DocumentManager.View.AddDocument(form);
            doc.Control.Name = ctrlName;
            form.Show();

            if (DocumentManager.View.Controller is DevExpress.XtraBars.Docking2010.Views.Tabbed.ITabbedViewController tabController)
            {

                if (doc is DevExpress.XtraBars.Docking2010.Views.Tabbed.Document tabDoc)
                {
                    if (DocumentManager.View is DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView tabView)
                    {
                        if (isNewGroup)
                        {
                            // Moves the new tab into a new horizontal group. The group is then
                            // found again by membership and tagged with a fresh GUID, which
                            // GetDocumentGroup later matches and which callers can use to dock
                            // more forms beside it.
                            tabController.CreateNewDocumentGroup(tabDoc, Orientation.Horizontal);
                            var docGrp = tabView.DocumentGroups.FirstOrDefault(f => f.Items.Contains(tabDoc));
                            if (docGrp != null)
                            {
                                groupGuid = Guid.NewGuid().ToString();
                                docGrp.AccessibleName = groupGuid;
                            }
                        }
                        else if(group != null)
                        {
                            // The group's existing AccessibleName is returned. It is null if the
                            // group was not created by OpenForm.
                            tabController.Dock(tabDoc, group);
                            groupGuid = group.AccessibleName;
                        }
                    }
                }
            }

        }
        else
        {
            // isNewGroup and group are ignored when the tab already exists.
            DocumentManager.View.Controller.Activate(doc);
        }

        return groupGuid;
    }
    
    private void OnLoad(object sender, EventArgs e)
    {
        // Created first so that it already exists before any menu click or the deferred
        // sign-station opening below.
        DocumentManager = new DevExpress.XtraBars.Docking2010.DocumentManager { MdiParent = this, View = new DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView() };

        // Runs before the fixed items. AddMenuItem finds its root menu by caption among the items
        // and re-sorts the menu after each addition.
        FillMainMenu();

        // An empty menu list means no restrictions. Otherwise a substring match on any granted
        // MenuType is enough to get the catalog entry.
        if (Program.CurrentUser.Menus.Count == 0 || Program.CurrentUser.Menus.Any(a => a.MenuType.Contains("VehicleBrandModel")))
        {
            AddMenuItem("Транспортные средства", "Каталог", "vehicle_catalog", () =>
            {
                var vehicleCatalogForm = new VehicleCatalogForm();
                OpenForm(vehicleCatalogForm, "VehicleCatalogForm");

            }, -1);
        }

        // The last argument becomes the order stored in the item's Tag for OrderBarSubMenu. The
        // report entries use -1, 0 and 1, and the gauge-check report also sets beginGroup to true.
        AddMenuItem("Отчеты", "Для ФГИС", "DocClaimsQueryReportForm", () =>
        {
            var reportForm = new DocClaimsQueryReportForm();
            OpenForm(reportForm, "DocClaimsQueryReportForm");
        }, -1);
        
        AddMenuItem("Отчеты", "Для ФГИС (расширенный)", "DocClaimsAddQueryReportForm", () =>
        {
            var reportForm = new DocClaimsAddQueryReportForm();
            OpenForm(reportForm, "DocClaimsAddQueryReportForm");
        }, -1);
        
        AddMenuItem("Отчеты", "Бланки (основные)", "BlanksQueryReportForm", () =>
        {
            var reportForm = new BlanksQueryReportForm();
            OpenForm(reportForm, "BlanksQueryReportForm");
        }, -1);
        
        AddMenuItem("Отчеты", "Бланки (дополнительные)", "BlanksAddQueryReportForm", () =>
        {
            var reportForm = new BlanksAddQueryReportForm();
            OpenForm(reportForm, "BlanksAddQueryReportForm");
        }, -1);
        
        AddMenuItem("Отчеты", "Поверки оборудования", "GaugeChecksQueryReportForm", () =>
            {
                var reportForm = new GaugeChecksQueryReportForm();
                OpenForm(reportForm, "GaugeChecksQueryReportForm");
            },
            0,
            true);
        
        AddMenuItem("Отчеты", "Календарь поверок", "GaugeChecksCalendarForm", () =>
        {
            var reportForm = new GaugeChecksCalendarForm();
            OpenForm(reportForm, "GaugeChecksCalendarForm");
        },1);

        
        // Users with either of the two rights get the signing entry, and also keep every toolbar
        // button, because the role filtering below is skipped for them.
        if (Program.CurrentUser.HasRight(UserType.SignStationHeaders) || Program.CurrentUser.HasRight(UserType.LaboratoryHead))
        {
            AddMenuItem("Документы", "Станция подписи", "SignStationForm", () =>
                {
                    var form = new Sign.SignStationForm(false);
                    OpenForm(form, "SignStationForm");
                },
                1001);
            
            if (Program.LocalSettings.SignStation)
            {
                // BeginInvoke puts the opening on the message queue, so it runs after Load has
                // finished. The constructor gets true here and false from the menu item, but both
                // use the same tab name, so only one sign-station tab can exist.
                BeginInvoke(() =>
                {
                    var form = new Sign.SignStationForm(true);
                    OpenForm(form, "SignStationForm");
                });
            }
        }

        // First all six buttons are hidden and disabled. Then each button listed for any of the
        // user's roles is turned back on. Roles missing from the dictionary grant nothing. For
        // example, roles CaptureHeaders and Gis show every button except CheckLists. A button
        // listed under two roles is simply enabled twice.
        if (!Program.CurrentUser.HasRight(UserType.SignStationHeaders) && !Program.CurrentUser.HasRight(UserType.LaboratoryHead))
        {
            var defaultButtons = new HashSet<BarLargeButtonItem>
            {
                ClaimsImportToolbarBtn,
                CatalogToolbarBtn,
                ClaimsToolbarBtn,
                CheckListsToolbarBtn,
                LaboratoryConditionsToolbarBtn,
                FgisToolbarBtn
            };

            var permissions = new Dictionary<UserType, HashSet<BarLargeButtonItem>>
            {
                [UserType.CaptureHeaders] = new()
                {
                    ClaimsImportToolbarBtn,
                    CatalogToolbarBtn,
                    ClaimsToolbarBtn,
                    LaboratoryConditionsToolbarBtn
                },
                [UserType.CkechListsHeaders] = new()
                {
                    CheckListsToolbarBtn
                },
                [UserType.ConditionsHeaders] = new()
                {
                    LaboratoryConditionsToolbarBtn
                },
                [UserType.Gis] = new()
                {
                    FgisToolbarBtn
                }
            };

            foreach (var item in defaultButtons)
            {
                item.Visibility = BarItemVisibility.Never;
                item.Enabled = false;
            }

            // Включаем кнопки по ролям пользователя
            foreach (var role in Program.CurrentUser.Roles)
            {
                if (!permissions.TryGetValue(role, out var buttons))
                    continue;

                foreach (var item in buttons)
                {
                    item.Enabled = true;
                    item.Visibility = BarItemVisibility.Always;
                }
            }
        }
        
        // Created last, with GetFgisTokenFunc as the callback that supplies tokens and Program.Log
        // for logging.
        Program.FgisBiApi = new FgisLibV2.FgisBiApi("fgis.fsa.gov.ru", GetFgisTokenFunc, Program.Log);
    }

    /// <summary>
    /// The scheduler starts only after the window is visible, so Load is not held up by it.
    /// </summary>
    private async void OnShown(object sender, EventArgs e)
    {
        await SetJobManagerAsync();
    }

    /// <summary>
    /// Looks up the laboratory whose LicenseNo matches the request. If none is found, it shows an
    /// error and sets Skip with no token. Otherwise it asks for a token in TokenForm, whose title
    /// gets the lab name and license appended. OK fills Token and clears Skip, Cancel sets Skip
    /// with no token, and any other dialog result throws ArgumentOutOfRangeException.
    /// </summary>
    private async Task GetFgisTokenFunc(FgisLibV2.FgisGetTokenArgs arg)
    {
        // arg is passed as the parameter object and carries LaboratoryRegNumber, the name used by
        // the @LaboratoryRegNumber placeholder. The ?. keeps a null list from throwing; it just
        // counts as not found.
        var lab = (await ((IBaseCrudService<LaboratoryModel>)UiExts.GetCrudService<LaboratoryModel>()).GetListAsync(" LicenseNo = @LaboratoryRegNumber ", arg))?.FirstOrDefault();
        if (lab == null)
        {
            XtraMessageBox.Show($"Не найдена лаборатория '{arg.LaboratoryRegNumber}' в справочнике лабораторий", "Ошибка получения токена", MessageBoxButtons.OK, MessageBoxIcon.Error);
            arg.Token = null;
            arg.Skip = true;
            return;
        }
        var frm = new TokenForm();
        frm.Text = $"{frm.Text}: {lab.Name} {lab.LicenseNo}";
        switch (frm.ShowDialog())
        {
            case DialogResult.OK:
                arg.Token = frm.Token;
                arg.Skip = false;
                break;
            case DialogResult.Cancel:
                arg.Token = null;
                arg.Skip = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The root is matched by caption, ignoring case, against every item of the bar manager. If it
    /// is missing or is not a submenu, an exception is thrown. The Tag is an (order, beginGroup)
    /// tuple of the same shape FillMainMenu uses, so OrderMainMenu can sort both kinds of entries
    /// together.
    /// </summary>
    private void AddMenuItem(string rootCaption, string caption, string name, Action itemClick, int order = 999, bool beginGroup = false)
    {
        if (BarMng.Items.FirstOrDefault(f => f.Caption.Equals(rootCaption, StringComparison.InvariantCultureIgnoreCase)) is not BarSubItem subMenu)
        {
            throw new Exception($"Меню {rootCaption} не найдено");
        }

        subMenu.BeginUpdate();
        var barBtn = new BarButtonItem(BarMng, caption) { Name = "sub_" + name + "_menu", Tag = new Tuple<int, bool>(order, beginGroup) };
        barBtn.ItemClick += (_, _) =>
        {
            itemClick?.Invoke();
        };
        subMenu.AddItem(barBtn);
        subMenu.EndUpdate();
        // The whole menu is re-sorted after each added item, so the order holds whichever of these
        // calls runs last.
        OrderMainMenu();
    }

    /// <summary>
    /// Static, so it can run before the form exists. The report template warm-up is started first
    /// so it runs in the background while the controls below are built. All of them are disposed at
    /// the end of the method by the using declarations.
    /// </summary>
    public static void PreLoad()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        // Запускаем прогрев шаблонов в фоне (не UI)
        var reportsWarmup = ReportsWarmup.Start();
        
        SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message, "Загрузка компонент...");
        using var frm = new ClaimsImportForm();
        
        using var baseForm = new BaseRecordForm<LogModel>(new BaseCrudService<LogModel>());
        SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message, "Загрузка редакторов...");
        using var richEditServer = new RichEditDocumentServer();
        using var excelEdit = new SpreadsheetControl();
        // Так приложение инициализирует Excel движок
        using var preloadXlsxStream = new MemoryStream(Properties.Resources.preload_xlsx);
        // The cast to Stream selects the stream overload of LoadDocument. Loading the embedded
        // workbook and, below, the embedded document is what starts the spreadsheet and rich-edit
        // engines.
        excelEdit.LoadDocument((Stream)preloadXlsxStream, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
        using var richEdit = new RichEditControl();
        using var preloadDocxStream = new MemoryStream(Properties.Resources.preload_docx);
        richEdit.LoadDocument((Stream)preloadDocxStream, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
        SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message, "Загрузка средств просмотра...");
        using var picEdit = new PictureEdit();
        using var pdfViewer = new PdfViewer();
        
        SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message, "Загрузка календаря...");
        GaugeChecksCalendarForm.Preload();
        SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message, "Загрузка динамических сборок...");
        RoslynCodeService.Preload();
        // Дожидаемся завершения прогрева шаблонов
        if (!reportsWarmup.IsCompleted)
        {
            SplashScreenManager.Default.SendCommand(SplashScreenCommand.Message,
                "Подготовка формирования документов...");
            // Waits at most 10 seconds. The result of Wait is not checked, so loading continues
            // whether or not the warm-up has finished.
            reportsWarmup.Wait(TimeSpan.FromSeconds(10));
        }

        sw.Stop();
    }
    
    /// <summary>
    /// Only the top-level submenus of the menu bar that have at least one link are passed to
    /// OrderBarSubMenu.
    /// </summary>
    private void OrderMainMenu()
    {
        foreach (LinkPersistInfo link in MenuBar.LinksPersistInfo)
        {
            if (link.Item is BarSubItem subMenu)
            {
                if (subMenu.ItemLinks.Any())
                    subMenu.OrderBarSubMenu();
            }
        }
    }
    
    /// <summary>
    /// Обработка части { #300,false } , если отсутствует - возвращает умолчания : 999, false
    /// </summary>
    /// <exception cref="ArgumentException"></exception>
    private Tuple<int, bool, bool> GetOrderSortByPath(string typeName, string part)
    {
        // These are the defaults returned when the part has no '#'. Item3 reports whether
        // parameters were present, so that FillMainMenu re-tags an existing submenu only when it
        // is given parameters explicitly. For example, "Reports" gives (999, false, false).
        int orderSort = 999;
        bool beginGroup = false;
        bool hasSortParams = false;
        if (part.Contains('#'))
        {
            // Empty entries are dropped, so "#5" yields one piece and throws, while "A#1#2" yields
            // three pieces and throws too. "Docs#300" yields ["Docs", "300"].
            string[] sortPart = part.Split('#', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (sortPart.Length != 2)
            {
                throw new ArgumentException($"Неправильно указан путь к меню {typeName} в части доп. параметров");
            }

            string sortParams = "999";
            string beginGroupParam = "false";
            if (sortPart[1].Contains(','))
            {
                // "300,true" gives order 300 with beginGroup true, and "300, true" gives the same
                // because entries are trimmed. "300,true,x" has three values and throws.
                var sortParamsArr = sortPart[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (sortParamsArr.Length != 2)
                {
                    throw new ArgumentException($"Неправильно указан путь к меню {typeName} в части доп. параметров");
                }
                sortParams = sortParamsArr[0];
                beginGroupParam = sortParamsArr[1];
            }
            else
            {
                sortParams = sortPart[1];
            }
            
            if(!int.TryParse(sortParams, out orderSort))
            {
                throw new ArgumentException($"Неправильно указан путь к меню {typeName} в части доп. параметров");
            }

            // bool.TryParse ignores case, so "True" is accepted. A value such as "yes" throws.
            if (!bool.TryParse(beginGroupParam, out beginGroup))
            {
                throw new ArgumentException($"Неправильно указан путь к меню {typeName} в части доп. параметров");
            }
            
            hasSortParams = true;
        }

        return new Tuple<int, bool, bool>(orderSort, beginGroup, hasSortParams);
    }
    
    /// <summary>
    /// Every path is split on "|". The first part is the Name of a designer root menu; AddMenuItem
    /// matches by caption instead. Each later part is one nested submenu level, created if missing.
    /// The button goes into the last level. For example, "DocMenu|Registers#10" puts the button
    /// into a "Registers" submenu under DocMenu with order 10. "DocMenu" alone puts it directly
    /// into DocMenu. The button caption comes from the attribute's Caption or the type's business
    /// name, not from the path.
    /// </summary>
    private void FillMainMenu()
    {
        // Picks the first loaded assembly whose full name starts with "JalriTo"; if none is
        // loaded yet the result is null and the next line throws, so the models assembly must
        // already be loaded when the form loads.
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(f => f.FullName.StartsWith(nameof(JalriTo)));
        var onLoadModelTypes = assembly.GetTypesWithCustomAttribute<MenuPathAttribute>().ToList();
        var modelTypes = onLoadModelTypes;
        // An empty menu list for the user means no restriction: every type carrying
        // MenuPathAttribute becomes a menu item. Otherwise only types whose FullName exactly
        // matches a granted MenuType are kept, and the types given to roles (never in the menu
        // list) are left to their roles below.
        if (Program.CurrentUser.Menus.Count > 0)
            modelTypes = onLoadModelTypes.Where(w => w.GetCustomAttribute<MenuPathAttribute>()!.UserTypes != null || Program.CurrentUser.Menus.Any(a => a.MenuType == w.FullName)).ToList();
        foreach (var menuPathType in modelTypes)
        {
            var menuPathAttr = menuPathType.GetCustomAttribute<MenuPathAttribute>();
            // Types whose attribute has no path get no menu item even when they are allowed.
            if (string.IsNullOrWhiteSpace(menuPathAttr?.Path))
                continue;
            //работаем с FormType

            if (menuPathAttr.FormType == MenuFormType.CustomForm)
            {
                // The exception leaves FillMainMenu, so the remaining types get no menu items and
                // OnLoad stops here.
                throw new NotImplementedException("Не реализовано CustomFormType");
            }

            if (menuPathAttr.UserTypes != null && !Program.CurrentUser.HasRight(menuPathAttr.UserTypes))
                continue;
            
            var pathParts = menuPathAttr.Path.Split("|", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (pathParts.Length == 0)
            {
                continue;
            }
            
            // A missing root shows one message per affected type, and that type is skipped.
            if (BarMng.Items.FirstOrDefault(f => f.Name == pathParts[0]) is not BarSubItem subMenu)
            {
                XtraMessageBox.Show($"Для {menuPathType.Name} не найдено головное меню {pathParts[0]}");
                continue;
            }

            for (int i = 1; i < pathParts.Length; i++)
            {
                //сортировка и группировка
                var orderSortBuilder = GetOrderSortByPath(menuPathType.Name, pathParts[i]); //Tuple<int, bool, bool>
                string menuName = pathParts[i];
                var hashIndex = pathParts[i].IndexOf('#');
                if (hashIndex >= 0)
                {
                    menuName = pathParts[i].Substring(0, hashIndex).TrimEnd();
                }
                
                BarSubItem existSubMenu = null;
                // Submenus are matched by caption, ignoring case, so types with the same path
                // share one submenu. Its Tag is replaced only when this part has '#' parameters,
                // so the last such type processed decides its order.
                foreach (var item in subMenu.ItemLinks)
                {
                    if(item.Item is BarSubItem subMenuItem && String.Equals(subMenuItem.Caption, menuName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        existSubMenu = subMenuItem;
                        break;
                    }
                }

                if (existSubMenu != null)
                {
                    subMenu = existSubMenu;
                    if (orderSortBuilder.Item3)
                    {
                        subMenu.Tag = new Tuple<int, bool>(orderSortBuilder.Item1, orderSortBuilder.Item2);
                    }
                }
                else
                {
                    subMenu.BeginUpdate();
                    var newSubMenu = new BarSubItem(BarMng, menuName)
                    {
                        Name = $"sub_{subMenu.Name}_{i}",
                        Tag = new Tuple<int, bool>(orderSortBuilder.Item1, orderSortBuilder.Item2)
                    };
                    subMenu.AddItem(newSubMenu);
                    subMenu.EndUpdate();
                    subMenu = newSubMenu;
                }
            }

            subMenu.BeginUpdate();
            string barBtnName = string.IsNullOrWhiteSpace(menuPathAttr.Caption) ? menuPathType.GetBusinessName() : menuPathAttr.Caption;
            var barBtn = new BarButtonItem(BarMng, barBtnName) { Name = menuPathType.GetTableViewName() + "_menu", Tag = new Tuple<int, bool>(menuPathAttr.Order, menuPathAttr.BeginGroup) };
            // The handler captures this iteration's type and attribute. Form types other than
            // ListForm and RecordForm do nothing when clicked.
            barBtn.ItemClick += (_, _) =>
            {
                if (menuPathAttr.FormType == MenuFormType.ListForm)
                {
                    var x = menuPathType.GetListForm();
                    // The name is fixed per type, so clicking again activates the existing list
                    // tab.
                    OpenForm(x, menuPathType.GetTableViewName() + "_listform");
                }
                else if (menuPathAttr.FormType == MenuFormType.RecordForm)
                {
                    var serviceType = menuPathType.GetCrudServiceType();
                    var service = Activator.CreateInstance(serviceType);
                    if (service == null)
                        return;

                    var method = typeof(UiExts).GetMethod(nameof(UiExts.GetRecordForm));
                    if (method == null)
                        return;

                    // GetRecordForm is generic, so it is closed over the model type at run time
                    // and called as a static method with null and the service wrapped in an object
                    // array.
                    var generic = method.MakeGenericMethod(menuPathType);
                    var invokeParams = new object[] { null, new object[] { service } };
                    var result = generic.Invoke(null, invokeParams);
                    if (result == null)
                        return;

                    var form = (XtraForm)result;
                    // The GUID makes every click open a separate record tab.
                    OpenForm(form, $"{menuPathType.GetTableViewName()}_recordform_{Guid.NewGuid():N}");
                }
            };
            subMenu.AddItem(barBtn);
            subMenu.EndUpdate();
        }
        
        // Runs once more after all types are added, so submenus created here are sorted as well.
        OrderMainMenu();
    }
    
    private void MainForm_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// These handlers use fixed names, so each opens at most one tab and later clicks activate it.
    /// </summary>
    private void CheckListsToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var docChecklistListForm = new DocChecklistListForm();
        OpenForm(docChecklistListForm, "DocChecklistListForm");
    }

    private void ClaimsImportToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var claimsImportForm = new ClaimsImportForm();
        // The GUID suffix gives a new tab on every click instead of reusing one.
        OpenForm(claimsImportForm, $"{nameof(ClaimsImportForm)}_{Guid.NewGuid():N}");
    }

    private void ClaimsToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var docClaimListForm = new DocClaimListForm();
        OpenForm(docClaimListForm, "DocClaimListForm");
    }

    private void LaboratoryConditionsToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var docConditionListForm = new DocConditionListForm();
        OpenForm(docConditionListForm, "DocConditionListForm");
    }
    
    private void CatalogToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var vehicleCatalogForm = new VehicleCatalogForm();
        // Uses the same name as the catalog menu item, so the button and the menu entry share one
        // tab.
        OpenForm(vehicleCatalogForm, "VehicleCatalogForm");
    }

    private void FgisBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var fgisDraftProtocolsListForm = new FgisDraftProtocolsListForm();
        OpenForm(fgisDraftProtocolsListForm, "FgisDraftProtocolsListForm");
    }

    /// <summary>
    /// Each call builds its own AlertControl. A null alert shows nothing.
    /// </summary>
    public void ShowAlert(AlertModel alert)
    {
        if (alert == null)
            return;
        
        AlertControl ac = new AlertControl();
        ac.ShowPinButton = false;
        ac.AlertClick += (a, args) =>
        {
            // Clicking opens the source record only when Source maps to a model type that has a
            // CRUD service. The record form gets the service and SourceId.
            if (string.IsNullOrWhiteSpace(alert.Source) || alert.SourceId <= 0)
                return;
            var sourceType = alert.Source.TableNameToType();
            if (sourceType == null) return;
            var serviceType = sourceType.GetCrudServiceType();
            if (serviceType == null)
                return;
                    
            var service = Activator.CreateInstance(serviceType);
            if (service == null)
                return;

            var method = typeof(UiExts).GetMethod(nameof(UiExts.GetRecordForm));
            if (method == null)
                return;

            var generic = method.MakeGenericMethod(sourceType);
            var invokeParams = new object[] { null, new object[] { service, alert.SourceId } };
            var result = generic.Invoke(null, invokeParams);
            if (result == null)
                return;

            var form = (XtraForm)result;
            // The tab name combines the form type, the source type and the id, so clicking again
            // for the same record reuses its tab. The alert closes only after a form has been
            // opened.
            Program.MainForm.OpenForm(form, $"{form.GetType().Name}_{sourceType.Name}_{alert.SourceId}");
            args.AlertForm?.Close();
        };

        var helpButton = new AlertButton(Properties.Resources.check_mark_16);
        helpButton.Hint = "Прочитано";
        helpButton.Name = "checkedBtn";
        ac.Buttons.Add(helpButton);
        ac.ButtonClick += async (_, args) =>
        {
            // The name "checkedBtn" is what links this handler to the button added above. Other
            // buttons are ignored.
            if (args.ButtonName != "checkedBtn")
                return;
                    
            AlertService alertService = new AlertService(); 
            // The popup closes only after the read flag has been saved.
            await alertService.SetReadAsync(alert);
            args.AlertForm?.Close();
        };
        // Show a simple alert.

        Bitmap img = Properties.Resources.info_32;
        // The default info image is replaced only for the claim error-check alert type.
        if (alert.Type == AlertType.DocClaimErrorsCheck)
            img = Properties.Resources.checks_32;
        
        SystemSounds.Asterisk.Play();
        ac.Show(this, alert.Header, alert.Message, img);
    }
}
