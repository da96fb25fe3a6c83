using System;
using System.ComponentModel.DataAnnotations;

namespace Velsabex.Services;

/// <summary>
/// Правило итоговой категории ТС для документов:
/// категория кузова чек-листа + отметка о повышенной проходимости — метка G
/// </summary>
public static class VehicleCategoryCode
{
    /// <summary>Метка итоговой категории в шаблонах документов</summary>
    public const string DocumentTag = "v_category";

    /// <summary>Суффикс метки «ТС повышенной проходимости»</summary>
    public const string GSuffix = "G";

    /// <summary>
    /// Итоговая категория ТС для документов: категория кузова + метка G (если отмечена опция повышенной проходимости)
    /// </summary>
    /// <param name="categoryCode">Категория кузова чек-листа, например B2 или M2</param>
    /// <param name="categoryCanBeG">В справочнике категорий эта категория имеет право на метку G ("может быть G")</param>
    /// <param name="checklistOptG">Помечена ли в чек-листе опция «ТС повышенной проходимости»</param>
    /// <returns>Вычисленная категория: B2 или B2G, М2 или M2G</returns>
    public static string ForDocuments(string? categoryCode, bool categoryCanBeG, bool checklistOptG)
    {
        // Without the option the code is returned as is, including null or untrimmed text.
        if (!checklistOptG)
        {
            return categoryCode!;
        }
        if (String.IsNullOrWhiteSpace(categoryCode))
        {
            throw new ValidationException("Не найдена категория ТС для опции «ТС повышенной проходимости» — проверьте кузов чек-листа и справочник категорий.");
        }
        // Cyrillic М and О become Latin, so "М2" with the option gives "M2G".
        var c = NormalizeCategory(categoryCode);
        // A code already ending in G is returned unchanged, even if the catalog does not mark it
        // as allowed.
        if (c.EndsWith(GSuffix, StringComparison.OrdinalIgnoreCase))
        {
            return c;
        }
        // The G suffix is added only for categories the catalog marks as able to carry it.
        if (!categoryCanBeG)
        {
            throw new ValidationException($"Категория ТС «{categoryCode}» не может быть {GSuffix}: в справочнике категорий у неё не отмечено «Может быть {GSuffix}». Отметьте категорию в справочнике или снимите опцию «ТС повышенной проходимости».");
        }
        return c + GSuffix;
    }

    /// <summary>Код категории: русские буквы М/О приводятся к латинским M/O</summary>
    private static string NormalizeCategory(string categoryCode)
    {
        return categoryCode.Trim().Replace('М', 'M').Replace('О', 'O');
    }
}
