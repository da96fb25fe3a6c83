/*
 * Holds one stored signature made for a file of a signing job step, mapped to the
 * sign_job_signatures table by its Table attribute. Each property is a backing field plus a
 * setter. The setter returns early when the new value equals the old one. Otherwise it stores the
 * value and calls OnPropertyChanged with the matching E member, so listeners hear only real
 * changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Sign
{
    /// <summary>Подпись шага задания.</summary>
    [Display(Name = "Подписи задания")]
    [Table("sign_job_signatures")]
    public class SignJobSignatureModel : BaseModel
    {
        #region Fields

        private int _JobId;
        /// <summary>Идентификатор задания</summary>
        [Display(Name = "Задание #")]
        public int JobId
        {
            get { return _JobId; }
            set
            {
                if (_JobId == value) return;
                _JobId = value;
                OnPropertyChanged(E.JobId);
            }
        }

        private int _StepId;
        /// <summary>Идентификатор шага</summary>
        [Display(Name = "Шаг #")]
        public int StepId
        {
            get { return _StepId; }
            set
            {
                if (_StepId == value) return;
                _StepId = value;
                OnPropertyChanged(E.StepId);
            }
        }

        private int _JobFileId;
        /// <summary>Идентификатор файла задания</summary>
        [Display(Name = "Файл задания #")]
        public int JobFileId
        {
            get { return _JobFileId; }
            set
            {
                if (_JobFileId == value) return;
                _JobFileId = value;
                OnPropertyChanged(E.JobFileId);
            }
        }

        /// <summary>
        /// Arrays do not override Equals, so the setter's check compares references. Assigning the
        /// same array instance is ignored, but a new array with identical bytes is still stored and
        /// raises a notification.
        /// </summary>
        private byte[]? _Signature;
        /// <summary>Подпись</summary>
        [Display(Name = "Подпись")]
        public byte[]? Signature
        {
            get { return _Signature; }
            set
            {
                if (Equals(_Signature, value)) return;
                _Signature = value;
                OnPropertyChanged(E.Signature);
            }
        }

        /// <summary>
        /// SignedAt is non-nullable here, so a row where it was never set reads as
        /// DateTime.MinValue. TimestampAt below uses null to mean no timestamp.
        /// </summary>
        private DateTime _SignedAt;
        /// <summary>Момент подписания</summary>
        [Display(Name = "Подписан")]
        public DateTime SignedAt
        {
            get { return _SignedAt; }
            set
            {
                if (_SignedAt == value) return;
                _SignedAt = value;
                OnPropertyChanged(E.SignedAt);
            }
        }

        /// <summary>
        /// The ordinal comparison is case-sensitive, so the same thumbprint text in different
        /// letter case counts as a change. StringLength(40) limits the value only when
        /// data-annotation validation runs, not inside this setter.
        /// </summary>
        private string? _Thumbprint;
        /// <summary>Отпечаток сертификата, которым выполнена подпись</summary>
        [Display(Name = "Отпечаток")]
        [StringLength(40)]
        public string? Thumbprint
        {
            get { return _Thumbprint; }
            set
            {
                if (string.Equals(_Thumbprint, value, StringComparison.Ordinal)) return;
                _Thumbprint = value;
                OnPropertyChanged(E.Thumbprint);
            }
        }

        private DateTime? _TimestampAt;
        /// <summary>Момент штампа времени</summary>
        [Display(Name = "Штамп времени")]
        public DateTime? TimestampAt
        {
            get { return _TimestampAt; }
            set
            {
                if (Nullable.Equals(_TimestampAt, value)) return;
                _TimestampAt = value;
                OnPropertyChanged(E.TimestampAt);
            }
        }

        #endregion Fields
    }
}
