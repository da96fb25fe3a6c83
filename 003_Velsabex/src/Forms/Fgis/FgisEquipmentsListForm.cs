/*
 * A list form for FGIS verification standards that adds an "Операции" drop-down with two bulk-fill
 * commands to the toolbar built by the base list form. Both menu items share one click handler,
 * which reads the clicked item's Name to choose a mapping type (inventory or serial number). It
 * then calls the concrete FgisEquipmentsService from the form options, reports how many records
 * were matched, and reloads the grid. Any failure is logged and shown in a message box, and the
 * grid's loading panel is hidden whether or not the operation succeeded.
 */
using System;
using System.Windows.Forms;
using JalriTo.Fgis;
using Velsabex.Controls;
using Velsabex.Properties;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Fgis;

/// <summary>
/// Форма поверочных эталонов ФГИС
/// </summary>
public class FgisEquipmentsListForm : BaseListForm<FgisEquipmentModel>
{
    /// <summary>
    /// Кнопка меню "Операции"
    /// </summary>
    protected DevExpress.XtraBars.BarLargeButtonItem BulkOperationsBtn;

    /// <summary>
    /// Кнопки меню "Операции"
    /// </summary>
    protected DevExpress.XtraBars.PopupMenu BulkOperationsBtnPopUpMenu;

    /// <summary>
    /// Кнопка меню "Операции - заполнить по инвентарным номерам"
    /// </summary>
    protected DevExpress.XtraBars.BarLargeButtonItem SetMappingBtn;
    
    /// <summary>
    /// Кнопка меню "Операции - заполнить по заводским номерам"
    /// </summary>
    protected DevExpress.XtraBars.BarLargeButtonItem SetMapping2Btn;


    /// <summary>
    /// Конструктор
    /// </summary>
    public FgisEquipmentsListForm()
        : base(new BaseListFormOptions<FgisEquipmentModel>
        {
            CrudService = new FgisEquipmentsService()
        })
    {
        
    }
    
    /// <inheritdoc />
    protected override void SetToolbar()
    {
        // The base toolbar must be built first, because the drop-down is inserted among its
        // existing links.
        base.SetToolbar();
        
        // Init and update are opened together and closed in reverse order at the end of the
        // method, so all the added items are applied as one batch.
        BarMng.BeginInit();
        Toolbar.BeginUpdate();
        
        BulkOperationsBtn = new DevExpress.XtraBars.BarLargeButtonItem(BarMng, "Операции")
        {
            PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu,
            Name = "BulkOperationsBtn",
        };
        BulkOperationsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? Resources.batch_processing_16
            : Resources.batch_processing_32;
        BulkOperationsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? DevExpress.XtraBars.BarItemCaptionAlignment.Right
            : DevExpress.XtraBars.BarItemCaptionAlignment.Bottom;
        BulkOperationsBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
        BulkOperationsBtn.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
        // With ActAsDropDown, clicking anywhere on the button opens the popup, not only its arrow.
        BulkOperationsBtn.ActAsDropDown = true;
        BulkOperationsBtnPopUpMenu = new PopupMenu(BarMng)
        {
            Name = nameof(BulkOperationsBtnPopUpMenu)
        };
        BulkOperationsBtn.DropDownControl = BulkOperationsBtnPopUpMenu;
        // Inserted at position 9 among the base links, which assumes at least nine already exist;
        // the true argument starts a new group before the button.
        Toolbar.LinksPersistInfo.Insert(9, new DevExpress.XtraBars.LinkPersistInfo(BulkOperationsBtn, true));
        
        
        // The Name set here must match a case in the handler's switch, or the click ends in the
        // unknown-type error.
        SetMappingBtn = new DevExpress.XtraBars.BarLargeButtonItem(BarMng, "Заполнить по инв.номерам")
        {
            PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu,
            Name = "SetMappingBtn",
        };
        SetMappingBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png")
            : ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");
        SetMappingBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? DevExpress.XtraBars.BarItemCaptionAlignment.Right
            : DevExpress.XtraBars.BarItemCaptionAlignment.Bottom;
        // Both menu items use the same handler, which tells them apart by Item.Name.
        SetMappingBtn.ItemClick += SetMappingBtnOnItemClick;
        BulkOperationsBtnPopUpMenu.AddItem(SetMappingBtn);
        
        SetMapping2Btn = new DevExpress.XtraBars.BarLargeButtonItem(BarMng, "Заполнить по завод.номерам")
        {
            PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu,
            Name = "SetMapping2Btn",
        };
        SetMapping2Btn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png")
            : ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");
        SetMapping2Btn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? DevExpress.XtraBars.BarItemCaptionAlignment.Right
            : DevExpress.XtraBars.BarItemCaptionAlignment.Bottom;
        SetMapping2Btn.ItemClick += SetMappingBtnOnItemClick;
        BulkOperationsBtnPopUpMenu.AddItem(SetMapping2Btn);
        
        
        Toolbar.EndUpdate();
        BarMng.EndInit();
    }
    

    /// <summary>
    /// Because this is an async void event handler, every exception is caught inside it rather than
    /// being allowed to escape to the UI thread.
    /// </summary>
    private async void SetMappingBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            string byStr;
            FgisEquipmentMappingType type;
            // For example, clicking SetMapping2Btn selects ЗавНомер and "заводским", so a result
            // of 5 is shown as "Установлено соответствие для 5 записей по заводским номерам".
            switch (e.Item.Name)
            {
                case "SetMappingBtn":
                    type = FgisEquipmentMappingType.ИнвНомер;
                    byStr = "инвентарным";
                    break;
                case "SetMapping2Btn":
                    type = FgisEquipmentMappingType.ЗавНомер;
                    byStr = "заводским";
                    break;
                default:
                    throw new ArgumentException("Неизвестный тип заполнения " + e.Item.Name);
            }

            // Shown after the switch, yet the finally block still hides the panel when the switch
            // throws.
            GridVw.ShowLoadingPanel();

            // SetMappingAsync is called on the concrete service type, so the options' CrudService
            // must be an FgisEquipmentsService, as the constructor sets it.
            if (Options.CrudService is not FgisEquipmentsService service)
            {
                throw new Exception("Не удалось получить crud");
            }
            int result = await service.SetMappingAsync(type);

            XtraMessageBox.Show(
                $"Установлено соответствие для {result} записей по {byStr} номерам",
                "Заполнение",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );

            // Runs only after the modal message is closed, and passes the row handle that was
            // focused before the reload.
            await LoadDataAsync(GridVw.FocusedRowHandle);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(
                ex.Message,
                "Ошибка заполнения",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }
}
