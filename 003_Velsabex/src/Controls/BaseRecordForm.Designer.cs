using System.Drawing;
using System.Windows.Forms;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraDataLayout;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;

namespace Velsabex.Controls;

partial class BaseRecordForm<T>
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
 
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
 
    #region Windows Form Designer generated code
 
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.BarMng = new DevExpress.XtraBars.BarManager(components);
        this.Toolbar = new DevExpress.XtraBars.Bar();
            this._barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this._barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this._barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this._barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.CloseBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.SaveBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.DeleteBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.CommitBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.RollbackBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.CopyBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.MoreMenu = new DevExpress.XtraBars.BarSubItem();
            this.ShowHistoryRecordBtn = new DevExpress.XtraBars.BarButtonItem();
            this.TabCtrl = new DevExpress.XtraTab.XtraTabControl();
            this.ParametersTabCtrl = new DevExpress.XtraTab.XtraTabControl();
            this.TabDataPage = new DevExpress.XtraTab.XtraTabPage();
            this.TabFilesPage = new DevExpress.XtraTab.XtraTabPage();
            this.ParametersTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.Add2TabPage = new DevExpress.XtraTab.XtraTabPage();
            this.Add3TabPage = new DevExpress.XtraTab.XtraTabPage();
            this.DataLayout = new DevExpress.XtraDataLayout.DataLayoutControl();
            this.Root = new LayoutControlGroup();
            this.TabCtrl.SuspendLayout();
            this.ParametersTabCtrl.SuspendLayout();
            this.TabDataPage.SuspendLayout();
            this.TabFilesPage.SuspendLayout();
            this.ParametersTabPage.SuspendLayout();
            this.Add2TabPage.SuspendLayout();
            this.Add3TabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BarMng)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataLayout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            this.SuspendLayout();
        // 
        // BarMng
        // 
        this.BarMng.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.Toolbar});
        this.BarMng.DockControls.Add(this._barDockControlTop);
        this.BarMng.DockControls.Add(this._barDockControlBottom);
        this.BarMng.DockControls.Add(this._barDockControlLeft);
        this.BarMng.DockControls.Add(this._barDockControlRight);
        this.BarMng.Form = this;
        this.BarMng.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.CloseBtn,
                this.SaveBtn,
                this.DeleteBtn,
                this.CommitBtn,
                this.RollbackBtn,
                this.MoreMenu,
                this.ShowHistoryRecordBtn,
                this.CopyBtn});
        this.BarMng.MaxItemId = 5;
        // 
        // Toolbar
        // 
        this.Toolbar.BarName = "Инструменты";
            this.Toolbar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.Toolbar.DockCol = 0;
        this.Toolbar.DockRow = 0;
        this.Toolbar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
        this.Toolbar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.CloseBtn),
                new DevExpress.XtraBars.LinkPersistInfo(this.SaveBtn, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.DeleteBtn),
                new DevExpress.XtraBars.LinkPersistInfo(this.CommitBtn, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.RollbackBtn),
                new DevExpress.XtraBars.LinkPersistInfo(this.CopyBtn, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.MoreMenu, true)});
        this.Toolbar.OptionsBar.AllowQuickCustomization = false;
        this.Toolbar.OptionsBar.DisableClose = true;
        this.Toolbar.OptionsBar.DisableCustomization = true;
        this.Toolbar.OptionsBar.UseWholeRow = true;
            this.Toolbar.OptionsBar.DrawDragBorder = false;
            this.Toolbar.Text = "Инструменты";
        // 
        // barDockControlTop
        // 
            this._barDockControlTop.CausesValidation = false;
        this._barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
        this._barDockControlTop.Location = new System.Drawing.Point(0, 0);
        this._barDockControlTop.Manager = this.BarMng;
        this._barDockControlTop.Size = new System.Drawing.Size(940, 22);
        // 
        // barDockControlBottom
        // 
            this._barDockControlBottom.CausesValidation = false;
        this._barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._barDockControlBottom.Location = new System.Drawing.Point(0, 439);
            this._barDockControlBottom.Manager = this.BarMng;
        this._barDockControlBottom.Size = new System.Drawing.Size(940, 20);
        // 
        // barDockControlLeft
        // 
            this._barDockControlLeft.CausesValidation = false;
        this._barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
        this._barDockControlLeft.Location = new System.Drawing.Point(0, 22);
        this._barDockControlLeft.Manager = this.BarMng;
            this._barDockControlLeft.Size = new System.Drawing.Size(0, 417);
        // 
        // barDockControlRight
        // 
            this._barDockControlRight.CausesValidation = false;
        this._barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
        this._barDockControlRight.Location = new System.Drawing.Point(940, 22);
        this._barDockControlRight.Manager = this.BarMng;
            this._barDockControlRight.Size = new System.Drawing.Size(0, 417);
        // 
        // CloseBtn
        // 
        this.CloseBtn.Caption = "Закрыть";
            this.CloseBtn.Id = 0;
        this.CloseBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/actions/close_16x16.png") : ImageResourceCache.Default.GetImage("images/actions/close_32x32.png"));
        this.CloseBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
            this.CloseBtn.Name = "CloseBtn";
        this.CloseBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        this.CloseBtn.ItemClick += this.CloseBtnOnItemClick;
        // 
        // CopyBtn
        // 
        this.CopyBtn.Caption = "Скопировать";
            this.CopyBtn.Id = 30;
        this.CopyBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("office2013/edit/copy_16x16.png") : ImageResourceCache.Default.GetImage("office2013/edit/copy_32x32.png"));
        this.CopyBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
        this.CopyBtn.Name = "CopyBtn";
        this.CopyBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        this.CopyBtn.ItemClick += this.CopyBtnOnItemClick;
        // 
        // SaveBtn
        // 
        this.SaveBtn.Caption = "Сохранить";
            this.SaveBtn.Id = 9;
        this.SaveBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/save/save_16x16.png") : ImageResourceCache.Default.GetImage("images/save/save_32x32.png"));
        this.SaveBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
            this.SaveBtn.Name = "SaveBtn";
        this.SaveBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        this.SaveBtn.ItemClick += this.SaveBtnOnItemClick;
        // 
        // DeleteBtn
        // 
        this.DeleteBtn.Caption = "Удалить";
            this.DeleteBtn.Id = 3;
        this.DeleteBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/actions/deletelist_16x16.png") : ImageResourceCache.Default.GetImage("images/actions/deletelist_32x32.png"));
        this.DeleteBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
            this.DeleteBtn.Name = "DeleteBtn";
        this.DeleteBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        this.DeleteBtn.ItemClick += this.DeleteBtnOnItemClick;
        // 
        // CommitBtn
        // 
        this.CommitBtn.Caption = "Провести";
            this.CommitBtn.Id = 9;
        this.CommitBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/xaf/action_validation_validate_16x16.png") : ImageResourceCache.Default.GetImage("images/xaf/action_validation_validate_32x32.png"));
        this.CommitBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
        this.CommitBtn.Name = "CommitBtn";
        this.CommitBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        this.CommitBtn.ItemClick += this.CommitBtnOnItemClick;
        // 
        // RollbackBtn
        // 
        this.RollbackBtn.Caption = "Откатить";
            this.RollbackBtn.Id = 10;
        this.RollbackBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/xaf/action_delete_16x16.png") : ImageResourceCache.Default.GetImage("images/xaf/action_delete_32x32.png"));
        this.RollbackBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Left : BarItemCaptionAlignment.Bottom;
        this.RollbackBtn.Name = "RollbackBtn";
        this.RollbackBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        this.RollbackBtn.ItemClick += this.RollbackBtnOnItemClick;
        // 
        // MoreMenu
        // 
        this.MoreMenu.Caption = "Еще";
            this.MoreMenu.Id = 4;
        this.MoreMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.ShowHistoryRecordBtn)});
        this.MoreMenu.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("images/support/feature_16x16.png") : ImageResourceCache.Default.GetImage("images/support/feature_32x32.png"));
        this.MoreMenu.Name = "MoreMenu";
        this.MoreMenu.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
        // 
        // ShowHistoryRecordBtn
        // 
        this.ShowHistoryRecordBtn.Caption = "История изменений записи";
            this.ShowHistoryRecordBtn.Id = 8;
        this.ShowHistoryRecordBtn.Name = "ShowHistoryRecordBtn";
        this.ShowHistoryRecordBtn.ItemClick += this.ShowHistoryRecordBtnOnItemClick;
        // 
        // TabCtrl
        // 
        this.TabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
        this.TabCtrl.Location = new System.Drawing.Point(0, 0);
        this.TabCtrl.Name = "TabCtrl";
        this.TabCtrl.SelectedTabPage = this.TabDataPage;
        this.TabCtrl.Size = new System.Drawing.Size(298, 268);
        this.TabCtrl.TabIndex = 0;
        this.TabCtrl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
                this.TabDataPage,
                this.TabFilesPage});
        this.TabCtrl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Bottom;
        // 
        // TabDataPage
        // 
        this.TabDataPage.Controls.Add(this.DataLayout);
        this.TabDataPage.Controls.Add(this.ParametersTabCtrl);
        this.TabDataPage.Name = "TabDataPage";
        this.TabDataPage.Size = new System.Drawing.Size(290, 242);
        this.TabDataPage.Text = "Основное";
        // 
        // TabFilesPage
        // 
        this.TabFilesPage.Name = "TabFilesPage";
        this.TabFilesPage.Size = new System.Drawing.Size(290, 242);
        this.TabFilesPage.Text = "Присоединенные файлы";
        this.TabFilesPage.Visible = false;
        // 
        // ParametersTabCtrl
        // 
        this.ParametersTabCtrl.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.ParametersTabCtrl.Location = new System.Drawing.Point(0, 0);
        this.ParametersTabCtrl.Name = "ParametersTabCtrl";
        this.ParametersTabCtrl.Size = new System.Drawing.Size(298, 268);
        this.ParametersTabCtrl.TabIndex = 0;
        this.ParametersTabCtrl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
                this.ParametersTabPage,
                this.Add2TabPage,
                this.Add3TabPage});
            this.ParametersTabCtrl.Visible = false;
            this.ParametersTabCtrl.Enabled = false;
        // 
        // ParametersTabPage
        // 
        this.ParametersTabPage.Name = "ParametersTabPage";
        this.ParametersTabPage.Size = new System.Drawing.Size(290, 242);
        this.ParametersTabPage.Text = "Параметры";
        // 
        // Add2TabPage
        // 
        this.Add2TabPage.Name = "Add2TabPage";
        this.Add2TabPage.Size = new System.Drawing.Size(290, 242);
        this.Add2TabPage.Text = "Таб2";
        this.Add2TabPage.Enabled = false;
        this.Add2TabPage.PageVisible = false;
        // 
        // Add3TabPage
        // 
        this.Add3TabPage.Name = "Add3TabPage";
        this.Add3TabPage.Size = new System.Drawing.Size(290, 242);
        this.Add3TabPage.Text = "Таб3";
            this.Add3TabPage.Enabled = false;
            this.Add3TabPage.PageVisible = false;
        // 
        // DataLayout
        // 
        this.DataLayout.Dock = System.Windows.Forms.DockStyle.Fill;
        this.DataLayout.Location = new System.Drawing.Point(0, 0);
        this.DataLayout.Name = "DataLayout";
        this.DataLayout.Root = this.Root;
        this.DataLayout.MenuManager = this.BarMng;
        this.DataLayout.Size = new System.Drawing.Size(890, 394);
        this.DataLayout.TabIndex = 5;
        this.DataLayout.Text = "dataLayoutControl1";
            // 
            // Root
            // 
        this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
        this.Root.GroupBordersVisible = false;
        this.Root.Name = "Root";
        this.Root.Size = new System.Drawing.Size(890, 394);
        this.Root.TextVisible = false;
        // 
        // BaseRecordForm
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(890, 452);
        this.Controls.Add(this.TabCtrl);
        this.Controls.Add(this._barDockControlLeft);
        this.Controls.Add(this._barDockControlRight);
        this.Controls.Add(this._barDockControlBottom);
        this.Controls.Add(this._barDockControlTop);
            this.KeyPreview = true;
        this.KeyDown += this.FormOnKeyDown;
        this.Name = "BaseRecordForm";
        this.Text = "Запись";
            this.ParametersTabCtrl.ResumeLayout(false);
            this.TabCtrl.ResumeLayout(false);
            this.TabDataPage.ResumeLayout(false);
            this.ParametersTabPage.ResumeLayout(false);
            this.Add2TabPage.ResumeLayout(false);
            this.Add3TabPage.ResumeLayout(false);
            this.TabFilesPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataLayout)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.BarMng)).EndInit();
        this.ResumeLayout(false);
    }
 
    #endregion

    protected BarManager BarMng;
    protected Bar Toolbar;
    protected BarLargeButtonItem CloseBtn;
    protected BarLargeButtonItem SaveBtn;
    protected BarLargeButtonItem DeleteBtn;
    protected BarLargeButtonItem CommitBtn;
    protected BarLargeButtonItem RollbackBtn;
    protected BarLargeButtonItem CopyBtn;
    protected BarSubItem MoreMenu;
    protected BarButtonItem ShowHistoryRecordBtn;

    private BarDockControl _barDockControlTop;
    private BarDockControl _barDockControlBottom;
    private BarDockControl _barDockControlLeft;
    private BarDockControl _barDockControlRight;
    protected XtraTabControl TabCtrl;
    protected XtraTabControl ParametersTabCtrl;
    protected XtraTabPage TabDataPage;
    protected XtraTabPage TabFilesPage;
    protected XtraTabPage ParametersTabPage;
    protected XtraTabPage Add2TabPage;
    protected XtraTabPage Add3TabPage;
    protected DataLayoutControl DataLayout;
    protected LayoutControlGroup Root;
    protected FileGridControl FilesCtrl = null;
}
