using DevExpress.XtraEditors;
using JalriTo.Sign;
using Velsabex.Utils;

namespace Velsabex.Forms.Documents;

public static partial class DocClaimSign
{
    /// <summary>
    /// Asks what to do with a document that is signed apart from the case: queue it for signing,
    /// look at its PDF, or nothing.
    /// </summary>
    private static DocumentAction AskDocumentAction(SignDocumentType document, int count)
    {
        var what = count == 1 ? "заявки" : $"{count} заявок";
        var answer = XtraMessageBox.Show(
            $"«{document.GetDisplayName()}» {what} подписывается отдельно от дела. Поставить в очередь подписи?\r\n\r\n"
            + "«Да» — поставить на подпись, «Нет» — посмотреть PDF с отметками ЭП, «Отмена» — ничего не делать.",
            "Подписать", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        return answer switch
        {
            DialogResult.Yes => DocumentAction.Подписать,
            DialogResult.No => DocumentAction.Просмотр,
            _ => DocumentAction.Отмена,
        };
    }
}
