/*
 * Lists vehicle test history for one chosen frame. The base toolbar gains a frame picker, and no
 * data loads when the form is shown. Until a frame is picked, the grid is empty and the title asks
 * for one. Picking a frame stores its id, makes it the default FrameId for new records, filters
 * the query by it and reloads. Clearing the frame removes that default and empties the grid. The
 * title is refreshed on show and on each change.
 */
using System;
using System.ComponentModel;
using JalriTo.Vehicle;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using Dapper;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace Velsabex.Forms.Refs;

public class VehicleTestHistoryListForm : BaseListForm<VehicleTestHistoryModel>
{
    protected BarEditItem FrameEdit;

    protected BaseRepositorySearchLookUpEdit<VehicleFrameModel> FrameRepository;

    private int? _frameId;

    public VehicleTestHistoryListForm(): base(new BaseListFormOptions<VehicleTestHistoryModel>()
    {
        CrudService = new VehicleTestHistoryService(),
        LoadDataOnShown = false,
        AllowCopy = false,       
    })
    {
        Shown += (_ , _) => SetTitle();
    }
    
    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();   
        
        FrameRepository = new BaseRepositorySearchLookUpEdit<VehicleFrameModel>(GridVw, 
            VehicleFramePickerOptions.Create(UiExts.GetCrudService<VehicleFrameModel>()));
        
        FrameEdit = new BarEditItem(BarMng, FrameRepository)
        {
            Caption = "Кузов",
            Name = "FrameEdit",
            Width = 280,
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
        };
        FrameEdit.EditValueChanged += FrameEditOnEditValueChanged;
        
        // The picker goes in at index 9 among the links that the base toolbar has already created.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(FrameEdit, true));
        
        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private async void FrameEditOnEditValueChanged(object sender, EventArgs e)
    {
        try
        {
            // A value that is not an int becomes null, and ids of zero or less count as no frame,
            // so 0 and null both mean the frame is cleared.
            var frameId = FrameEdit.EditValue as int?;
            if (frameId is <= 0) frameId = null;

            // A repeat of the same effective id, such as a change from 0 to null, does nothing and
            // triggers no reload.
            if (frameId == _frameId) return;
            _frameId = frameId;
            SetTitle();

            if (_frameId == null) Options.RecordDefaultValues.Remove("FrameId");
            else Options.RecordDefaultValues["FrameId"] = _frameId;
            
            if (_frameId == null)
            {
                SetDataSource(new BindingList<VehicleTestHistoryModel>());
                return;
            }
            
            QueryConditions = "FrameId = @frameId";
            QueryParameters = new DynamicParameters();
            QueryParameters.Add("@frameId", _frameId);
            
            await LoadDataAsync();
        }
        catch (Exception exception)
        {
            // This handler is async void, so exceptions are caught and logged here rather than
            // escaping the event.
            Program.Log.Error(exception);
        }
    }

    private void SetTitle()
    {
        var entityTitle = typeof(VehicleTestHistoryModel).GetBusinessName();
        if (_frameId == null)
        {
            Text = $"{entityTitle} — выберите кузов";
            return;
        }
        
        // If the picker has no display text, the title falls back to the numeric id, for example
        // "кузов # 42" for frame 42.
        var frameName = (FrameRepository as RepositoryItem)?.GetDisplayText(FrameEdit?.EditValue);
        Text = string.IsNullOrWhiteSpace(frameName)
            ? $"{entityTitle}: кузов # {_frameId}"
            : $"{entityTitle}: {frameName}";
    }
}
