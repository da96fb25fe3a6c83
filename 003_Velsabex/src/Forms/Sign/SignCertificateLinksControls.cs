/*
 * Detail lists of certificates linked to one owner. The staff and broker variants differ only in
 * the owner key, the hidden owner-name column and how a row's dates are read. Rows are colored
 * through RowBackColor, which passes the two dates from Term to SignCertificateColors.For. The
 * grid is sorted by ValidFrom, newest first.
 */
using System;
using System.Drawing;
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;
using JalriTo.Sign;
using DevExpress.Data;

namespace Velsabex.Forms.Sign;

public abstract class CertificateLinksControl<TLink> : DetailListControl<TLink> where TLink : BaseModel
{
    /// <summary>
    /// Subclasses supply the certificate and key end dates that decide the row color.
    /// </summary>
    protected abstract (DateTime? ValidTo, DateTime? KeyValidTo) Term(TLink row);

    protected CertificateLinksControl(string ownerProperty, string ownerNameColumn) : base(ownerProperty, null)
    {
        Options.Title = "Сертификаты ЭП";
        Options.AllowCopy = false;
        Options.HiddenColumns.Add(ownerNameColumn);
        UseRowColors();

        // Colors computed before the warning days load may use the earlier setting, so the rows
        // are repainted once loading completes.
        Load += async (_, _) =>
        {
            await SignOptionsService.LoadWarnDaysAsync();
            RepaintRows();
        };
    }

    protected override Color? RowBackColor(TLink row)
    {
        var (validTo, keyValidTo) = Term(row);
        return SignCertificateColors.For(validTo, keyValidTo);
    }

    protected override void ConfigureOptionalUi()
    {
        base.ConfigureOptionalUi();
        // Sorting is applied after the base has configured its optional UI, so the base setup
        // cannot replace it.
        SortColumn("ValidFrom", ColumnSortOrder.Descending);
    }
}

public class StaffCertificatesControl : CertificateLinksControl<SignCertificateStaffModel>
{
    public StaffCertificatesControl() : base("StaffId", "StaffName") { }

    protected override (DateTime? ValidTo, DateTime? KeyValidTo) Term(SignCertificateStaffModel row) => (row.ValidTo, row.KeyValidTo);
}

public class BrokerCertificatesControl : CertificateLinksControl<SignCertificateBrokerModel>
{
    public BrokerCertificatesControl() : base("BrokerId", "BrokerName") { }

    protected override (DateTime? ValidTo, DateTime? KeyValidTo) Term(SignCertificateBrokerModel row) => (row.ValidTo, row.KeyValidTo);
}
