/*
 * Lists document actions: forming, signing, both, re-signing, FGIS upload, upload and send, and
 * refilling.
 */
namespace JalriTo
{
    public enum ToDoActionEnum
    {
        Сформировать,
        Подписать,
        СформироватьИПодписать,
        Переподписать,
        ВыгрузитьВоФгис,
        ВыгрузитьИОтправитьВоФгис,
        Перезаполнить
    }
}
