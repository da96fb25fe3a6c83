/*
 * Stores signing certificates that can come only from parsed certificate data. Every insert and
 * update must carry raw bytes and a thumbprint, and deleting or copying a record always throws.
 * ImportAsync turns an X509Certificate2 into a row: it looks the thumbprint up, inserts a new row
 * when none is found, and otherwise overwrites the certificate's own fields on the existing row.
 * Both paths go through the overridden InsertAsync and UpdateAsync, so Check applies to them as
 * well.
 */
using JalriTo.Sign;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Security.Cryptography.X509Certificates;

namespace Velsabex.Services
{
    /// <summary>Сертификаты подписи: загружаются из файла или из хранилища, не удаляются и не копируются.</summary>
    public class SignCertificatesService : BaseCrudService<JalriTo.Sign.SignCertificateModel>
    {
        public override async Task<int> InsertAsync(JalriTo.Sign.SignCertificateModel payload, IDbTransaction transaction = null)
        {
            Check(payload);
            return await base.InsertAsync(payload, transaction);
        }

        public override async Task<bool> UpdateAsync(JalriTo.Sign.SignCertificateModel payload, IDbTransaction transaction = null)
        {
            Check(payload);
            return await base.UpdateAsync(payload, transaction);
        }

        /// <summary>
        /// A certificate is retired by clearing IsActive, and ProblemForSigning then refuses it for
        /// signing.
        /// </summary>
        public override Task<bool> DeleteAsync(int id, IDbTransaction transaction = null)
            => throw new ValidationException("Сертификаты не удаляются: снимите «Действует»");

        public override Task<JalriTo.Sign.SignCertificateModel> GetCopyAsync(int id, IDbTransaction transaction = null)
            => throw new ValidationException("Сертификат загружается из файла или из хранилища, не копируется");

        private static void Check(JalriTo.Sign.SignCertificateModel payload)
        {
            // A record without bytes or with a blank thumbprint cannot have come from a file or a
            // store, so it is refused.
            if (payload.RawData is not { Length: > 0 } || string.IsNullOrWhiteSpace(payload.Thumbprint))
                throw new ValidationException("Сертификат загружается из файла .cer или из хранилища сертификатов — кнопками «Из файла» и «Из хранилища»");
        }

        /// <summary>Добавляет сертификат или обновляет запись с тем же отпечатком.
        /// Возвращает запись и признак «добавлен, а не обновлён».</summary>
        public async Task<(JalriTo.Sign.SignCertificateModel Certificate, bool Added)> ImportAsync(X509Certificate2 x509)
        {
            var parsed = SignCertificates.FromX509(x509);
            // Rows created by import hold the upper-cased thumbprint from FromX509, so an exact
            // match finds them. If several rows match, the first is used.
            var existing = (await GetListAsync("x.Thumbprint = @Thumbprint", new { parsed.Thumbprint })).FirstOrDefault();
            if (existing is null)
            {
                // InsertAsync returns the new id, and storing it on the parsed model gives the
                // caller a complete record.
                parsed.Id = await InsertAsync(parsed);
                return (parsed, true);
            }
            //  перезагрузили тот же файл — обновляем саму запись сертификата, принадлежность не трогаем
            existing.SerialNumber = parsed.SerialNumber;
            existing.Issuer = parsed.Issuer;
            existing.Subject = parsed.Subject;
            existing.OwnerName = parsed.OwnerName;
            existing.ValidFrom = parsed.ValidFrom;
            existing.ValidTo = parsed.ValidTo;
            existing.KeyValidTo = parsed.KeyValidTo;
            existing.RawData = parsed.RawData;
            await UpdateAsync(existing);
            return (existing, false);
        }
    }
}
