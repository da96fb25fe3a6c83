/*
 * Records one step of a signing job. Its ordering fields (Seq, DocumentType, Role and the two
 * pause bounds) match those of SignSequenceModel. The other fields track who signs, with which
 * certificate, and how the step is progressing. Every setter exits when the incoming value equals
 * the stored one; otherwise it writes the field and raises OnPropertyChanged with the matching E
 * member. The class computes and checks nothing across properties, so NotBefore, Attempts and
 * NextAttemptAt are only stored here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Laboratory;

namespace JalriTo.Sign
{
    /// <summary>Шаг задания подписи — снимок очерёдности.</summary>
    [Display(Name = "Шаги задания подписи")]
    [Table("sign_job_steps")]
    public class SignJobStepModel : BaseModel
    {
        #region Fields

        /// <summary>
        /// RequiredAttribute treats only null as missing, so it never fails on this non-nullable
        /// int, and a JobId of 0 still passes validation.
        /// </summary>
        private int _JobId;
        /// <summary>Идентификатор задания</summary>
        [Display(Name = "Задание #")]
        [Required]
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

        /// <summary>
        /// Unlike Seq in SignSequenceModel, this Seq has no Range attribute, so any int validates,
        /// including 0 or a negative number.
        /// </summary>
        private int _Seq;
        /// <summary>Порядковый номер шага</summary>
        [Display(Name = "Шаг")]
        public int Seq
        {
            get { return _Seq; }
            set
            {
                if (_Seq == value) return;
                _Seq = value;
                OnPropertyChanged(E.Seq);
            }
        }

        /// <summary>
        /// DocumentType and Role carry EnumDataType, so validation rejects integers outside the
        /// defined SignDocumentType and StaffPlanType members.
        /// </summary>
        private SignDocumentType _DocumentType;
        /// <summary>Тип подписываемого документа</summary>
        [Display(Name = "Документ")]
        [EnumDataType(typeof(SignDocumentType))]
        public SignDocumentType DocumentType
        {
            get { return _DocumentType; }
            set
            {
                if (_DocumentType == value) return;
                _DocumentType = value;
                OnPropertyChanged(E.DocumentType);
            }
        }

        private StaffPlanType _Role;
        /// <summary>Роль подписанта</summary>
        [Display(Name = "Подписант")]
        [EnumDataType(typeof(StaffPlanType))]
        public StaffPlanType Role
        {
            get { return _Role; }
            set
            {
                if (_Role == value) return;
                _Role = value;
                OnPropertyChanged(E.Role);
            }
        }

        /// <summary>
        /// StaffId and BrokerId are nullable and compared with Nullable.Equals. Going from null to
        /// null is no change, while going from null to 5 is a change and raises a notification.
        /// </summary>
        private int? _StaffId;
        /// <summary>Идентификатор назначенного сотрудника</summary>
        [Display(Name = "Сотрудник #")]
        public int? StaffId
        {
            get { return _StaffId; }
            set
            {
                if (Nullable.Equals(_StaffId, value)) return;
                _StaffId = value;
                OnPropertyChanged(E.StaffId);
            }
        }

        private int? _BrokerId;
        /// <summary>Идентификатор брокера</summary>
        [Display(Name = "Брокер #")]
        public int? BrokerId
        {
            get { return _BrokerId; }
            set
            {
                if (Nullable.Equals(_BrokerId, value)) return;
                _BrokerId = value;
                OnPropertyChanged(E.BrokerId);
            }
        }

        /// <summary>
        /// CertificateId is a plain int with no null state, so a step without a certificate reads
        /// as 0. The Thumbprint below can be null instead.
        /// </summary>
        private int _CertificateId;
        /// <summary>Идентификатор использованного сертификата</summary>
        [Display(Name = "Сертификат #")]
        public int CertificateId
        {
            get { return _CertificateId; }
            set
            {
                if (_CertificateId == value) return;
                _CertificateId = value;
                OnPropertyChanged(E.CertificateId);
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "AB12" and "ab12" differ and trigger a
        /// notification. The 40-character cap applies only under validation.
        /// </summary>
        private string? _Thumbprint;
        /// <summary>Отпечаток сертификата подписанта</summary>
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

        /// <summary>
        /// The pause bounds are in seconds, as in the sequence model, but lack its Range(0, 86400)
        /// limits, so annotations do not re-check the values stored here.
        /// </summary>
        private int _PauseFromSec;
        /// <summary>Перерыв от, с</summary>
        [Display(Name = "Перерыв от, с")]
        public int PauseFromSec
        {
            get { return _PauseFromSec; }
            set
            {
                if (_PauseFromSec == value) return;
                _PauseFromSec = value;
                OnPropertyChanged(E.PauseFromSec);
            }
        }

        private int _PauseToSec;
        /// <summary>Перерыв до, с</summary>
        [Display(Name = "Перерыв до, с")]
        public int PauseToSec
        {
            get { return _PauseToSec; }
            set
            {
                if (_PauseToSec == value) return;
                _PauseToSec = value;
                OnPropertyChanged(E.PauseToSec);
            }
        }

        /// <summary>
        /// EnumDataType checks that Status holds a defined SignStepStatus member during validation;
        /// the setter itself accepts any cast integer.
        /// </summary>
        private SignStepStatus _Status;
        /// <summary>Состояние шага</summary>
        [Display(Name = "Состояние")]
        [EnumDataType(typeof(SignStepStatus))]
        public SignStepStatus Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                _Status = value;
                OnPropertyChanged(E.Status);
            }
        }

        private DateTime? _NotBefore;
        /// <summary>Нижняя граница начала шага</summary>
        [Display(Name = "Не раньше")]
        public DateTime? NotBefore
        {
            get { return _NotBefore; }
            set
            {
                if (Nullable.Equals(_NotBefore, value)) return;
                _NotBefore = value;
                OnPropertyChanged(E.NotBefore);
            }
        }

        /// <summary>
        /// This class has no bounds and no increment logic for Attempts. The setter just stores the
        /// count, so the caller must raise it, and an equal value is ignored.
        /// </summary>
        private int _Attempts;
        /// <summary>Число попыток</summary>
        [Display(Name = "Попыток")]
        public int Attempts
        {
            get { return _Attempts; }
            set
            {
                if (_Attempts == value) return;
                _Attempts = value;
                OnPropertyChanged(E.Attempts);
            }
        }

        private DateTime? _NextAttemptAt;
        /// <summary>Момент следующей попытки</summary>
        [Display(Name = "Следующая попытка")]
        public DateTime? NextAttemptAt
        {
            get { return _NextAttemptAt; }
            set
            {
                if (Nullable.Equals(_NextAttemptAt, value)) return;
                _NextAttemptAt = value;
                OnPropertyChanged(E.NextAttemptAt);
            }
        }

        /// <summary>
        /// Error is compared ordinally, like the thumbprint, so setting null over null, or
        /// identical text over identical text, does not raise a notification.
        /// </summary>
        private string? _Error;
        /// <summary>Сообщение об ошибке</summary>
        [Display(Name = "Ошибка")]
        public string? Error
        {
            get { return _Error; }
            set
            {
                if (string.Equals(_Error, value, StringComparison.Ordinal)) return;
                _Error = value;
                OnPropertyChanged(E.Error);
            }
        }

        /// <summary>
        /// SignedAt and TimestampAt are nullable here, so null marks a step that has no signing or
        /// timestamp moment stored yet.
        /// </summary>
        private DateTime? _SignedAt;
        /// <summary>Момент подписания</summary>
        [Display(Name = "Подписан")]
        public DateTime? SignedAt
        {
            get { return _SignedAt; }
            set
            {
                if (Nullable.Equals(_SignedAt, value)) return;
                _SignedAt = value;
                OnPropertyChanged(E.SignedAt);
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
