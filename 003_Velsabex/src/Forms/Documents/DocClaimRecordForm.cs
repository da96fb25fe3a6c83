/*
 * Builds the edit card for a claim record on top of the generic record form, in a fixed order of
 * overridden hooks. BeforeFormOnLoadAsync sets defaults and adds the results tab. SetDataLayout
 * registers custom editors, lets the base build the layout, then places every field in a
 * three-column table. AfterFormOnLoad wires the cascading lookups: brand to model to frame, and
 * laboratory to checklist and claim number. SetToolbar adds buttons for checklists, viewing,
 * downloading and signing templates. The view, download and sign actions all refuse to run while
 * the record has unsaved changes. CheckBeforeCommitAsync asks the user to confirm any warnings the
 * service returns before a commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Forms.Utils;
using Velsabex.LookUps;
using JalriTo;
using Velsabex.ParametersControls;
using Velsabex.Properties;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Sign;
using JalriTo.Vehicle;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraTab;
using Dapper;

namespace Velsabex.Forms.Documents;

public class DocClaimRecordForm : BaseRecordForm<DocClaimModel>
{
    /// <summary>
    /// Toolbar items and their popups are created in SetToolbar and stay null until the base form
    /// calls it.
    /// </summary>
    protected BarLargeButtonItem OpenDocCheckListsBtn;
    protected BarLargeButtonItem ViewTemplateBtn;
    protected PopupMenu ViewTemplateBtnPopUpMenu;
    protected BarLargeButtonItem DownloadTemplateBtn;
    protected PopupMenu DownloadTemplateBtnPopUpMenu;
    protected BarLargeButtonItem SignBtn;
    protected PopupMenu SignBtnPopUpMenu;

    /// <summary>
    /// Each constructor passes a new DocClaimsService as Crud, which CheckBeforeCommitAsync relies
    /// on when it casts Crud back. The three forms open an empty record, load one by id, or edit a
    /// given instance.
    /// </summary>
    public DocClaimRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new DocClaimsService(), parameters)
    {
    }

    public DocClaimRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new DocClaimsService(), id, parameters)
    {
    }

    public DocClaimRecordForm(DocClaimModel record, BaseRecordFormOptions? parameters = null)
        : base(new DocClaimsService(), record, parameters)
    {
    }

    /// <summary>
    /// Runs before the base load. Options may be null for the parameterless constructors, so they
    /// are created here first.
    /// </summary>
    protected override Task BeforeFormOnLoadAsync()
    {
        Options ??= new BaseRecordFormOptions();
        Options.DefaultValues ??= new Dictionary<string, object>();
        // AddOrUpdate overwrites any caller-supplied "Dated" default with the current date
        // truncated by Trunc.
        Options.DefaultValues.AddOrUpdate("Dated", DateTime.Now.Trunc());
        Options.FilesParameters = new BaseRecordFormFilesParameters
        {
            HasFiles = true,
            AvailableFileTypeNames = AttachedFilesCatalog.DocClaim.ToHashSet()
        };

        TabCtrl.SuspendLayout();
        var xtraTabPage = new XtraTabPage { Text = "Результаты" };
        TabCtrl.TabPages.AddRange(new[] { xtraTabPage });
        // Moves the new "Результаты" tab to index 1, so it becomes the second tab.
        TabCtrl.TabPages.Move(1, xtraTabPage);
        xtraTabPage.Dock = DockStyle.Fill;
        TabCtrl.ResumeLayout();
        
        _parametersControl = new DocClaimParametersControl(new BaseRecordFormParametersOptions
        {
            Editable = Options.Editable
        }) { Dock = DockStyle.Fill };
        xtraTabPage.Controls.Add(_parametersControl);
        // Registering the control in RecordAdds is what lets SetFillParametersAction below hand it
        // the date callback.
        RecordAdds.Add(_parametersControl);
        return base.BeforeFormOnLoadAsync();
    }

    /// <summary>
    /// Every RecordAdds entry gets a callback rather than a value. The lambda reads Record when it
    /// is invoked, so a later change of the claim date reaches the parameters control; with no
    /// record it supplies a null date.
    /// </summary>
    protected override void SetFillParametersAction()
    {
        foreach (var recordAdd in RecordAdds)
        {
            recordAdd.SetFillParametersAction(() => new ParameterFillListControlFillPayload
            {
                Dated = Record?.Dated
            });
        }

        base.SetFillParametersAction();
    }
    
    // Поля этой формы раскладываются по сетке вручную. Поле без SetColRow
    // ляжет поверх соседа — об этом пишется предупреждение в лог.
    private void WarnAboutUnplacedFields()
    {
        var unplaced = typeof(DocClaimModel).GetProperties()
            .Select(p => p.Name)
            .Where(name => !_placedFields.Contains(name)
                           && DataLayout.GetItemByFieldName(name) != null)
            .ToList();

        if (unplaced.Count == 0)
        {
            return;
        }

        Program.Log.Warn(
            $"Карточка заявки: для полей {string.Join(", ", unplaced)} не задан SetColRow — "
            + "они лягут поверх соседей. Добавьте их в DocClaimRecordForm.SetDataLayout.");
    }

    /// <summary>
    /// Records the field as placed, then writes its table cell. The field must have a layout item,
    /// or the dereference of the null item throws. A span is changed only when one is passed, so
    /// omitted spans keep the item's current values.
    /// </summary>
    private void SetColRow(string fieldName, int col, int row, int? colSpan = null, int? rowSpan = null)
    {
        var item = DataLayout.GetItemByFieldName(fieldName);
        _placedFields.Add(fieldName);
        item.OptionsTableLayoutItem.ColumnIndex = col;
        item.OptionsTableLayoutItem.RowIndex = row;
        if (colSpan.HasValue)
        {
            item.OptionsTableLayoutItem.ColumnSpan = colSpan.Value;
        }

        if (rowSpan.HasValue)
        {
            item.OptionsTableLayoutItem.RowSpan = rowSpan.Value;
        }
    }

    /// <summary>
    /// Custom editors must be in Options.CustomControls before base.SetDataLayout builds the items.
    /// Dictionary.Add throws on a duplicate key, so each field name can be registered only once.
    /// </summary>
    protected override void SetDataLayout()
    {
        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();
        Options.CustomControls.Add("ClientDocument", new BaseRecordFormControl
        {
            Control = new BaseMemoEdit(5)
        });
        Options.CustomControls.Add("ClientAddress", new BaseRecordFormControl
        {
            Control = new BaseMemoEdit(5)
        });
        Options.CustomControls.Add("Client", new BaseRecordFormControl
        {
            Control = new BaseMemoEdit(5)
        });
        Options.CustomControls.Add("VehicleDescription", new BaseRecordFormControl
        {
            Control = new BaseMemoEdit(5)
        });
        Options.CustomControls.Add("Color", new BaseRecordFormControl
        {
            Control = new BodyColorLookUpEdit()
        });
        Options.CustomControls.Add("BlankNoId", new BaseRecordFormControl
        {
            Control = new GlBlanksFreeLookupEdit()
        });
        Options.CustomControls.Add("BlankAddNoId", new BaseRecordFormControl
        {
            Control = new GlBlanksAddFreeLookupEdit()
        });
        Options.CustomControls.Add("BlankAdd2NoId", new BaseRecordFormControl
        {
            Control = new GlBlanksAddFreeLookupEdit()
        });

        base.SetDataLayout();

        DataLayout.SuspendLayout();
        DataLayout.BeginUpdate();
        
        // The group holding "Dated" is switched to table mode. All fields placed below are assumed
        // to sit in that same group.
        var layoutGroup = DataLayout.GetItemByFieldName("Dated").Parent;
        layoutGroup.LayoutMode = LayoutMode.Table;
        var group = layoutGroup.OptionsTableLayoutGroup;
        foreach (RowDefinition rowDefinition in group.RowDefinitions)
        {
            rowDefinition.SizeType = SizeType.AutoSize;
        }
        // SetColRow uses column indexes 0 to 2. After the extra column is added, every column is
        // set to 33 percent, whatever width it was created with.
        group.ColumnDefinitions.Add(new ColumnDefinition(layoutGroup, 34, SizeType.Percent));
        foreach (ColumnDefinition columnDefinition in group.ColumnDefinitions)
        {
            columnDefinition.SizeType = SizeType.Percent;
            columnDefinition.Width = 33;
        }

        // --- Блок 1. Заявка ---
        SetColRow("No", 0, 0);
        SetColRow("Dated", 1, 0);
        SetColRow("LaboratoryId", 2, 0);
        SetColRow("Checked", 0, 1);

        // --- Блок 2. Клиент ---
        SetColRow("BrokerId", 1, 1);
        SetColRow("ClaimType", 2, 1);
        SetColRow("Client", 0, 2);
        SetColRow("ClientDocument", 1, 2);
        SetColRow("ClientAddress", 2, 2);
        SetColRow("Phone", 0, 3);
        SetColRow("Ogrn", 1, 3);
        SetColRow("Inn", 2, 3);

        // --- Блок 3. Автомобиль ---
        SetColRow("BrandId", 0, 4);
        SetColRow("ReleaseYear", 1, 4);
        SetColRow("Snils", 2, 4);
        SetColRow("ModelId", 0, 5);
        SetColRow("Vin", 1, 5);
        // The rowSpan of 2 covers rows 5 and 6 of column 2. That is why row 6 places fields only
        // in columns 0 and 1.
        SetColRow("VehicleDescription", 2, 5, rowSpan: 2);
        SetColRow("FrameId", 0, 6);
        SetColRow("EngineCapacity", 1, 6);
        SetColRow("EngineId", 0, 7);
        SetColRow("Power", 1, 7);
        SetColRow("CategoryId", 0, 8);
        SetColRow("MaxWeight", 1, 8);
        SetColRow("CheckListId", 0, 9);
        SetColRow("EquipedWeight", 1, 9);
        SetColRow("BackSeatsCnt", 1, 10);
        SetColRow("GlonassId", 0, 11);
        SetColRow("BlankNoId", 1, 11);
        SetColRow("Color", 2, 11);
        SetColRow("GlonassModel", 0, 12);
        SetColRow("BlankAddNoId", 1, 12);
        SetColRow("DriveType", 2, 12);
        SetColRow("Email", 0, 13);
        SetColRow("BlankAdd2NoId", 1, 13);
        SetColRow("SeatsQty", 2, 13);
        SetColRow("StatusId", 0, 14);
        // The colSpan of 2 covers columns 1 and 2 of row 14, next to StatusId in column 0.
        SetColRow("CheckListComments", 1, 14, colSpan: 2);

        // --- Блок 4. Письмо ---
        SetColRow("MailFrom", 0, 15);
        SetColRow("MailSubject", 1, 15);
        SetColRow("MailDated", 2, 15);

        // Called only after every placement above, so a warning means a real omission.
        WarnAboutUnplacedFields();

        // По заявке данные машины пишутся в неё и в документы не попадают —
        // для документов они из чек-листа. Чтобы это читалось на форме:
        // подпись помечена и снабжена подсказкой, поле выключено.
        foreach (var fieldName in VehicleFieldsByClaim)
        {
            // A field absent from the layout is skipped for labelling, but the disable step below
            // still tries its control.
            var item = DataLayout.GetItemByFieldName(fieldName);
            if (item != null)
            {
                // Example: a label "Марка" becomes "Марка (по заявке)".
                item.Text = $"{item.Text} (по заявке)";
                item.OptionsToolTip.ToolTip = "В документы не идёт: машина печатается по чек-листу";
            }

            if (DataLayout.GetControlByFieldName(fieldName) is BaseEdit vehicleEdit)
            {
                vehicleEdit.Enabled = false;
            }
        }

        // «Комментарии из чек-листа» только для чтения: значение копируется
        // из выбранного чек-листа.
        if (DataLayout.GetControlByFieldName("CheckListComments") is BaseEdit commentsEdit)
        {
            commentsEdit.Properties.ReadOnly = true;
            commentsEdit.Enabled = false;
            commentsEdit.ReadOnly = true;
        }

        // EndUpdate comes before ResumeLayout(false), the reverse of the opening order.
        DataLayout.EndUpdate();
        DataLayout.ResumeLayout(false);
    }

    /// <summary>
    /// Wires dependent lookups once the record is loaded. Filters and handlers are attached before
    /// the initial loads at the end, so those loads use the restored filters.
    /// </summary>
    protected override async Task AfterFormOnLoad()
    {
        var brandCtrl = DataLayout.GetLookup<VehicleBrandModel>("BrandId");
        var modelCtrl = DataLayout.GetLookup<VehicleModelModel>("ModelId");
        var frameCtrl = DataLayout.GetLookup<VehicleFrameModel>("FrameId");
        var laboratoryCtrl = DataLayout.GetLookup<LaboratoryModel>("LaboratoryId");
        var checkListCtrl = DataLayout.GetLookup<DocChecklistModel>("CheckListId");

        brandCtrl.Options.LoadDataOnPopup = true;
        modelCtrl.Options.LoadDataOnPopup = true;
        frameCtrl.Options.LoadDataOnPopup = true;
        checkListCtrl.Options.LoadDataOnPopup = true;
        // "1=0" matches no rows, so the model and frame lists stay empty until a brand or model is
        // known.
        modelCtrl.Options.QueryConditions = " 1=0 ";
        frameCtrl.Options.QueryConditions = " 1=0 ";
        // Limits checklists to rows whose LaboratoryLaneId is a lane at an address of the
        // laboratory given in @LaboratoryId.
        checkListCtrl.Options.QueryConditions =
            " \r\n            EXISTS\r\n             (SELECT NULL\r\n              FROM laboratory_lanes ll\r\n                   INNER JOIN laboratories_address la\r\n                      ON     la.Id = ll.LaboratoryAddressId\r\n                         AND x.LaboratoryLaneId = ll.Id\r\n                         AND la.LaboratoryId = @LaboratoryId) ";
        checkListCtrl.Options.QueryParameters ??= new Dictionary<string, object>();
        // Seeded from the record. With no record or no laboratory the parameter is null, and the
        // EXISTS condition then matches nothing.
        checkListCtrl.Options.QueryParameters.AddOrUpdate("LaboratoryId", Record?.LaboratoryId);

        // Restores the brand and model filters for an existing record, so the saved model and
        // frame show in their lookups.
        if (Record is { BrandId: > 0 })
        {
            modelCtrl.Options.QueryConditions = " BrandId = @BrandId ";
            modelCtrl.Options.QueryParameters.AddOrUpdate("BrandId", Record.BrandId);
        }

        if (Record is { ModelId: > 0 })
        {
            frameCtrl.Options.QueryConditions = " ModelId = @ModelId ";
            frameCtrl.Options.QueryParameters.AddOrUpdate("ModelId", Record.ModelId);
        }

        // A brand change filters models by the new brand, reloads them, and clears the frame
        // lookup. The chosen model value itself is not cleared here.
        brandCtrl.EditValueChanged += async (sender, _) =>
        {
            if (sender is not BaseSearchLookUpEdit<VehicleBrandModel> lookUpEdit)
            {
                return;
            }

            modelCtrl.Options.QueryConditions = " BrandId = @BrandId ";
            modelCtrl.Options.QueryParameters.AddOrUpdate("BrandId", lookUpEdit.EditValue);

            await modelCtrl.LoadDataAsync();

            frameCtrl.ClearData(true);
        };

        // A model change refilters and reloads frames by the new model id.
        modelCtrl.EditValueChanged += async (sender, _) =>
        {
            if (sender is not BaseSearchLookUpEdit<VehicleModelModel> lookUpEdit)
            {
                return;
            }

            frameCtrl.Options.QueryConditions = " ModelId = @ModelId ";
            frameCtrl.Options.QueryParameters.AddOrUpdate("ModelId", lookUpEdit.EditValue);

            await frameCtrl.LoadDataAsync();
        };

        // A laboratory change resets the checklist and refilters it by the new laboratory. It then
        // recalculates the claim number within that laboratory.
        laboratoryCtrl.EditValueChanged += async (sender, _) =>
        {
            if (sender is not BaseSearchLookUpEdit<LaboratoryModel> lookUpEdit)
            {
                return;
            }

            // Clearing EditValue raises the checklist handler below, which also clears
            // CheckListComments.
            checkListCtrl.EditValue = null;

            checkListCtrl.Options.QueryParameters.AddOrUpdate("LaboratoryId", lookUpEdit.EditValue);

            await checkListCtrl.LoadDataAsync();

            if (Record is { LaboratoryId: > 0 })
            {
                await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
                // Dapper takes @LaboratoryId from the matching property of Record. Example: if the
                // lab's highest No is 41, No becomes 42; if the lab has no claims, isnull(max, 0)
                // + 1 gives 1.
                Record.No = await db.ExecuteScalarAsync<int>(
                    "SELECT isnull(max(No), 0) + 1 FROM doc_claims where LaboratoryId = @LaboratoryId ",
                    Record);
            }
        };
        
        // Copies the comments of the chosen checklist into the record. It reads the focused grid
        // row, not EditValue, because the row carries Comments.
        checkListCtrl.EditValueChanged += (sender, _) =>
        {
            if (Record == null) return;

            if (sender is not SearchLookUpEdit slue) return;

            var grid = (GridView)slue.Properties.View;

            if (slue.EditValue == null)
            {
                Record.CheckListComments = null;
                return;
            }

            // When the focused row is not a checklist model, the existing comments are left
            // unchanged.
            if (grid.GetRow(grid.FocusedRowHandle) is not DocChecklistModel selectedDoc)
            {
                return;
            }

            Record.CheckListComments = selectedDoc.Comments;
        };

        // Preloads the dependent lists for a record that already has a brand or model. A new
        // record leaves them empty until the user chooses one.
        if ((Record?.BrandId ?? 0) > 0)
        {
            await modelCtrl.LoadDataAsync();
        }

        if ((Record?.ModelId ?? 0) > 0)
        {
            await frameCtrl.LoadDataAsync();
        }

        await base.AfterFormOnLoad();
    }

    /// <summary>
    /// Runs after base.SetToolbar so the base links exist. The buttons are inserted at positions 5,
    /// 6, 7 and 8, in the order they are created.
    /// </summary>
    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();
        
        OpenDocCheckListsBtn = new BarLargeButtonItem(BarMng, "Чек-лист")
        {
            PaintStyle = BarItemPaintStyle.CaptionInMenu,
            Name = nameof(OpenDocCheckListsBtn)
        };
        
        OpenDocCheckListsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons 
            ? Resources.checklist_16 
            : Resources.checklist_32;
        OpenDocCheckListsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;

        OpenDocCheckListsBtn.ItemClick += OpenDocCheckListsBtnOnItemClick;

        Toolbar.LinksPersistInfo.Insert(5, new LinkPersistInfo(OpenDocCheckListsBtn, true));

        // Просмотр / Скачать — кнопки с выпадающим списком шаблонов.
        ViewTemplateBtn = new BarLargeButtonItem(BarMng, "Просмотр")
        {
            PaintStyle = BarItemPaintStyle.CaptionInMenu,
            Name = nameof(ViewTemplateBtn)
        };

        ViewTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? Resources.viewfile_16
            : Resources.viewfile_32;
        ViewTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;
        ViewTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionInMenu;
        ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
        // With ActAsDropDown false, a click on the button body raises ItemClick and only the arrow
        // opens the popup. ResolveReports then receives either the button or a popup item.
        ViewTemplateBtn.ActAsDropDown = false;
        ViewTemplateBtnPopUpMenu = new PopupMenu(BarMng) { Name = nameof(ViewTemplateBtnPopUpMenu) };
        ViewTemplateBtn.DropDownControl = ViewTemplateBtnPopUpMenu;
        ViewTemplateBtn.ItemClick += ViewTemplateBtnOnItemClick;

        Toolbar.LinksPersistInfo.Insert(6, new LinkPersistInfo(ViewTemplateBtn, true));

        // Popup items reuse the same click handler, and the clicked item in the event args tells
        // which template was picked.
        DocClaimTemplateActions.PopulateTemplatePopup(
            ViewTemplateBtnPopUpMenu,
            "View",
            ViewTemplateBtnOnItemClick,
            true);
        
        DownloadTemplateBtn = new BarLargeButtonItem(BarMng, "Скачать")
        {
            PaintStyle = BarItemPaintStyle.CaptionInMenu,
            Name = nameof(DownloadTemplateBtn)
        };
        
        DownloadTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png")
            : DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
        DownloadTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;
        DownloadTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionInMenu;
        DownloadTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
        DownloadTemplateBtn.ActAsDropDown = false;
        DownloadTemplateBtnPopUpMenu = new PopupMenu(BarMng) { Name = nameof(DownloadTemplateBtnPopUpMenu) };
        DownloadTemplateBtn.DropDownControl = DownloadTemplateBtnPopUpMenu;
        DownloadTemplateBtn.ItemClick += DownloadTemplateBtnOnItemClick;

        Toolbar.LinksPersistInfo.Insert(7, new LinkPersistInfo(DownloadTemplateBtn));

        DocClaimTemplateActions.PopulateTemplatePopup(
            DownloadTemplateBtnPopUpMenu,
            "Download",
            DownloadTemplateBtnOnItemClick,
            true);

        (SignBtn, SignBtnPopUpMenu) = DocClaimSign.CreateButton(BarMng, SignBtnOnItemClick);
        Toolbar.LinksPersistInfo.Insert(8, new LinkPersistInfo(SignBtn));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }
    /// <summary>
    /// Signing needs a saved record with no pending edits: a non-positive Id or any change shows
    /// "Сохраните запись" and stops.
    /// </summary>
    private async void SignBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (Record == null || e.Item == null)
        {
            return;
        }
        
        if (Record.Id <= 0 || HasRecordChanged)
        {
            XtraMessageBox.Show(
                "Сохраните запись",
                "Подписать",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // A popup item for a specific document type yields a FileType, which is signed with a
        // preview callback. Any other click yields no type, and the record is queued for signing
        // instead.
        var fixedType = DocClaimTemplateActions.SignDocumentType(e);

        // Выбран конкретный тип документа — подписывается он, с предпросмотром.
        if (fixedType is FileType fileType)
        {
            await DocClaimSign.OnDocumentAsync(
                new List<DocClaimModel> { Record },
                fileType,
                async () =>
                {
                    // The loading panel covers only the preview. A preview error is logged and
                    // shown without cancelling the rest of the sign flow run by DocClaimSign.
                    var loadingHandle = ShowLoadingPanel();

                    try
                    {
                        await UiExts.OpenSignPreviewAsync(
                            new List<DocClaimModel> { Record },
                            fileType);
                    }
                    catch (Exception exception)
                    {
                        Program.Log.Error(exception);
                        XtraMessageBox.Show(exception.Message, "Подписать", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        HideLoadingPanel(loadingHandle);
                    }
                });
            return;
        }

        await DocClaimSign.EnqueueAsync(new List<DocClaimModel> { Record });
    }

    /// <summary>
    /// Only a saved record, with Id greater than 0, can open its checklists. Otherwise the click
    /// does nothing.
    /// </summary>
    private async void OpenDocCheckListsBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (Record?.Id > 0)
        {
            await UiExts.OpenDocCheckListsFormFromDocClaimAsync([Record.Id]);
        }
    }

    /// <summary>
    /// Viewing is blocked while edits are unsaved, so the reports render the stored data. The
    /// loading panel is hidden in finally, even when resolving or opening reports throws.
    /// </summary>
    private async void ViewTemplateBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (Record == null)
        {
            return;
        }

        if (HasRecordChanged)
        {
            XtraMessageBox.Show(
                "Сохраните запись",
                "Просмотр документов",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        var loadingPanelHandle = ShowLoadingPanel();
        try
        {
            var reports = DocClaimTemplateActions.ResolveReports(e);
            await UiExts.OpenDocClaimsReportsAsync(new List<DocClaimModel> { Record }, reports);
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            HideLoadingPanel(loadingPanelHandle);
        }
    }

    /// <summary>
    /// Unsaved edits block the download. The user then picks a target folder, and cancelling the
    /// dialog ends it before any loading panel appears.
    /// </summary>
    private void DownloadTemplateBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (Record == null)
        {
            return;
        }

        if (HasRecordChanged)
        {
            XtraMessageBox.Show(
                "Сохраните запись",
                "Скачивание документов",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        var folderBrowserDialog = new FolderBrowserDialog
        {
            Description = "Выберите папку для выгрузки",
            ShowNewFolderButton = true,
        };

        if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        var loadingPanelHandle = ShowLoadingPanel();

        try
        {
            // ResolveReports also reports, through the out flag, whether attached files should be
            // downloaded with the reports.
            var reports = DocClaimTemplateActions.ResolveReports(e, out var downloadAttachments);

            // A single-entry map marks the current record for the Сформировать action. The
            // ProcessForm then generates the chosen reports into the folder.
            var toDoList = new List<DocClaimModel> { Record }
                .ToDictionary(k => k, _ => ToDoActionEnum.Сформировать);

            var processForm = new ProcessForm<DocClaimModel>(
                toDoList,
                typeof(ParametersValuesService),
                new ProcessFormParametersModel<DocClaimModel>
                {
                    Directory = folderBrowserDialog.SelectedPath,
                    Reports = reports.Cast<IReport<DocClaimModel>>().ToList(),
                    DownloadAttachmentFiles = downloadAttachments
                },
                readOnly: false)
            {
                Text = "Скачивание документов"
            };
            processForm.ToDoAction += DocClaimListForm.ToDoAction;
            processForm.ShowDialog();
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            HideLoadingPanel(loadingPanelHandle);
        }
    }

    // По заявке машина пишется в БД, но в документы не идёт (печатается по чек-листу).
    private static readonly string[] VehicleFieldsByClaim =
    [
        nameof(DocClaimModel.BrandId),
        nameof(DocClaimModel.ModelId),
        nameof(DocClaimModel.FrameId),
        nameof(DocClaimModel.EngineId),
        nameof(DocClaimModel.CategoryId)
    ];
    /// <summary>
    /// Filled by SetColRow and read by WarnAboutUnplacedFields. It lives as long as the form.
    /// </summary>
    private readonly HashSet<string> _placedFields = [];

    // Контрол вкладки «Результаты».
    private DocClaimParametersControl? _parametersControl;

    /// <summary>
    /// Returns true to allow the commit. With no record, or when the service returns null or an
    /// empty warning list, it commits silently. Otherwise the warnings are listed, one per line,
    /// under "Продолжить?", and only a Yes answer continues.
    /// </summary>
    protected override async Task<bool> CheckBeforeCommitAsync()
    {
        if (Record == null)
        {
            return true;
        }

        if (Crud is not DocClaimsService localCrud)
        {
            // Every constructor passes a DocClaimsService, so this throws only if Crud is replaced
            // elsewhere.
            throw new Exception("Не удалось преобразовать crud");
        }

        var warnings = await localCrud.GetWarningsAsync(Record.Id);

        if (warnings?.Count is null or 0)
        {
            return true;
        }

        var result = XtraMessageBox.Show($"Продолжить?\r\n{string.Join("\r\n", warnings)}", "Проведение документа", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

        return result == DialogResult.Yes;
    }
}
