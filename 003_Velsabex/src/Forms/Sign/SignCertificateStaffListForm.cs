/*
 * Shows the staff certificate list through the base list form with copying turned off, and tints
 * each grid row from the certificate's and key's end dates.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Sign;

namespace Velsabex.Forms.Sign;

public class SignCertificateStaffListForm : BaseListForm<SignCertificateStaffModel>
{
    public SignCertificateStaffListForm() : base(new BaseListFormOptions<SignCertificateStaffModel>()
    {
        CrudService = new SignCertificateStaffService(),
        AllowCopy = false,
    })
    {
        SignCertificateColors.Attach(GridVw, row => row is SignCertificateStaffModel m ? (m.ValidTo, m.KeyValidTo) : null);
    }
}
