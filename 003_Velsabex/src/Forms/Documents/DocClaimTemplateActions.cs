using System.ComponentModel.DataAnnotations;
using Velsabex.Reports;
using Velsabex.Utils;
using JalriTo;
using DevExpress.XtraBars;

namespace Velsabex.Forms.Documents;

/// <summary>Разбор нажатия кнопки шаблона формы документов заявок и заполнение её выпадающего меню шаблонами.</summary>
public static class DocClaimTemplateActions
{
    /// <summary>Шаблон нажатой кнопки формы документов заявок: для пункта с типом файла — соответствующий ему <see cref="DocClaimReport"/>, для «Параметры и значения» — <see cref="ParametersValuesDocClaimReport"/>,
    /// для кнопки без меню — <see cref="DocClaimReport"/> по умолчанию.</summary>
    public static List<IDocClaimReport> ResolveReports(ItemClickEventArgs e)
    {
        // The tag set by PopulateTemplatePopup picks the report: no tag is the button itself, a
        // FileType is a menu item, a string is "Parameters and values".
        switch (e.Item.Tag)
        {
            case null:
                return [new DocClaimReport()];
            case FileType fileType:
                return [new DocClaimReport(fileType)];
            case string:
                return [new ParametersValuesDocClaimReport()];
            default:
                // Any other tag type is an item this class did not add.
                throw new Exception("Необработанный тип " + e.Item.Tag.GetType().Name);
        }
    }

    /// <summary><see cref="ResolveReports(ItemClickEventArgs)"/> и признак, что фотографии для выбранных заявок надо подгрузить перед формированием — только для кнопки без меню.</summary>
    public static List<IDocClaimReport> ResolveReports(ItemClickEventArgs e, out bool downloadPhotos)
    {
        // Photos are loaded only for a click on the button body, not for a single file type.
        downloadPhotos = e.Item.Tag is null;
        return ResolveReports(e);
    }

    /// <summary>Какой вид документа выбрал в меню кнопки «Подписать» заполнивший её <see cref="PopulateTemplatePopup"/> пункт с тегом-типом файла; <c>null</c> — клик по самой кнопке.</summary>
    public static FileType? SignDocumentType(ItemClickEventArgs e) => e.Item?.Tag as FileType?;

    /// <summary>Заполняет выпадающее меню кнопки типами файлов дела и видами документов, подписываемых отдельно.
    /// <paramref name="parametersItem"/> (по умолчанию) добавляет пункт «Параметры и значения».</summary>
    public static void PopulateTemplatePopup(PopupMenu popup, string actionPrefix, ItemClickEventHandler handler, bool parametersItem = true)
    {
        // A separator goes before the first item of each group only.
        var addSeparator = true;
        foreach (var file in DocClaimListForm.CaseFileTypes)
        {
            var displayName = file.GetAttribute<DisplayAttribute>()?.Name;
            // Falls back to the enum name when DisplayAttribute has no name or a blank one.
            displayName = string.IsNullOrWhiteSpace(displayName) ? file.ToString("G") : displayName;
            popup.AddButton($"{actionPrefix}FileType{(int)file}Btn", displayName, addSeparator, file).ItemClick += handler;
            addSeparator = false;
        }

        addSeparator = true;
        foreach (var document in DocClaimListForm.SeparateDocumentTypes)
        {
            var displayName = document.GetAttribute<DisplayAttribute>()?.Name;
            displayName = string.IsNullOrWhiteSpace(displayName) ? document.ToString("G") : displayName;
            // Item names use the enum's numeric value, so the case-file and separate-document
            // kinds must not share values within one menu.
            popup.AddButton($"{actionPrefix}FileType{(int)document}Btn", displayName, addSeparator, document).ItemClick += handler;
            addSeparator = false;
        }

        if (!parametersItem)
            return;

        const string parametersItemCaption = "Параметры и значения";
        popup.AddButton($"{actionPrefix}AllParametersBtn", parametersItemCaption, beginGroup: true, "parameters")
                .ItemClick += handler;
    }
}
