/*
 * Builds the broker record card. Before the form loads, it fills the shared Options with a default
 * start date, file-attachment settings and parameter settings. It then puts an email detail list
 * on the second extra tab page and a certificates control on the third, and adds both controls to
 * RecordAdds. Only after that does it hand over to the base load step. The three constructors
 * differ only in whether the base receives nothing, an id or a ready record, and each passes a new
 * BrokersCrudService.
 */
namespace Velsabex.Forms.Refs;

using Velsabex.Controls;
using Velsabex.Forms.Sign;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

using JalriTo;
using JalriTo.Parameters;

using DevExpress.XtraTab;

using System.Windows.Forms;

public class BrokerRecordForm : BaseRecordForm<BrokerModel>
{
    public BrokerRecordForm(BaseRecordFormOptions? parameters = null) : base(new BrokersCrudService(), parameters)
    {

    }

    public BrokerRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new BrokersCrudService(), id, parameters)
    {

    }

    public BrokerRecordForm(BrokerModel record, BaseRecordFormOptions? parameters = null) : base(new BrokersCrudService(), record, parameters)
    {

    }

    protected override Task BeforeFormOnLoadAsync()
    {
        // Options is null when the caller gave no parameters, so it is created here to give the
        // assignments below an object to write into.
        Options ??= new BaseRecordFormOptions();

        Options.DefaultValues ??= [];

        // The "Start" default is the current moment passed through Trunc.
        Options.DefaultValues.AddOrUpdate("Start", DateTime.Now.Trunc());

        // FilesParameters and ParametersOptions are replaced with new objects rather than merged,
        // so any values a caller put in them are discarded.
        Options.FilesParameters = new BaseRecordFormFilesParameters
        {
            HasFiles = true,
            AvailableFileTypeNames = AttachedFilesCatalog.Broker.ToHashSet()
        };

        Options.ParametersOptions = new BaseRecordFormParametersOptions
        {
            HasParameters = true,
            ParametersListControlType = typeof(BrokerParametersControl),
            HeightAdd = UiExts.ZoomToHeight(0, 10, 20),
            SourceTypes = [SourceType.Broker],
        };

        var emails = new DetailListControl<BrokerEmailModel>("BrokerId")
        {
            Dock = DockStyle.Fill,
            LogicalName = nameof(BrokerModel.Emails),
        };
        emails.Options.Title = "Почта";

        emails.Options.AllowCopy = false;

        // SuspendLayout and ResumeLayout bracket the changes so the page lays out once, after the
        // list has been added.
        Add2TabPage.SuspendLayout();

        Add2TabPage.Enabled = true;
        Add2TabPage.PageVisible = true;
        Add2TabPage.Text = "Почта";
        Add2TabPage.Controls.Add(emails);

        Add2TabPage.ResumeLayout();

        RecordAdds.Add(emails);

        // Сертификаты ЭП — отдельной вкладкой в карточке.
        var certificates = new BrokerCertificatesControl
        {
            Dock = DockStyle.Fill,
            LogicalName = nameof(BrokerModel.Certificates),
        };

        Add3TabPage.SuspendLayout();

        Add3TabPage.Enabled = true;
        Add3TabPage.PageVisible = true;
        Add3TabPage.Text = "Сертификаты ЭП";
        Add3TabPage.Controls.Add(certificates);

        Add3TabPage.ResumeLayout();

        RecordAdds.Add(certificates);

        // The base step runs last, so whatever it reads from Options already includes the values
        // set above.
        return base.BeforeFormOnLoadAsync();
    }
}
