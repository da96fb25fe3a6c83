/*
 * Record card for a vehicle body that checks its transmission and drive enums against reference
 * texts held in three variant parameters. After load it adds a reset button to the two enum combo
 * boxes and reads the Ids of the v_transmission, v_gearbox and v_layout parameters straight from
 * the database. VariantTextWarning compares the enum values with the parameter values entered on
 * the form and builds a warning text. The save and close handlers show that warning and let the
 * user cancel. Closing an unsaved new body asks whether to save instead of running that check.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Dapper;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Forms.Refs
{
    public class VehicleFrameRecordForm : BaseRecordForm<VehicleFrameModel>
    {
        // Id параметров-вариантов кузова (v_transmission/v_gearbox/v_layout). Грузится в AfterFormOnLoad.
        private Dictionary<string, int> _variantTagIds = [];
        
        public VehicleFrameRecordForm(BaseRecordFormOptions? parameters = null) : base(new VehicleFramesService(), parameters) { }
        public VehicleFrameRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new VehicleFramesService(), id, parameters) { }
        public VehicleFrameRecordForm(VehicleFrameModel record, BaseRecordFormOptions? parameters = null) : base(new VehicleFramesService(), record, parameters) { }

        /// <summary>
        /// Configures the body's parameters panel, shown under the "additional parameters" tab
        /// title, before the base load.
        /// </summary>
        protected override Task BeforeFormOnLoadAsync()
        {
            Options ??= new BaseRecordFormOptions();
            Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
            Options.ParametersOptions.HasParameters = true;
            Options.ParametersOptions.Editable = Options.Editable;
            Options.ParametersOptions.SourceTypes = [SourceType.Frame];
            Options.ParametersOptions.ParametersListControlType = typeof(VehicleFrameParametersControl);
            Options.ParametersOptions.HeightAdd = UiExts.ZoomToHeight(220, 240, 285);
            Options.ParametersOptions.TabTitle = "Дополнительные параметры";

            return base.BeforeFormOnLoadAsync();
        }

        protected override async Task AfterFormOnLoad()
        {
            // Пустое значение показывается как «любой»; добавленная кнопка сбрасывает выбор.
            foreach (string fieldName in new[] { nameof(VehicleFrameModel.TransmissionType), nameof(VehicleFrameModel.DriveType) })
            {
                // Only fields shown by an ImageComboBoxEdit get the reset button; a missing field
                // or another editor type is skipped.
                if (DataLayout.GetControlByFieldName(fieldName) is ImageComboBoxEdit cmb)
                {
                    cmb.Properties.NullText = "любой";
                    cmb.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Right) { ToolTip = "Любой" });
                    cmb.ButtonClick += (_, args) =>
                    {
                        // The reset only works when the editor is not read-only, so a locked card
                        // cannot have its value cleared this way.
                        if (args.Button.Kind == ButtonPredefines.Right && !cmb.Properties.ReadOnly)
                        {
                            cmb.EditValue = null;
                        }
                    };
                }
            }

            try
            {
                // The connection is disposed asynchronously when the try block ends.
                await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);

                // Dapper maps the Id and Tag columns onto the tuple; a tag with no row in the
                // table is simply absent from the result.
                var rows = await connection.QueryAsync<(int Id, string Tag)>(
                    "SELECT Id, Tag FROM dbo.parameters WHERE Tag IN (N'v_transmission', N'v_gearbox', N'v_layout')"
                );

                // If two rows share a tag, ToDictionary throws, the catch logs it and the map
                // keeps its earlier empty value.
                _variantTagIds = rows.ToDictionary(t => t.Tag, t => t.Id);
            }
            catch (Exception ex)
            {
                // A failure is only logged; the form still loads, and with an empty map the
                // variant check returns no warning.
                Program.Log.Error(ex);
            }

            await base.AfterFormOnLoad();
        }

        protected override void SaveBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            // A call whose sender is the form itself skips the variant prompt; any other sender,
            // including null from the close handler, goes through it.
            if (!ReferenceEquals(sender, this))
            {
                var warning = VariantTextWarning();
                // Cancel or closing the box aborts the save; only OK continues to the base save.
                if (warning != null
                    && XtraMessageBox.Show(
                            $"{warning}{Environment.NewLine}{Environment.NewLine}Сохранить кузов?",
                            "Вариант кузова",
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    return;
                }
            }

            base.SaveBtnOnItemClick(sender, e);
        }

        protected override Task<bool> OnFormClosingAsync()
        {
            // Without unsaved changes, closing goes straight to the base handling.
            if (HasRecordChanged)
            {
                // Новый кузов: спрашиваем, сохранить ли. «Да» сохраняет, карточка остаётся открытой.
                if (Record is { Id: <= 0 })
                {
                    switch (XtraMessageBox.Show(
                        $"Новый кузов не сохранён. Сохранить?{Environment.NewLine}{Environment.NewLine}«Да» — сохранить, карточка останется открытой (закройте её после сохранения); «Нет» — закрыть без сохранения.",
                    "Запись изменена",
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Question))
                    {
                        case DialogResult.Yes:
                            // Saving with a null sender still passes through the variant warning,
                            // and true keeps the card open after the save.
                            SaveBtnOnItemClick(null, null);
                            return Task.FromResult(true); // остаёмся в форме

                        case DialogResult.No:
                            return Task.FromResult(false); // закрываем без сохранения

                        default: // Cancel и крестик
                            return Task.FromResult(true); // остаёмся в форме
                    }
                }

                // Существующий кузов: предупреждаем о несоответствии варианта.
                var warning = VariantTextWarning();
                // For an existing body with changes, a conflict prompt lets the user stay on the
                // card; OK passes on to the base closing logic.
                if (warning != null
                    && XtraMessageBox.Show($"{warning}{Environment.NewLine}{Environment.NewLine}Продолжить закрытие?", "Вариант кузова", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)

                {
                    return Task.FromResult(true);
                }
            }
            return base.OnFormClosingAsync();
        }

        // Текст предупреждения, если справочный текст (v_transmission / v_gearbox / v_layout) расходится с перечислением. null — расхождений нет или проверять нечего.
        private string? VariantTextWarning()
        {
            try
            {
                // No check is made without a record or when both enums are empty, which the
                // editors show as "any".
                if (Record is not { } r || (r.TransmissionType == null && r.DriveType == null))
                {
                    return null;
                }

                // Values are collected from every RecordAdds entry that implements
                // IParametersValuesHost, so the check sees what is currently entered on the form.
                var rows = RecordAdds
                    .OfType<IParametersValuesHost>()
                    .SelectMany(h => h.ParameterRows)
                    .ToList();

                // Nothing can be compared without parameter rows or without tag Ids, for example
                // when the lookup query failed.
                if (rows.Count == 0 || _variantTagIds.Count == 0)
                {
                    return null;
                }

                // Resolves a tag to its parameter Id, then to the first row with that ParameterId,
                // and returns its value as text; null when the Id is unknown, no row matches or
                // the value is null.
                string? ValueOf(string tag)
                {
                    if (!_variantTagIds.TryGetValue(tag, out int id))
                    {
                        return null;
                    }
                    object? v = rows.FirstOrDefault(x => x.ParameterId == id)?.Value;
                    return v?.ToString();
                }

                var conflicts = new List<string>();

                // The transmission type is checked against both the transmission and gearbox texts
                // together; FrameVariants decides whether they conflict.
                if (FrameVariants.GearboxConflicts(r.TransmissionType, new[] { ValueOf("v_transmission"), ValueOf("v_gearbox") }))
                {
                    conflicts.Add($"тип КПП «{FrameVariants.KppText(r.TransmissionType)}», а трансмиссия " +
                                  $"«{ValueOf("v_transmission")}», коробка передач «{ValueOf("v_gearbox")}»");
                }
                if (FrameVariants.DriveConflicts(r.DriveType, ValueOf("v_layout")))
                {
                    conflicts.Add($"привод «{FrameVariants.DriveText(r.DriveType)}», а схема компоновки «{ValueOf("v_layout")}»");
                }

                // Conflicts are joined with "; " into a single sentence, so two conflicts A and B
                // give "У кузова A; B." followed by the advice text.
                return conflicts.Count == 0
                    ? null
                    : "У кузова " + string.Join("; ", conflicts)
                      + ". В документы идут тексты справочника — поправьте их в «Дополнительных параметрах», если это вариант кузова.";
            }
            catch (Exception ex)
            {
                // Any error is logged and treated as no warning, so a failing check does not block
                // saving or closing.
                Program.Log.Error(ex);
                return null;
            }
        }
    }
}
