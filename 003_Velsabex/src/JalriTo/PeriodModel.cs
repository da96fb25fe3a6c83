/*
 * Date range with an optional start and end that notifies bindings when it changes and renders
 * itself as Russian text. Both setters go through SetField, which raises PropertyChanged only when
 * the value really changes. ToString treats null and DateTime.MinValue alike as an open bound.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalriTo;

/// <summary>
/// Модель для выбора периода
/// </summary>
public class PeriodModel : INotifyPropertyChanged
{
    private DateTime? _start;
    private DateTime? _end;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Начало периода
    /// </summary>
    public DateTime? Start
    {
        get => _start;
        set => SetField(ref _start, value);
    }

    /// <summary>
    /// Окончание периода
    /// </summary>
    public DateTime? End
    {
        get => _end;
        set => SetField(ref _end, value);
    }

  
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // On an equal value nothing is stored and no event fires, so assigning the same date again
        // does not notify bindings; the bool result tells callers whether anything changed.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Преобразуем в строку
    /// </summary>
    /// <returns>Строка</returns>
    public override string ToString()
    {
        if ((Start == null || Start == DateTime.MinValue) &&
            (End == null || End == DateTime.MinValue))
        {
            return "без ограничения";
        }

        string result = "";

        if (Start != null)
        {
            // With Start set and End null the result is "с dd.MM.yyyy". With Start at MinValue and
            // End set, the text starts with a space before "по", and the final Trim removes it.
            if (Start != DateTime.MinValue) result += $"с {Start:dd.MM.yyyy}";
        }
        if (End != null)
        {
            if (End != DateTime.MinValue) result += $" по {End:dd.MM.yyyy}";
        }

        return result.Trim();
    }
}
