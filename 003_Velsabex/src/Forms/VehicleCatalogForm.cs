/*
 * Shows a vehicle catalogue as five linked lists in nested split panes: brands, then models and
 * frames on top, with engines and test results below. Focusing a brand filters models and engines
 * by BrandId, focusing a model filters frames by ModelId, and focusing a frame filters test
 * results by FrameId. After each filter, the parent Id is stored as a default value for the child
 * list, so records created there carry it. Only brands are loaded directly, on Shown. The frames
 * list also offers a row action that copies a frame into a variant.
 */
using JalriTo.Vehicle;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using System;
using System.Windows.Forms;

namespace Velsabex.Forms
{
  using System.Threading.Tasks;

  public partial class VehicleCatalogForm : XtraForm
  {
    /// <summary>
    ///   Создание варианта кузова (другая КПП/привод) на основе выбранного: копия со снятым признаком «Проверено»,
    ///   после сохранения которой копируется история испытаний. Возвращает Id нового кузова.
    /// </summary>
    private static async Task<int?> CreateFrameVariantAsync(VehicleFrameModel frame)
    {
      // At least one of transmission type or drive type must already be set on the source frame;
      // otherwise the user is told so and nothing is created.
      if (!frame.TransmissionType.HasValue && !frame.DriveType.HasValue)
      {
        XtraMessageBox.Show($"Сначала укажите у кузова «{frame.Name}» тип КПП или привод — каким вариантом он будет — и сохраните его. Затем создайте вариант с другой КПП или приводом.", "Вариант кузова", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return null;
      }

      var service = new VehicleFramesService();
      var copy = await service.GetCopyAsync(frame.Id);
      // The copy keeps the source frame's model and category, and it starts unchecked so the
      // variant has to be verified again.
      copy.ModelId = frame.ModelId;
      copy.CategoryId = frame.CategoryId;
      copy.Checked = false;
      copy.Comments = $"Вариант кузова #{frame.Id} «{frame.DisplayName}»: проверьте трансмиссию, коробку передач, сцепление, схему компоновки и массы";

      using var form = UiExts.GetRecordForm<VehicleFrameModel>(null, service, copy, new BaseRecordFormOptions()
      {
        Editable = true,
        InitialRecord = frame.Id
      });
      form.ShowDialog();
      var saved = form.Record;
      // A null record or an Id of zero or less counts as nothing saved, so no history is copied
      // and null is returned.
      if (saved is null || saved.Id <= 0) return null;

      // History is copied only after the save, because the new frame's Id is the copy target.
      await service.CopyHistoryAsync(frame.Id, saved.Id);
      return saved.Id;
    }

    readonly BaseListControl<VehicleBrandModel> _brandsList = new(new()
    {
      CrudService = UiExts.GetCrudService<VehicleBrandModel>(),
      ShowRecordFormAsDialog = true,
      Title = "Марки",
      HiddenColumns = ["Id", "Code1C"]
    });

    readonly BaseListControl<VehicleModelModel> _modelsList = new(new()
    {
      CrudService = UiExts.GetCrudService<VehicleModelModel>(),
      ShowRecordFormAsDialog = true,
      Title = "Модели",
      Sort = new() { { "Name", ColumnSortOrder.Ascending } },
      HiddenColumns = ["Id", "Code1C", "BrandName"]
    });

    /// <summary>
    /// Each RowActions entry pairs a menu caption with a handler that receives the focused frame
    /// and returns the new record's Id, or null.
    /// </summary>
    readonly BaseListControl<VehicleFrameModel> _framesList = new(new()
    {
      CrudService = UiExts.GetCrudService<VehicleFrameModel>(),
      ShowRecordFormAsDialog = true,
      Title = "Кузова",
      Sort = new() { { "Name", ColumnSortOrder.Ascending } },
      HiddenColumns = ["Id", "Code1C", "ModelName", "BrandName", "CategoryCode"],
      RowActions = { ("Создать вариант кузова (другая КПП или привод)", CreateFrameVariantAsync) }
    });

    readonly BaseListControl<VehicleEngineModel> _enginesList = new(new()
    {
      CrudService = UiExts.GetCrudService<VehicleEngineModel>(),
      ShowRecordFormAsDialog = true,
      Title = "Двигателя",
      Sort = new() { { "Name", ColumnSortOrder.Ascending } },
      HiddenColumns = ["Id", "Code1C", "BrandName"]
    });

    readonly BaseListControl<VehicleTestHistoryModel> _testHistoryList = new(new()
    {
      CrudService = UiExts.GetCrudService<VehicleTestHistoryModel>(),
      Title = "Результаты испытаний",
      ShowRecordFormAsDialog = true,
      AllowCopy = false,
      AutoFitColumns = true,
      Sort = new() { { "ParameterName", ColumnSortOrder.Ascending }, { "OptionText", ColumnSortOrder.Ascending } },
      HiddenColumns = ["Id", "Created", "CreatedBy", "FrameName", "EngineName", "ChecklistName"]
    });
    public VehicleCatalogForm()
    {
      InitializeComponent();

      _brandsList.Dock = DockStyle.Fill;
      topLeftSplitCtrl.Panel1.Controls.Add(_brandsList);
      _modelsList.Dock = DockStyle.Fill;
      topRightSplitCtrl.Panel1.Controls.Add(_modelsList);
      _framesList.Dock = DockStyle.Fill;
      topRightSplitCtrl.Panel2.Controls.Add(_framesList);
      _enginesList.Dock = DockStyle.Fill;
      bottomSplitCtrl.Panel1.Controls.Add(_enginesList);
      _testHistoryList.Dock = DockStyle.Fill;
      bottomSplitCtrl.Panel2.Controls.Add(_testHistoryList);
      // Only three lists drive others: brands feed models and engines, models feed frames, and
      // frames feed test results.
      _brandsList.OnFocusedRecordChanged += BrandsListOnOnFocusedRecordChangedAsync;
      _modelsList.OnFocusedRecordChanged += ModelsListOnOnFocusedRecordChanged;
      _framesList.OnFocusedRecordChanged += FramesListOnOnFocusedRecordChanged;
      Shown += OnShown;
      Resize += OnResize;
    }

    void OnResize(object sender, EventArgs e)
    {
      ResizeSplits();
    }

    async void OnShown(object sender, EventArgs e)
    {
      await _brandsList.LoadDataAsync();
      ResizeSplits();
    }


    /// <summary>
    /// The split positions come from the form's outer Height and Width, not from the client area.
    /// For example, at 750×433 the root splitter goes to (433-50)/2 = 191, the bottom splitter to
    /// 375, and both top splitters to 250. Because the right-hand top split sits inside the left
    /// one's second panel, its 250 is measured within that narrower panel.
    /// </summary>
    void ResizeSplits()
    {
      rooSplitCtrl.SplitterPosition = (Height - 50) / 2;
      bottomSplitCtrl.SplitterPosition = Width / 2;
      topLeftSplitCtrl.SplitterPosition = Width / 3;
      topRightSplitCtrl.SplitterPosition = Width / 3;
    }

    private async void FramesListOnOnFocusedRecordChanged(VehicleFrameModel newrecord)
    {
      // On a null focus the dependent list is emptied and its default is removed.
      if (newrecord == null)
      {
        _testHistoryList.Options.RecordDefaultValues.Remove("FrameId");
        _testHistoryList.SetConditions(" 1 = 0", newrecord);
        await _testHistoryList.LoadDataAsync();
        return;
      }
      // @Id is bound from the focused frame. The FrameId default is set only after the reload, so
      // new test results get the frame now shown.
      _testHistoryList.SetConditions(" FrameId = @Id", newrecord);
      await _testHistoryList.LoadDataAsync();
      _testHistoryList.Options.RecordDefaultValues["FrameId"] = newrecord.Id;
    }

    private async void ModelsListOnOnFocusedRecordChanged(VehicleModelModel newrecord)
    {
      if (newrecord == null)
      {
        _framesList.Options.RecordDefaultValues.Remove("ModelId");
        _framesList.SetConditions(" 1 = 0", newrecord);
        await _framesList.LoadDataAsync();
        return;
      }
      // The model handler follows the frame handler's pattern: the " 1 = 0" condition matches no
      // rows, and removing the ModelId default stops new frames from inheriting the last model.
      _framesList.SetConditions(" ModelId = @Id", newrecord);
      await _framesList.LoadDataAsync();
      _framesList.Options.RecordDefaultValues["ModelId"] = newrecord.Id;
    }

    private async void BrandsListOnOnFocusedRecordChangedAsync(VehicleBrandModel newrecord)
    {
      // Unlike the model and frame handlers, a null brand leaves the models list, the engines list
      // and their BrandId defaults as they were.
      if (newrecord == null) return;
      _modelsList.SetConditions(" BrandId = @Id", newrecord);
      await _modelsList.LoadDataAsync();
      // Engines are filtered by the same brand as models but loaded only after models finish,
      // since each load is awaited in turn.
      _enginesList.SetConditions(" BrandId = @Id", newrecord);
      await _enginesList.LoadDataAsync();
      _modelsList.Options.RecordDefaultValues["BrandId"] = newrecord.Id;
      _enginesList.Options.RecordDefaultValues["BrandId"] = newrecord.Id;
    }
  }
}
