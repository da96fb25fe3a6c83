/*
 * Certificate validity states: valid, expiring soon, or already expired.
 */
namespace Velsabex.Services
{
    public enum CertificateTerm
    {
        Действует,

        Истекает,

        Истёк
    }
}
