using System.Globalization;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Velsabex.Forms.Utils;

namespace Velsabex.Controls;

/// <summary>
/// Asks for the numbers of a «2 числа» / «4 числа» parameter; <see cref="Values"/> holds them joined
/// by '/', each with the parameter's number of decimals.
/// </summary>
public class DigitsInputForm : XtraForm
{
    private readonly SpinEdit[] _edits;
    private readonly int _fraction;

    public DigitsInputForm(int digits, int fraction)
    {
        _fraction = Math.Max(0, fraction);
        Text = "Ввод значений";
        ClientSize = new Size(300, 60 + 28 * digits);
        var layout = new LayoutControl { Dock = DockStyle.Fill };
        _edits = new SpinEdit[digits];
        for (var i = 0; i < digits; i++)
        {
            _edits[i] = new SpinEdit { EditValue = null };
            _edits[i].Properties.IsFloatValue = _fraction > 0;
            _edits[i].Properties.Increment = (decimal)Math.Pow(10, -_fraction);
            layout.AddItem($"Значение {i + 1}", _edits[i]);
        }
        Controls.Add(layout);
        DialogButtons.Add(this);
    }

    /// <summary>
    /// Text such as "2.5/2.4"; a blank number stays blank between the separators.
    /// </summary>
    public string? Values
    {
        get => _edits.All(e => e.EditValue == null)
            ? null
            : string.Join("/", _edits.Select(e => e.EditValue == null
                ? ""
                : Math.Round(Convert.ToDecimal(e.EditValue), _fraction).ToString("F" + _fraction, CultureInfo.CurrentCulture)));
        set
        {
            var parts = (value ?? "").Split('/', ';');
            for (var i = 0; i < _edits.Length; i++)
            {
                var text = i < parts.Length ? parts[i].Trim().Replace('.', ',') : "";
                _edits[i].EditValue = decimal.TryParse(text, NumberStyles.Number, CultureInfo.GetCultureInfo("ru-RU"), out var d) ? d : null;
            }
        }
    }
}
