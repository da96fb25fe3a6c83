/*
 * Holds the inputs for the blanks-add report. The property names match the @LaboratoryId,
 * @StartDate and @EndDate parameters of the row model's query. Each setter raises PropertyChanged
 * only when the value actually changes.
 */
using System.Runtime.CompilerServices;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.LookUps;
using Velsabex.Utils;

namespace Velsabex.Reports.QueryReports.BlanksAddQueryReport;

public class BlanksAddQueryReportParametersModel : INotifyPropertyChanged
{
    private int _laboratoryId;
    /// <summary>
    /// ReportCustomControlType makes this field use a LaboratoriesLookupEdit control rather than a
    /// plain editor.
    /// </summary>
    [Display(Name = "Адрес лаборатории", Order = 0)]
    [ReportCustomControlType(typeof(LaboratoriesLookupEdit))]
    public int LaboratoryId
    {
        get => _laboratoryId;
        set
        {
            // Returning on an equal value keeps bound editors from receiving change notices that
            // carry no change.
            if (value == _laboratoryId) return;
            _laboratoryId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both period bounds start from DateTime.Now.Trunc(), so the default range is a single day.
    /// </summary>
    private DateTime _startDate = DateTime.Now.Trunc();
    [Display(Name = "Начало периода", Order = 1)]
    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            if (value.Equals(_startDate)) return;
            _startDate = value;
            OnPropertyChanged();
        }
    }

    private DateTime _endDate = DateTime.Now.Trunc();
    [Display(Name = "Окончание периода", Order = 2)]
    public DateTime EndDate
    {
        get => _endDate;
        set
        {
            if (value.Equals(_endDate)) return;
            _endDate = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
