/*
 * DTOs for dictionary items, experts and inspections, paged filters and list pages, plus
 * RefIdOrText, a value that holds either a dictionary id or free text. RefIdOrTextConverter maps a
 * JSON number to Id and a JSON string to Text. A blank string becomes null through the string
 * conversion. On output, Id wins over Text.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalriTo.Mobile;

public class DictionaryCreateDto
{
    public string? Name { get; set; }

    /// <summary>Пусто — элемент верхнего уровня.</summary>
    public int? ParentId { get; set; }
}

public class DictionaryItemDto
{
    public int Id { get; set; }
    public string? Name { get; set; }

    /// <summary>
    /// Родитель элемента; у элементов верхнего уровня не выводится.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? ParentId { get; set; }
}

public class ExpertDirectoryItemDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int LineId { get; set; }
    public string? LineName { get; set; }
}

public class InspectionDto
{
    public int Id { get; set; }
    public string? Vin { get; set; }

    /// <summary>Название лаборатории.</summary>
    public string? LaboratoryName { get; set; }

    public int PhotosCount { get; set; }
    public string? ExternalKey { get; set; }
    public DateTime? Created { get; set; }
}

public class InspectionCreateDto
{
    public string? Vin { get; set; }

    /// <summary>Диагностический ключ заявки.</summary>
    public string? ExternalKey { get; set; }
}

public class InspectionsFilter
{
    public string? Vin { get; set; }
    public string? ExternalKey { get; set; }
    /// <summary>
    /// Page and Rows keep these defaults when the request omits them.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Rows { get; set; } = 50;
}

public class InspectionListDto
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int Rows { get; set; }
    public List<InspectionDto> Items { get; set; } = new();
}

/// <summary>
/// Справочное поле с выбором «id или свой текст»: в JSON —
/// либо число (id из справочника), либо строка текста.
/// Пустая строка и null дают отсутствие значения.
/// </summary>
[JsonConverter(typeof(RefIdOrTextConverter))]
public sealed class RefIdOrText
{
    public int? Id { get; init; }
    public string? Text { get; init; }

    /// <summary>
    /// A null, empty or whitespace string gives null rather than an empty Text, so "  " reads the
    /// same as a missing value.
    /// </summary>
    public static implicit operator RefIdOrText?(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : new RefIdOrText { Text = text };

    public static implicit operator RefIdOrText(int id) => new() { Id = id };

    /// <summary>
    /// Id takes priority over Text. For example, Id = 5 gives "5", Text "red" with no Id gives
    /// "red", and neither gives "".
    /// </summary>
    public override string ToString() => Id?.ToString() ?? Text ?? string.Empty;
}

public sealed class RefIdOrTextConverter : JsonConverter<RefIdOrText?>
{
    /// <summary>
    /// A number must fit GetInt32, so 1.5 or a value above int.MaxValue throws. A string passes
    /// through the implicit operator, so a blank string yields null. Any other token, such as true
    /// or an object, raises JsonException.
    /// </summary>
    public override RefIdOrText? Read(
        ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType switch
        {
            JsonTokenType.Null => null,
            JsonTokenType.Number => new RefIdOrText { Id = reader.GetInt32() },
            JsonTokenType.String => reader.GetString(),
            _ => throw new JsonException("Ожидается число (id из справочника) либо строка со значением."),
        };

    public override void Write(
        Utf8JsonWriter writer, RefIdOrText? value, JsonSerializerOptions options)
    {
        // When both Id and Text are set, only Id is written. A null value, or one with neither
        // set, becomes JSON null.
        if (value?.Id is { } id)
            writer.WriteNumberValue(id);
        else if (value?.Text is { } text)
            writer.WriteStringValue(text);
        else
            writer.WriteNullValue();
    }
}
