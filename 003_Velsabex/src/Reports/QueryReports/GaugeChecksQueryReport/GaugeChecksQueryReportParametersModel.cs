/*
 * Holds the report's filter values, laboratory and as-of date, and raises PropertyChanged only
 * when a value actually changes.
 */
using Velsabex.Utils;

namespace Velsabex.Reports.QueryReports.GaugeChecksQueryReport;

public class GaugeChecksQueryReportParametersModel : INotifyPropertyChanged
{
    private int _laboratoryId;

    /// <summary>
    /// Zero, the default, selects every laboratory, because the query skips the laboratory filter
    /// when the id is 0.
    /// </summary>
    [Display(Name = "Лаборатория (пусто — все)", Order = 0)]
    [ReportCustomControlType(typeof(LaboratoriesLookupEdit))]
    public int LaboratoryId
    {
        get => _laboratoryId;
        set
        {
            if (value == _laboratoryId) return;
            _laboratoryId = value;
            OnPropertyChanged(nameof(LaboratoryId));
        }
    }

    private DateTime _onDate = DateTime.Now.Trunc();

    [Display(Name = "На дату", Order = 1)]
    public DateTime OnDate
    {
        get => _onDate;
        set
        {
            if (value.Equals(_onDate)) return;
            _onDate = value;
            OnPropertyChanged(nameof(OnDate));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The CallerMemberName default would supply the property name, but the setters pass it
        // explicitly with nameof.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
