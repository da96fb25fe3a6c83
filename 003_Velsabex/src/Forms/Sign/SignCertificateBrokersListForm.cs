/*
 * Shows the broker certificate list through the base list form with copying turned off, and tints
 * each grid row from the certificate's and key's end dates.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Sign;

namespace Velsabex.Forms.Sign;

public class SignCertificateBrokersListForm : BaseListForm<SignCertificateBrokerModel>
{
    public SignCertificateBrokersListForm() : base(new BaseListFormOptions<SignCertificateBrokerModel>()
    {
        CrudService = new SignCertificateBrokersService(),
        AllowCopy = false,
    })
    {
        SignCertificateColors.Attach(GridVw, row => row is SignCertificateBrokerModel m ? (m.ValidTo, m.KeyValidTo) : null);
    }
}
