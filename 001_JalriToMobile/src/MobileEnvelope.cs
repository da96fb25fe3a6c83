using System;
using System.Collections.Generic;

namespace JalriTo.Mobile;

/// <summary>
/// Конверт ответа API мобильного приложения: код ошибки, признак успеха,
/// сообщение и полезная нагрузка.
/// </summary>
public class ApiResponse<T>
{
    /// <summary>0 — успех, иное — код ошибки.</summary>
    public int ErrorCode { get; set; }

    /// <summary>true — запрос выполнен, false — ошибка.</summary>
    public bool Success { get; set; }

    /// <summary>Сообщение об ошибке; null при успехе.</summary>
    public string? Message { get; set; }

    /// <summary>Детали ошибки; при успехе null.</summary>
    public object? Errors { get; set; }

    /// <summary>Ошибки по полям; null при успехе.</summary>
    public Dictionary<string, string>? ErrorMessages { get; set; }

    /// <summary>Полезная нагрузка; null при ошибке.</summary>
    public T? Data { get; set; }
}

/// <summary>Ответ с произвольной полезной нагрузкой.</summary>
public class ApiResponse : ApiResponse<object>
{
    /// <summary>Успешный ответ с произвольной полезной нагрузкой.</summary>
    public static ApiResponse Ok(object? data = null) =>
        new() { ErrorCode = 0, Success = true, Data = data };

    /// <summary>
    /// Ответ с ошибкой; errorMessages — ошибки по полям.
    /// </summary>
    public static ApiResponse Fail(int errorCode, string message,
        Dictionary<string, string>? errorMessages = null) =>
        new() { ErrorCode = errorCode, Success = false, Message = message, ErrorMessages = errorMessages };
}

/// <summary>
/// Тело заявки POST /api/mobile/checklists.
/// </summary>
public class MobileChecklistCreateDto
{
    /// <summary>Диагностический ключ заявки.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("externalKey")]
    public string? ExternalKey { get; set; }

    /// <summary>Версия схемы модели.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("schemaVersion")]
    public int? SchemaVersion { get; set; }

    /// <summary>Контрольный лист.</summary>
    public CreateChecklistRequest? Data { get; set; }
}

/// <summary>
/// Фильтр списка заявок GET /api/mobile/checklists: по ключу и по VIN, со страницей.
/// </summary>
public class MobileChecklistFilter
{
    public string? ExternalKey { get; set; }
    public string? Vin { get; set; }
    /// <summary>
    /// Page numbering starts at 1. Both defaults apply only when the query leaves the value out.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Rows { get; set; } = 50;
}

/// <summary>Документ заявки: тип, состояние и ссылка на файл.</summary>
public class MobileChecklistDocumentDto
{
    /// <summary>Тип документа.</summary>
    public string? Kind { get; set; }

    /// <summary>Состояние документа.</summary>
    public string? Status { get; set; }

    /// <summary>Имя сформированного файла, когда готов.</summary>
    public string? Filename { get; set; }

    /// <summary>Ссылка на файл, когда готов.</summary>
    public string? Url { get; set; }

    public DateTime? CreatedAt { get; set; }
}

/// <summary>
/// Заявка (мобильный КЛ) в ответах GET со сформированными документами.
/// </summary>
public class MobileChecklistDto
{
    public int Id { get; set; }
    public string? ExternalKey { get; set; }
    public string? Vin { get; set; }
    public string? Status { get; set; }

    /// <summary>
    /// Папка заявки строкой; null у заявки без папки.
    /// </summary>
    public string? Folder { get; set; }

    public int? SchemaVersion { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// The list is initialized empty, so a checklist with no documents serializes as [] rather than
    /// null.
    /// </summary>
    public List<MobileChecklistDocumentDto> Documents { get; set; } = new();
}

/// <summary>Страница заявок (мобильных КЛ).</summary>
public class MobileChecklistListDto
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int Rows { get; set; }
    /// <summary>
    /// Items starts empty, so an empty page serializes as [] together with Total.
    /// </summary>
    public List<MobileChecklistDto> Items { get; set; } = new();
}

/// <summary>
/// Заявка (претензия) в ответах чтения бэк-части /api/app/mobileChecklists/*:
/// строка списка и карточка заявки.
/// </summary>
public class ClaimDto
{
    public int Id { get; set; }

    /// <summary>Номер претензии.</summary>
    public int No { get; set; }

    public DateTime Dated { get; set; }
    public string? Name { get; set; }

    /// <summary>Тип претензии: id и название.</summary>
    public int ClaimType { get; set; }

    public string? ClaimTypeName { get; set; }
    public bool Committed { get; set; }
    public bool Checked { get; set; }
    public int? StatusId { get; set; }
    public string? StatusName { get; set; }

    /// <summary>Лаборатория: id и название.</summary>
    public int LaboratoryId { get; set; }

    public string? LaboratoryName { get; set; }

    /// <summary>Страховая компания (null — не определена): id и название.</summary>
    public int? BrokerId { get; set; }

    public string? BrokerName { get; set; }

    /// <summary>Заявитель и его реквизиты.</summary>
    public string? Client { get; set; }

    public string? ClientDocument { get; set; }
    public string? ClientAddress { get; set; }
    public string? Inn { get; set; }
    public string? Snils { get; set; }
    public string? Ogrn { get; set; }

    public string? Phone { get; set; }
    public string? Email { get; set; }

    /// <summary>Справочные поля входящего письма.</summary>
    public string? MailFrom { get; set; }

    public string? MailSubject { get; set; }
    public DateTime? MailDated { get; set; }

    /// <summary>ТС из КЛ.</summary>
    public string? Vin { get; set; }

    public string? VehicleDescription { get; set; }

    /// <summary>Паспорт ТС: марка, модель, рама, двигатель, категория.</summary>
    public string? BrandName { get; set; }

    public string? ModelName { get; set; }
    public string? FrameName { get; set; }
    public string? EngineName { get; set; }
    public string? CategoryCode { get; set; }

    public int? ReleaseYear { get; set; }
    public int? EngineCapacity { get; set; }
    public decimal? Power { get; set; }
    public int? EquipedWeight { get; set; }
    public int? MaxWeight { get; set; }
    public string? Color { get; set; }
    public string? DriveType { get; set; }
    public string? SeatsQty { get; set; }
    public int? BackSeatsCnt { get; set; }
    public string? GlonassId { get; set; }
    public string? GlonassModel { get; set; }

    /// <summary>Идентификатор связанного КЛ.</summary>
    public int? CheckListId { get; set; }

    /// <summary>Имя папки заявки; null у заявки без папки.</summary>
    public string? CheckListName { get; set; }

    public string? Comments { get; set; }

    /// <summary>Комментарий из КЛ.</summary>
    public string? CheckListComments { get; set; }

    public DateTime? Created { get; set; }
}

/// <summary>
/// GET /api/app/mobileChecklists — страница заявок.
/// </summary>
public class ClaimListDto
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int Rows { get; set; }
    public List<ClaimDto> Items { get; set; } = new();
}

/// <summary>
/// Фильтр GET /api/app/mobileChecklists: период, справочники и страница.
/// </summary>
public class ClaimsFilter
{
    /// <summary>Дата претензии от.</summary>
    public DateTime? DatedFrom { get; set; }

    /// <summary>Дата претензии по.</summary>
    public DateTime? DatedTo { get; set; }

    public int? No { get; set; }

    public string? Vin { get; set; }

    public int? BrokerId { get; set; }
    public int? StatusId { get; set; }
    public bool? Checked { get; set; }
    public bool? Committed { get; set; }
    /// <summary>
    /// Same paging defaults as the other filters: page 1, 50 rows.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Rows { get; set; } = 50;
}

/// <summary>
/// PATCH /api/app/mobileChecklists/{id}: частичное обновление претензии —
/// статус и отметка «проверено», комментарий, контакт заявителя и справочные
/// поля входящего письма.
/// </summary>
public class ClaimPatchDto
{
    /// <summary>
    /// Every field is nullable, so null can mean "leave unchanged". An explicit null cannot be told
    /// apart from an absent one.
    /// </summary>
    public int? StatusId { get; set; }
    public bool? Checked { get; set; }
    public string? Comments { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? MailFrom { get; set; }
    public string? MailSubject { get; set; }
    public DateTime? MailDated { get; set; }
}

/// <summary>
/// POST /api/app/mobileChecklists — создание заявки (претензии) на бэк-части:
/// заявитель, тип претензии, справочники, входящее письмо, комментарий,
/// VIN и паспорт ТС.
/// </summary>
public class ClaimCreateDto
{
    public string? Client { get; set; }
    public string? ClientDocument { get; set; }
    public string? ClientAddress { get; set; }
    public string? Inn { get; set; }
    public string? Snils { get; set; }
    public string? Ogrn { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }

    /// <summary>Справочные поля входящего письма.</summary>
    public string? MailFrom { get; set; }

    public string? MailSubject { get; set; }
    public DateTime? MailDated { get; set; }

    /// <summary>Дата претензии.</summary>
    public DateTime? Dated { get; set; }

    public int? ClaimType { get; set; }
    public bool? Checked { get; set; }
    public int? BrokerId { get; set; }

    /// <summary>Начальный статус.</summary>
    public int? StatusId { get; set; }

    public int? CheckListId { get; set; }
    public string? Comments { get; set; }

    /// <summary>Справочники паспорта ТС, существующие id.</summary>
    public int? BrandId { get; set; }

    public int? ModelId { get; set; }
    public int? FrameId { get; set; }
    public int? EngineId { get; set; }
    public int? CategoryId { get; set; }

    public string? VehicleDescription { get; set; }

    /// <summary>ТС: реквизиты претензии.</summary>
    public string? Vin { get; set; }

    public int? ReleaseYear { get; set; }
    public int? EngineCapacity { get; set; }
    public decimal? Power { get; set; }
    public int? EquipedWeight { get; set; }
    public int? MaxWeight { get; set; }
    public string? Color { get; set; }
    public string? DriveType { get; set; }
    public string? SeatsQty { get; set; }
    public int? BackSeatsCnt { get; set; }
    public string? GlonassId { get; set; }
    public string? GlonassModel { get; set; }
}

/// <summary>
/// Файл претензии.
/// </summary>
public class AttachmentDto
{
    public int FileId { get; set; }
    public string? Filename { get; set; }

    /// <summary>MIME-тип файла.</summary>
    public string? MimeType { get; set; }

    public int Type { get; set; }
    public string? TypeName { get; set; }

    /// <summary>Размер файла, байт.</summary>
    public long Size { get; set; }

    /// <summary>Есть ли миниатюра.</summary>
    public bool HasThumbnail { get; set; }

    public DateTime Created { get; set; }

    /// <summary>Идентификатор фото на клиенте; не выводится, когда пуст.</summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientPhotoId { get; set; }

    /// <summary>Ссылка на скачивание.</summary>
    public string? Path { get; set; }
}

/// <summary>
/// Задание заявки: ведомость заданий и карточка.
/// </summary>
public class ClaimTaskDto
{
    public int Id { get; set; }
    public int? ClaimId { get; set; }

    /// <summary>Для ведомости — название заявки (претензии).</summary>
    public string? ClaimName { get; set; }

    /// <summary>Вид задания.</summary>
    public int Kind { get; set; }

    public string? KindName { get; set; }

    /// <summary>Статус задания.</summary>
    public int TaskStatus { get; set; }

    public string? TaskStatusName { get; set; }
    public string? Text { get; set; }

    /// <summary>Итог задания.</summary>
    public string? Resolution { get; set; }

    public int? AssigneeId { get; set; }
    public string? AssigneeName { get; set; }
    public string? ExternalKey { get; set; }
    public DateTime? Created { get; set; }
}

/// <summary>Создание задания внутри заявки.</summary>
public class ClaimTaskCreateDto
{
    public int? ClaimId { get; set; }
    public int? Kind { get; set; }
    public string? Text { get; set; }
    public string? ExternalKey { get; set; }
}

/// <summary>
/// Частичное обновление задания: статус, итог и исполнитель.
/// </summary>
public class ClaimTaskPatchDto
{
    /// <summary>
    /// Null here can mean "leave unchanged"; clearing a value by sending null cannot be expressed.
    /// </summary>
    public int? TaskStatus { get; set; }
    public string? Resolution { get; set; }
    public int? AssigneeId { get; set; }
}

/// <summary>
/// Filter for the task list. Null criteria are left unset.
/// </summary>
public class ClaimTasksFilter
{
    public int? ClaimId { get; set; }
    public int? Kind { get; set; }
    public int? TaskStatus { get; set; }
    public string? ExternalKey { get; set; }
    /// <summary>
    /// Same paging defaults as the other filters: page 1, 50 rows.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Rows { get; set; } = 50;
}

/// <summary>Страница заданий.</summary>
public class ClaimTaskListDto
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int Rows { get; set; }
    public List<ClaimTaskDto> Items { get; set; } = new();
}
