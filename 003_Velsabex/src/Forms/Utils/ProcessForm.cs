using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using JalriTo;
using Velsabex.Utils;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Runs an action over a set of records one by one when shown; each record has a row with its
/// result, updated while the action runs. «Остановить» ends the run after the current record
/// (and cancels <see cref="StopToken"/>); the rest are marked as cancelled.
/// </summary>
public class ProcessForm<T> : XtraForm
{
    private readonly Dictionary<T, ToDoActionEnum> _items;
    private readonly Type _parametersValuesServiceType;
    private readonly ProcessFormParametersModel<T> _parameters;
    private readonly CancellationTokenSource _stop = new();
    private readonly List<ProcessItemModel> _rows;
    private readonly GridView _view = new();
    private readonly SimpleButton _stopBtn = new() { Text = "Остановить", Size = new Size(110, 25) };
    private readonly SimpleButton _closeBtn = new() { Text = "Закрыть", Size = new Size(110, 25), Enabled = false };
    private readonly LabelControl _progressLbl = new() { AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(400, 20) };
    private bool _running;

    /// <summary>
    /// Handlers run in order for each record; they fill the row they get (name, result, message).
    /// </summary>
    public event Func<KeyValuePair<T, ToDoActionEnum>, Type, ProcessFormParametersModel<T>, ProcessItemModel, Task>? ToDoAction;

    /// <summary>
    /// Cancelled when the user stops the run, so a long action can give up early.
    /// </summary>
    public CancellationToken StopToken => _stop.Token;

    /// <param name="readOnly">False lets the user edit the result cells (to select and copy messages).</param>
    public ProcessForm(Dictionary<T, ToDoActionEnum> items, Type parametersValuesServiceType,
        ProcessFormParametersModel<T>? parameters = null, bool readOnly = true)
    {
        _items = items;
        _parametersValuesServiceType = parametersValuesServiceType;
        _parameters = parameters ?? new ProcessFormParametersModel<T>();
        // Rows start with the record's Name (when it has one) and wait for their turn.
        _rows = items.Keys.Select(k => new ProcessItemModel
        {
            Name = k != null && k.GetType().IsPropertyExists("Name") ? Convert.ToString(k.GetValue("Name")) : Convert.ToString(k),
            Result = ProcessItemResult.Ожидание,
        }).ToList();

        Text = "Обработка";
        ClientSize = new Size(900, 450);
        StartPosition = FormStartPosition.CenterParent;
        var grid = new GridControl { Dock = DockStyle.Fill, MainView = _view };
        _view.OptionsBehavior.Editable = !readOnly;
        _view.OptionsView.ShowGroupPanel = false;
        _view.OptionsView.RowAutoHeight = true;
        grid.DataSource = _rows;
        _view.Columns[nameof(ProcessItemModel.ErrorMessage)].ToMemoEdit();
        foreach (var row in _rows)
            row.PropertyChanged += (_, _) => this.SafeAction(() => _view.RefreshData());

        var panel = new PanelControl { Dock = DockStyle.Bottom, Height = 40 };
        panel.Controls.Add(_progressLbl);
        panel.Controls.Add(_stopBtn);
        panel.Controls.Add(_closeBtn);
        panel.Resize += (_, _) =>
        {
            _progressLbl.Location = new Point(8, 12);
            _closeBtn.Location = new Point(panel.Width - _closeBtn.Width - 8, 8);
            _stopBtn.Location = new Point(_closeBtn.Left - _stopBtn.Width - 8, 8);
        };
        Controls.Add(grid);
        Controls.Add(panel);

        _stopBtn.Click += (_, _) =>
        {
            _stopBtn.Enabled = false;
            _stop.Cancel();
        };
        _closeBtn.Click += (_, _) => Close();
        // The window can't be closed while a record is being processed; closing asks to stop first.
        FormClosing += (_, e) =>
        {
            if (!_running) return;
            e.Cancel = true;
            if (XtraMessageBox.Show("Остановить обработку?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                _stopBtn.PerformClick();
        };
        Shown += async (_, _) => await RunAsync();
    }

    private async Task RunAsync()
    {
        _running = true;
        var i = 0;
        foreach (var item in _items)
        {
            var row = _rows[i++];
            if (_stop.IsCancellationRequested)
            {
                row.Result = ProcessItemResult.Отмена;
                continue;
            }
            _progressLbl.Text = $"Обработка {i} из {_items.Count}";
            _view.FocusedRowHandle = i - 1;
            row.Result = ProcessItemResult.Обработка;
            try
            {
                if (ToDoAction != null)
                    foreach (var handler in ToDoAction.GetInvocationList().Cast<Func<KeyValuePair<T, ToDoActionEnum>, Type, ProcessFormParametersModel<T>, ProcessItemModel, Task>>())
                        await handler(item, _parametersValuesServiceType, _parameters, row);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                row.Result = _stop.IsCancellationRequested && ex is OperationCanceledException ? ProcessItemResult.Отмена : ProcessItemResult.Ошибка;
                row.ErrorMessage = ex.Message;
            }
        }

        _running = false;
        var errors = _rows.Count(r => r.Result == ProcessItemResult.Ошибка);
        _progressLbl.Text = $"Готово: {_rows.Count}" + (errors > 0 ? $", с ошибками: {errors}" : "");
        _stopBtn.Enabled = false;
        _closeBtn.Enabled = true;
        _view.BestFitColumns();
    }
}
