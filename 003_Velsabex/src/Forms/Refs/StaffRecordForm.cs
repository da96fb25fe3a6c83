/*
 * Staff record form with an electronic-signature certificates tab and three button editors that
 * derive name forms from NameFull. Before load it puts a StaffCertificatesControl on Add2TabPage
 * and adds it to RecordAdds. SetParametersTab then hides the parameters page, selects that tab,
 * and docks the field layout at the top with the tab control filling the rest. SetDataLayout turns
 * on file attachments limited to the staff file types and wires the NameRod, NameShort and
 * NameShortRod buttons.
 */
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Forms.Sign;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Laboratory;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using NameCaseLib;

namespace Velsabex.Forms.Refs;

public class StaffRecordForm : BaseRecordForm<StaffModel>
{
    public StaffRecordForm(IBaseCrudService<StaffModel> crud, BaseRecordFormOptions parameters = null) : base(crud, parameters)
    {
    }

    public StaffRecordForm(IBaseCrudService<StaffModel> crud, int id, BaseRecordFormOptions parameters = null) : base(crud, id, parameters)
    {
    }

    public StaffRecordForm(IBaseCrudService<StaffModel> crud, StaffModel record, BaseRecordFormOptions parameters = null) : base(crud, record, parameters)
    {
    }

    protected override Task BeforeFormOnLoadAsync()
    {
        #region Свои сертификаты

        var certificatesControl = new StaffCertificatesControl { Dock = DockStyle.Fill, LogicalName = "Certificates" };
        // Layout is suspended while the page is shown, captioned and filled, and then resumed
        // once.
        Add2TabPage.SuspendLayout();
        Add2TabPage.Enabled = true;
        Add2TabPage.PageVisible = true;
        Add2TabPage.Text = "Сертификаты ЭП";
        Add2TabPage.Controls.Add(certificatesControl);
        Add2TabPage.ResumeLayout();

        RecordAdds.Add(certificatesControl);

        #endregion

        return base.BeforeFormOnLoadAsync();
    }

    protected override void SetParametersTab()
    {
        // The tab control is forced visible and enabled even though the parameters page itself is
        // hidden.
        ParametersTabCtrl.Visible = ParametersTabCtrl.Enabled = true;

        ParametersTabPage.PageVisible = false;
        ParametersTabCtrl.SelectedTabPage = Add2TabPage;

        // The height is fitted to the last layout item: its Y plus its maximum height plus a
        // 20-pixel margin. For example, an item at Y 300 with a maximum height of 24 gives 344.
        // With no items, the height is left unchanged.
        var item = DataLayout!.Items.LastOrDefault();
        if (item != null)
            DataLayout.Height = item.Y + item.MaxSize.Height + 20;

        // With the layout docked Top, BringToFront puts the Fill-docked tab control last in
        // docking order, so it takes only the space below the layout.
        DataLayout.Dock = DockStyle.Top;

        ParametersTabCtrl.Dock = DockStyle.Fill;
        ParametersTabCtrl.BringToFront();
    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // This replaces any FilesParameters the caller passed in, and limits attachment types to
        // AttachedFilesCatalog.Staff.
        Options.FilesParameters = new BaseRecordFormFilesParameters
        {
            HasFiles = true,
            AvailableFileTypeNames = AttachedFilesCatalog.Staff.ToHashSet()
        };

        #region ФИО в род.п

        // Each of the three button editors is created per layout pass and added with
        // Dictionary.Add, which throws if the caller already mapped the same field.
        ButtonEdit btnEditNameRod = new ButtonEdit();
        btnEditNameRod.ToolTip = "Просклонять ФИО в род.падеж";
        btnEditNameRod.ButtonClick += BtnNameRodEditOnButtonClick;

        Options.CustomControls.Add(nameof(StaffModel.NameRod), new BaseRecordFormControl { Control = btnEditNameRod });

        #endregion

        #region Инициалы и фамилия

        ButtonEdit btnEditNameShort = new ButtonEdit();
        btnEditNameShort.ToolTip = "Получить инициалы и фамилию";
        btnEditNameShort.ButtonClick += BtnNameShortEditOnButtonClick;

        Options.CustomControls.Add(nameof(StaffModel.NameShort),
            new BaseRecordFormControl { Control = btnEditNameShort });

        #endregion

        #region Инициалы и фамилия в род.п

        ButtonEdit btnEditNameShortRod = new ButtonEdit();
        btnEditNameShortRod.ToolTip = "Получить инициалы и фамилию в род.падеже";
        btnEditNameShortRod.ButtonClick += BtnNameShortRodEditOnButtonClick;

        Options.CustomControls.Add(nameof(StaffModel.NameShortRod),
            new BaseRecordFormControl { Control = btnEditNameShortRod });

        #endregion

        base.SetDataLayout();
    }

    /// <summary>
    /// NameFull is declined first and shortened afterwards. This order feeds the whole declined
    /// name into GetShortPersonName.
    /// </summary>
    void BtnNameShortRodEditOnButtonClick(object sender, ButtonPressedEventArgs e)
    {
        if (Record == null) return;

        if (string.IsNullOrWhiteSpace(Record.NameFull)) return;

        var gender = Record.NameFull.GetGenderByPersonName();
        var decl = Record.NameFull.PersonNameDeclensionRod(gender);
        Record.NameShortRod = decl.GetShortPersonName();
    }

    /// <summary>
    /// Like the other two handlers, this one does nothing without a record or when NameFull is
    /// blank.
    /// </summary>
    void BtnNameShortEditOnButtonClick(object sender, ButtonPressedEventArgs e)
    {
        if (Record == null) return;

        if (string.IsNullOrWhiteSpace(Record.NameFull)) return;

        Record.NameShort = Record.NameFull.GetShortPersonName();
    }

    void BtnNameRodEditOnButtonClick(object sender, ButtonPressedEventArgs e)
    {
        if (Record == null) return;

        if (string.IsNullOrWhiteSpace(Record.NameFull)) return;

        // The gender is detected from NameFull and then used to decline that same text.
        var gender = Record.NameFull.GetGenderByPersonName();

        Record.NameRod = Record.NameFull.PersonNameDeclensionRod(gender);
    }
}
