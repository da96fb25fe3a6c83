/*
 * Describes one row that references a record through a foreign key: constraint, table, column, row
 * id and creator. Each read of Type maps the table name to a model type. Name and PropertyName use
 * that type to get business names, and fall back to the raw table and column names when no type
 * matches.
 */
using Velsabex.Utils;
using JalriTo;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

/// <summary>
/// Модель ссылки на таблицу
/// </summary>
public class RecordLinkModel
{
    /// <summary>
    /// Ограничение по внешнему ключу
    /// </summary>
    [JalriTo.Attributes.ColumnInvisible()]
    [Display(Name = "Ограничение")]
    public string? ConstraintName { get; set; }

    /// <summary>
    /// Имя таблицы
    /// </summary>
    [JalriTo.Attributes.ColumnInvisible()]
    [Display(Name = "Таблица")]
    public string? TableName { get; set; }

    /// <summary>
    /// Resolved anew on every access, so Name and PropertyName each repeat the lookup;
    /// Browsable(false) keeps it out of grids.
    /// </summary>
    [Browsable(false)]
    public Type? Type => Velsabex.Utils.Exts.TableNameToType(TableName);

    /// <summary>
    /// Имя поля в таблице
    /// </summary>
    [JalriTo.Attributes.ColumnInvisible()]
    [Display(Name = "Колонка")]
    public string? ColumnName { get; set; } = null;

    /// <summary>
    /// Бизнес наименование класса
    /// </summary>
    [Display(Name = "Объект")]
    public string? Name
    {
        get
        {
            if (Type != null) return UiExts.GetBusinessName(Type);
            else return TableName;
        }
    }

    [Display(Name = "Свойство объекта")]
    public string PropertyName
    {
        get
        {
            // The column name is translated to the matching property of the resolved type; with no
            // type it is returned unchanged.
            if (Type != null) return Velsabex.Utils.Exts.ColumnNameToPropertyName(Type, ColumnName!);
            else return ColumnName!;
        }
    }

    /// <summary>
    /// Идентификатор записи
    /// </summary>
    [Display(Name = "Идентификатор объекта")]
    public int Id { get; set; }

    [Display(Name = "Ответственный #")]
    public string? CreatedBy { get; set; }

    [Display(Name = "Дата создания")]
    [DisplayFormat(DataFormatString = "dd.MM.yyyy HH:mm:ss")]
    public DateTime Created { get; set; }
}
