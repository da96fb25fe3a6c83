/*
 * Picks a row background for a certificate from its certificate and key end dates, and wires that
 * choice into a grid's row-style event. For asks SignCertificates.Term for the term, passing the
 * current time and the warning-days setting, and maps Истёк and Истекает to the two colors. Attach
 * reads each row's dates through a selector supplied by the caller. It then loads the warning days
 * in the background and redraws the grid once they arrive.
 */
using System;
using System.Drawing;
using Velsabex.Services;
using DevExpress.XtraGrid.Views.Grid;

namespace Velsabex.Forms.Sign;

public static class SignCertificateColors
{
    public static readonly Color Expired = Color.FromArgb(255, 199, 206);
    public static readonly Color Expiring = Color.FromArgb(255, 235, 156);

    public static Color? For(DateTime? validTo, DateTime? keyValidTo)
    {
        return SignCertificates.Term(validTo, keyValidTo, DateTime.Now, SignOptionsService.WarnDays) switch
        {
            CertificateTerm.Истёк => Expired,
            CertificateTerm.Истекает => Expiring,
            _ => null,
        };
    }

    public static void Attach(GridView view, Func<object, (DateTime? ValidTo, DateTime? KeyValidTo)?> terms)
    {
        view.RowStyle += (_, e) =>
        {
            // Negative handles are not data rows. A null tuple from the selector means the row is
            // not a certificate, so the row is left unstyled.
            if (e.RowHandle < 0 || terms(view.GetRow(e.RowHandle)) is not var (validTo, keyValidTo))
            {
                return;
            }

            // A null color means the term is neither of the two mapped ones, so the row keeps its
            // default appearance.
            if (For(validTo, keyValidTo) is not { } color)
            {
                return;
            }

            e.Appearance.BackColor = color;
            e.Appearance.Options.UseBackColor = true;
        };

        // Rows painted before the warning days load may use the earlier setting. The repaint after
        // loading corrects them; the task is not awaited, so Attach returns at once.
        _ = RepaintAfterOptionsAsync(view);
    }

    private static async System.Threading.Tasks.Task RepaintAfterOptionsAsync(GridView view)
    {
        await SignOptionsService.LoadWarnDaysAsync();
        var grid = view.GridControl;
        // Loading can finish after the form has closed, so a missing or disposed grid is not
        // repainted.
        if (grid != null && !grid.IsDisposed)
        {
            view.LayoutChanged();
        }
    }
}
