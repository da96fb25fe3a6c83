/*
 * Staff position form whose NameRod field is a button editor. Pressing its button fills NameRod
 * from Name, using a gender detected from Name and the PersonNameDeclensionRod helper.
 */
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using JalriTo.Laboratory;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using NameCaseLib;
using Velsabex.Utils;

namespace Velsabex.Forms.Refs;

public class StaffPositionRecordForm : BaseRecordForm<StaffPositionModel>
{
    public StaffPositionRecordForm(IBaseCrudService<StaffPositionModel> crud, BaseRecordFormOptions parameters = null) : base(crud, parameters)
    {
    }

    public StaffPositionRecordForm(IBaseCrudService<StaffPositionModel> crud, int id, BaseRecordFormOptions parameters = null) : base(crud, id, parameters)
    {
    }

    public StaffPositionRecordForm(IBaseCrudService<StaffPositionModel> crud, StaffPositionModel record, BaseRecordFormOptions parameters = null) : base(crud, record, parameters)
    {
    }

    protected override void SetDataLayout()
    {
        // A new ButtonEdit is built on each layout pass and wired to the click handler before it
        // is handed to the options.
        ButtonEdit btnEdit = new ButtonEdit();
        btnEdit.ToolTip = "Просклонять в род.падеж";
        btnEdit.ButtonClick += BtnEditOnButtonClick;

        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // Dictionary.Add throws if the caller's options already map NameRod.
        Options.CustomControls.Add(nameof(StaffPositionModel.NameRod), new BaseRecordFormControl { Control = btnEdit });

        base.SetDataLayout();
    }

    void BtnEditOnButtonClick(object sender, ButtonPressedEventArgs e)
    {
        // Without a record, or with a blank Name, a button press changes nothing.
        if (Record == null) return;

        if (string.IsNullOrWhiteSpace(Record.Name)) return;

        // The gender is detected from the same text that is then declined.
        var gender = Record.Name.GetGenderByPersonName();

        Record.NameRod = Record.Name.PersonNameDeclensionRod(gender);
    }
}
