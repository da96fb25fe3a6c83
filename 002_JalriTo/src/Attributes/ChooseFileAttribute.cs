using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class ChooseFileAttribute : Attribute
{
    /// <summary>
    /// The filter string is stored exactly as given, with no check of its format.
    /// </summary>
    public ChooseFileAttribute(string filter)
    {
        Filter = filter;
    }

    /// <summary>
    /// Фильтры для диалога выбора имени файла в формате: Краткое описание 1|*.расш;*.расш|Краткое описание n|*.расш;*.расш
    /// </summary>
    public string Filter { get; set; }
}
