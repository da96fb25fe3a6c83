using System.Reflection;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using JalriTo;

namespace Velsabex.Controls;

/// <summary>
/// Bottom of a record card: the record's comments (when the model has them) and who created it
/// and when.
/// </summary>
public class BaseRecordFormFooterControl<T> : XtraUserControl where T : BaseModel
{
    private readonly T _record;
    private readonly LabelControl _createdLbl = new();

    public LayoutControl FooterLayoutCtrl { get; } = new() { Dock = DockStyle.Fill };

    public BaseRecordFormFooterControl(T record)
    {
        _record = record;
        Controls.Add(FooterLayoutCtrl);
    }

    /// <summary>
    /// Builds the footer once; the comments editor is bound to the record's Comments property.
    /// </summary>
    public void Setup()
    {
        FooterLayoutCtrl.BeginUpdate();
        var comments = typeof(T).GetProperty("Comments");
        Height = 34;
        if (comments is { CanWrite: true })
        {
            var memo = new MemoEdit();
            memo.DataBindings.Add("EditValue", _record, comments.Name, true, DataSourceUpdateMode.OnPropertyChanged);
            var item = FooterLayoutCtrl.AddItem(comments.GetCustomAttribute<DisplayAttribute>()?.Name ?? "Комментарий", memo);
            item.MinSize = new Size(100, 50);
            Height += 60;
        }
        FooterLayoutCtrl.AddItem("", _createdLbl).TextVisible = false;
        FooterLayoutCtrl.EndUpdate();

        ShowCreated();
        _record.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(BaseModel.Created) or nameof(BaseModel.CreatedBy))
                ShowCreated();
        };
    }

    private void ShowCreated() =>
        _createdLbl.Text = _record.Created == null
            ? ""
            : $"Создано: {_record.Created:dd.MM.yyyy HH:mm:ss}  {_record.CreatedBy}";
}
