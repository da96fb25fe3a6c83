namespace Velsabex.Forms;

partial class MainForm
{
    private System.ComponentModel.IContainer components;
    internal DevExpress.XtraBars.BarManager BarMng;
    private DevExpress.XtraBars.Bar Toolbar;
    private DevExpress.XtraBars.Bar MenuBar;
    private DevExpress.XtraBars.Bar StatusBar;
    private DevExpress.XtraBars.BarDockControl barDockControlTop;
    private DevExpress.XtraBars.BarDockControl barDockControlBottom;
    private DevExpress.XtraBars.BarDockControl barDockControlLeft;
    private DevExpress.XtraBars.BarDockControl barDockControlRight;
    private DevExpress.XtraBars.BarSubItem RefMenu;
    private DevExpress.XtraBars.BarSubItem DocMenu;
    private DevExpress.XtraBars.BarSubItem ReportMenu;
    private DevExpress.XtraBars.BarSubItem SettingsMenu;
    private DevExpress.XtraBars.BarLargeButtonItem ClaimsToolbarBtn;
    private DevExpress.XtraBars.BarLargeButtonItem LaboratoryConditionsToolbarBtn;
    private DevExpress.XtraBars.BarLargeButtonItem ClaimsImportToolbarBtn;
    private DevExpress.XtraBars.BarLargeButtonItem CheckListsToolbarBtn;
    private DevExpress.XtraBars.BarLargeButtonItem FgisToolbarBtn;
    private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager1;
    private DevExpress.XtraBars.BarLargeButtonItem CatalogToolbarBtn;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        splashScreenManager1 = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(global::Velsabex.Forms.Utils.LoadingWaitForm), true, true);
        BarMng = new DevExpress.XtraBars.BarManager(components);
        Toolbar = new DevExpress.XtraBars.Bar();
        ClaimsImportToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        CatalogToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        ClaimsToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        CheckListsToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        LaboratoryConditionsToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        FgisToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
        MenuBar = new DevExpress.XtraBars.Bar();
        RefMenu = new DevExpress.XtraBars.BarSubItem();
        DocMenu = new DevExpress.XtraBars.BarSubItem();
        ReportMenu = new DevExpress.XtraBars.BarSubItem();
        SettingsMenu = new DevExpress.XtraBars.BarSubItem();
        StatusBar = new DevExpress.XtraBars.Bar();
        barDockControlTop = new DevExpress.XtraBars.BarDockControl();
        barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
        barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
        barDockControlRight = new DevExpress.XtraBars.BarDockControl();
        ((System.ComponentModel.ISupportInitialize)BarMng).BeginInit();
        SuspendLayout();
        // 
        // splashScreenManager1
        // 
        splashScreenManager1.ClosingDelay = 5000;
        // 
        // BarMng
        // 
        BarMng.Bars.AddRange(new DevExpress.XtraBars.Bar[] { Toolbar, MenuBar, StatusBar });
        BarMng.DockControls.Add(barDockControlTop);
        BarMng.DockControls.Add(barDockControlBottom);
        BarMng.DockControls.Add(barDockControlLeft);
        BarMng.DockControls.Add(barDockControlRight);
        BarMng.Form = this;
        BarMng.Items.AddRange(new DevExpress.XtraBars.BarItem[] { RefMenu, DocMenu, ReportMenu, SettingsMenu, ClaimsToolbarBtn, LaboratoryConditionsToolbarBtn, ClaimsImportToolbarBtn, CheckListsToolbarBtn, FgisToolbarBtn, CatalogToolbarBtn });
        BarMng.MainMenu = MenuBar;
        BarMng.MaxItemId = 10;
        BarMng.StatusBar = StatusBar;
        // 
        // Toolbar
        // 
        Toolbar.BarName = "Инструменты";
        Toolbar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
        Toolbar.DockCol = 0;
        Toolbar.DockRow = 1;
        Toolbar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
        Toolbar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] { new DevExpress.XtraBars.LinkPersistInfo(ClaimsImportToolbarBtn), new DevExpress.XtraBars.LinkPersistInfo(CatalogToolbarBtn, true), new DevExpress.XtraBars.LinkPersistInfo(ClaimsToolbarBtn, true), new DevExpress.XtraBars.LinkPersistInfo(CheckListsToolbarBtn), new DevExpress.XtraBars.LinkPersistInfo(LaboratoryConditionsToolbarBtn, true), new DevExpress.XtraBars.LinkPersistInfo(FgisToolbarBtn, true) });
        Toolbar.OptionsBar.AllowQuickCustomization = false;
        Toolbar.OptionsBar.DisableClose = true;
        Toolbar.OptionsBar.DisableCustomization = true;
        Toolbar.OptionsBar.DrawDragBorder = false;
        Toolbar.OptionsBar.UseWholeRow = true;
        Toolbar.Text = "Tools";
        // 
        // ClaimsImportToolbarBtn
        // 
        ClaimsImportToolbarBtn.Caption = "Помощник";
        ClaimsImportToolbarBtn.Id = 6;
        ClaimsImportToolbarBtn.Name = "ClaimsImportToolbarBtn";
        ClaimsImportToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        ClaimsImportToolbarBtn.ItemClick += ClaimsImportToolbarBtn_ItemClick;
        // 
        // CatalogToolbarBtn
        // 
        CatalogToolbarBtn.Caption = "Каталог ТС";
        CatalogToolbarBtn.Id = 9;
        CatalogToolbarBtn.Name = "CatalogToolbarBtn";
        CatalogToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        CatalogToolbarBtn.ItemClick += CatalogToolbarBtn_ItemClick;
        // 
        // ClaimsToolbarBtn
        // 
        ClaimsToolbarBtn.Caption = "Документы\n заявителей";
        ClaimsToolbarBtn.Id = 4;
        ClaimsToolbarBtn.ImageOptions.Image = global::Velsabex.Properties.Resources.claim_32;
        ClaimsToolbarBtn.Name = "ClaimsToolbarBtn";
        ClaimsToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        ClaimsToolbarBtn.ItemClick += ClaimsToolbarBtn_ItemClick;
        // 
        // CheckListsToolbarBtn
        // 
        CheckListsToolbarBtn.Caption = "Чек-листы";
        CheckListsToolbarBtn.Id = 7;
        CheckListsToolbarBtn.Name = "CheckListsToolbarBtn";
        CheckListsToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        CheckListsToolbarBtn.ItemClick += CheckListsToolbarBtn_ItemClick;
        // 
        // LaboratoryConditionsToolbarBtn
        // 
        LaboratoryConditionsToolbarBtn.Caption = "Условия";
        LaboratoryConditionsToolbarBtn.Id = 5;
        LaboratoryConditionsToolbarBtn.ImageOptions.Image = global::Velsabex.Properties.Resources.weather_32;
        LaboratoryConditionsToolbarBtn.Name = "LaboratoryConditionsToolbarBtn";
        LaboratoryConditionsToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        LaboratoryConditionsToolbarBtn.ItemClick += LaboratoryConditionsToolbarBtn_ItemClick;
        // 
        // FgisToolbarBtn
        // 
        FgisToolbarBtn.Caption = "ФГИС ";
        FgisToolbarBtn.Id = 8;
        FgisToolbarBtn.Name = "FgisToolbarBtn";
        FgisToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        FgisToolbarBtn.ItemClick += FgisBtn_ItemClick;
        // 
        // MenuBar
        // 
        MenuBar.BarName = "Главное меню";
        MenuBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
        MenuBar.DockCol = 0;
        MenuBar.DockRow = 0;
        MenuBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
        MenuBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] { new DevExpress.XtraBars.LinkPersistInfo(RefMenu), new DevExpress.XtraBars.LinkPersistInfo(DocMenu), new DevExpress.XtraBars.LinkPersistInfo(ReportMenu), new DevExpress.XtraBars.LinkPersistInfo(SettingsMenu) });
        MenuBar.OptionsBar.AllowQuickCustomization = false;
        MenuBar.OptionsBar.DisableClose = true;
        MenuBar.OptionsBar.DisableCustomization = true;
        MenuBar.OptionsBar.DrawDragBorder = false;
        MenuBar.OptionsBar.MultiLine = true;
        MenuBar.OptionsBar.UseWholeRow = true;
        MenuBar.Text = "Main menu";
        // 
        // RefMenu
        // 
        RefMenu.Caption = "Справочники";
        RefMenu.Id = 0;
        RefMenu.Name = "RefMenu";
        // 
        // DocMenu
        // 
        DocMenu.Caption = "Документы";
        DocMenu.Id = 1;
        DocMenu.Name = "DocMenu";
        // 
        // ReportMenu
        // 
        ReportMenu.Caption = "Отчеты";
        ReportMenu.Id = 2;
        ReportMenu.Name = "ReportMenu";
        // 
        // SettingsMenu
        // 
        SettingsMenu.Caption = "Настройки";
        SettingsMenu.Id = 3;
        SettingsMenu.Name = "SettingsMenu";
        // 
        // StatusBar
        // 
        StatusBar.BarName = "Строка статуса";
        StatusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
        StatusBar.DockCol = 0;
        StatusBar.DockRow = 0;
        StatusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
        StatusBar.OptionsBar.AllowQuickCustomization = false;
        StatusBar.OptionsBar.DrawDragBorder = false;
        StatusBar.OptionsBar.UseWholeRow = true;
        StatusBar.Text = "Status bar";
        // 
        // barDockControlTop
        // 
        barDockControlTop.CausesValidation = false;
        barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
        barDockControlTop.Location = new System.Drawing.Point(0, 0);
        barDockControlTop.Manager = BarMng;
        barDockControlTop.Size = new System.Drawing.Size(1222, 90);
        // 
        // barDockControlBottom
        // 
        barDockControlBottom.CausesValidation = false;
        barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
        barDockControlBottom.Location = new System.Drawing.Point(0, 376);
        barDockControlBottom.Manager = BarMng;
        barDockControlBottom.Size = new System.Drawing.Size(1222, 20);
        // 
        // barDockControlLeft
        // 
        barDockControlLeft.CausesValidation = false;
        barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
        barDockControlLeft.Location = new System.Drawing.Point(0, 90);
        barDockControlLeft.Manager = BarMng;
        barDockControlLeft.Size = new System.Drawing.Size(0, 286);
        // 
        // barDockControlRight
        // 
        barDockControlRight.CausesValidation = false;
        barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
        barDockControlRight.Location = new System.Drawing.Point(1222, 90);
        barDockControlRight.Manager = BarMng;
        barDockControlRight.Size = new System.Drawing.Size(0, 286);
        // 
        // MainForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1222, 396);
        Controls.Add(barDockControlLeft);
        Controls.Add(barDockControlRight);
        Controls.Add(barDockControlBottom);
        Controls.Add(barDockControlTop);
        IconOptions.Icon = (System.Drawing.Icon)resources.GetObject("MainForm.IconOptions.Icon");
        Name = "MainForm";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "Автоматизация написания протоколов (АНП)";
        WindowState = System.Windows.Forms.FormWindowState.Maximized;
        Load += MainForm_Load;
        ((System.ComponentModel.ISupportInitialize)BarMng).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
