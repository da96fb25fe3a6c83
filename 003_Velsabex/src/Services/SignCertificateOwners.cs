/*
 * Keeps each signing certificate tied to owners of a single kind, staff or brokers. Before a staff
 * or broker link is inserted or updated, its service asks SignCertificateOwners whether the
 * certificate already has rows in the other kind's link table, and if it does the write is
 * rejected with a ValidationException. When a transaction is given, the check runs on that
 * transaction's connection, so it sees rows written earlier in the same transaction. The two
 * constants are the link table names; they choose which table is queried and which message is
 * raised.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using Dapper;

namespace Velsabex.Services
{
    /// <summary>Принадлежность сертификата — либо сотрудник, либо брокер.</summary>
    public static class SignCertificateOwners
    {
        /// <summary>
        /// These strings are inserted directly into the SQL text of HasLinksAsync, so each must
        /// stay an exact table name.
        /// </summary>
        public const string Staff = "sign_certificates_staff";
        public const string Brokers = "sign_certificates_brokers";

        /// <summary>
        /// Returns true when at least one row of the given table refers to the certificate. EXISTS
        /// stops at the first match, and the CASE wrapped in CAST turns the answer into a BIT that
        /// Dapper reads as bool.
        /// </summary>
        private static async Task<bool> HasLinksAsync(string table, int certificateId, IDbTransaction transaction)
        {
            var db = transaction?.Connection as SqlConnection ?? new SqlConnection(Program.LocalSettings.ConnectionString);
            try
            {
                return await db.ExecuteScalarAsync<bool>($@"
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM {table} WHERE CertificateId = @certificateId) THEN 1 ELSE 0 END AS BIT)",
                    new { certificateId }, transaction);
            }
            finally
            {
                // Disposes only a connection created just above. A connection borrowed from the
                // caller's transaction stays open for its owner.
                if (transaction?.Connection is null)
                    await db.DisposeAsync();
            }
        }

        /// <summary>
        /// Не даёт привязать сертификат к владельцу одного вида, если он уже привязан к владельцу другого вида.
        /// </summary>
        public static async Task CheckSingleOwnerKindAsync(string table, int certificateId, IDbTransaction transaction)
        {
            // The table that gets queried is always the opposite kind. For example, adding a staff
            // link for certificate 5 looks in sign_certificates_brokers for CertificateId 5. Any
            // table name other than Staff is treated as the broker side.
            if (await HasLinksAsync(table == Staff ? Brokers : Staff, certificateId, transaction))
                throw new ValidationException(table == Staff
                    ? "Это сертификат брокера. Владелец один — либо сотрудник, либо брокер"
                    : "Это сертификат сотрудника. Владелец один — либо сотрудник, либо брокер");
        }
    }

    public class SignCertificateStaffService : BaseCrudService<JalriTo.Sign.SignCertificateStaffModel>
    {
        public override async Task<int> InsertAsync(JalriTo.Sign.SignCertificateStaffModel payload, IDbTransaction transaction = null)
        {
            // The check runs first and on the same transaction, so a link that breaks the one-kind
            // rule never reaches the base insert.
            await SignCertificateOwners.CheckSingleOwnerKindAsync(SignCertificateOwners.Staff, payload.CertificateId, transaction);
            return await base.InsertAsync(payload, transaction);
        }

        public override async Task<bool> UpdateAsync(JalriTo.Sign.SignCertificateStaffModel payload, IDbTransaction transaction = null)
        {
            await SignCertificateOwners.CheckSingleOwnerKindAsync(SignCertificateOwners.Staff, payload.CertificateId, transaction);
            return await base.UpdateAsync(payload, transaction);
        }
    }

    public class SignCertificateBrokersService : BaseCrudService<JalriTo.Sign.SignCertificateBrokerModel>
    {
        public override async Task<int> InsertAsync(JalriTo.Sign.SignCertificateBrokerModel payload, IDbTransaction transaction = null)
        {
            await SignCertificateOwners.CheckSingleOwnerKindAsync(SignCertificateOwners.Brokers, payload.CertificateId, transaction);
            return await base.InsertAsync(payload, transaction);
        }

        public override async Task<bool> UpdateAsync(JalriTo.Sign.SignCertificateBrokerModel payload, IDbTransaction transaction = null)
        {
            await SignCertificateOwners.CheckSingleOwnerKindAsync(SignCertificateOwners.Brokers, payload.CertificateId, transaction);
            return await base.UpdateAsync(payload, transaction);
        }
    }
}
