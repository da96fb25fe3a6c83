/*
 * Defines one row of a laboratory's signing order. For a given document type, Seq ranks the steps,
 * Role names the signer's staff-plan role, and the two pause fields bound the wait before the
 * step. Start and Expired give the period in which the row applies. LaboratoryId is the stored
 * key, while LaboratoryName is a database-computed display value linked to it by RefSource. Each
 * setter returns on an equal value; otherwise it stores the value and raises OnPropertyChanged
 * with the matching E member.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Laboratory;

namespace JalriTo.Sign
{
    /// <summary>Очередность подписания документов лабораторией.
    /// Шаги одного типа документа для лаборатории идут по возрастанию
    /// порядкового номера; перед шагом выдерживается перерыв от и до.</summary>
    [Display(Name = "Очерёдность подписания")]
    [Table("sign_sequence")]
    [UseView]
    [MenuPath("RefMenu|Электронная подпись", 999, false, null, MenuFormType.List, null, null, Order = 3)]
    [Policy("LaboratoryId", "LaboratoryPolicy")]
    public class SignSequenceModel : BaseModel
    {
        #region Fields

        /// <summary>
        /// Required never fails on this non-nullable int, so a LaboratoryId of 0 still validates.
        /// </summary>
        private int _LaboratoryId;
        /// <summary>Идентификатор лаборатории</summary>
        [Display(Name = "Лаборатория #")]
        [Required]
        [Source(typeof(LaboratoryModel), "Id", "Name")]
        [ColumnInvisible(true)]
        [DefaultValueName("LaboratoryId")]
        public int LaboratoryId
        {
            get { return _LaboratoryId; }
            set
            {
                if (_LaboratoryId == value) return;
                _LaboratoryId = value;
                OnPropertyChanged(E.LaboratoryId);
            }
        }

        /// <summary>
        /// Under Entity Framework conventions, DatabaseGeneratedOption.Computed leaves this column
        /// out of inserts and updates and reads it back from the database, so values assigned here
        /// are not saved.
        /// </summary>
        private string? _LaboratoryName;
        /// <summary>Имя лаборатории</summary>
        [Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(LaboratoryId), "Name")]
        public string? LaboratoryName
        {
            get { return _LaboratoryName; }
            set
            {
                if (string.Equals(_LaboratoryName, value, StringComparison.Ordinal)) return;
                _LaboratoryName = value;
                OnPropertyChanged(E.LaboratoryName);
            }
        }

        /// <summary>
        /// Range(1, 999) makes 0 and 1000 invalid under validation, so numbering starts at 1, even
        /// though a new object holds 0 until Seq is set.
        /// </summary>
        private int _Seq;
        /// <summary>Порядковый номер шага</summary>
        [Display(Name = "Шаг")]
        [Required]
        [Range(1, 999)]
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

        private SignDocumentType _DocumentType;
        /// <summary>Тип подписываемого документа</summary>
        [Display(Name = "Документ")]
        [Required]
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

        /// <summary>
        /// Role is required and limited by EnumDataType to defined StaffPlanType members, the same
        /// enum that SignJobStepModel stores.
        /// </summary>
        private StaffPlanType _Role;
        /// <summary>Роль подписанта в штатном расписании лаборатории</summary>
        [Display(Name = "Подписант")]
        [Required]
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
        /// The defaults of 60 and 180 give a new row a pause window of one to three minutes. The
        /// upper Range limit, 86400, is 24 × 60 × 60 seconds, one day.
        /// </summary>
        private int _PauseFromSec = 60;
        /// <summary>Перерыв перед шагом: нижняя граница, с</summary>
        [Display(Name = "Перерыв перед шагом: от, с")]
        [Required]
        [Range(0, 86400)]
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

        private int _PauseToSec = 180;
        /// <summary>Перерыв перед шагом: верхняя граница, с</summary>
        [Display(Name = "Перерыв перед шагом: до, с")]
        [Required]
        [Range(0, 86400)]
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
        /// Start is required, but as a non-nullable DateTime it always holds a value; a new object
        /// holds DateTime.MinValue until one is assigned.
        /// </summary>
        private DateTime _Start;
        /// <summary>Дата начала действия записи</summary>
        [Display(Name = "Дата начала действия")]
        [Required]
        [DefaultValueName("Now")]
        public DateTime Start
        {
            get { return _Start; }
            set
            {
                if (_Start == value) return;
                _Start = value;
                OnPropertyChanged(E.Start);
            }
        }

        /// <summary>
        /// Nullable.Equals makes setting null over null a no-op. A null Expired stores no end date
        /// for the row.
        /// </summary>
        private DateTime? _Expired;
        /// <summary>Дата окончания действия записи</summary>
        [Display(Name = "Дата окончания действия")]
        public DateTime? Expired
        {
            get { return _Expired; }
            set
            {
                if (Nullable.Equals(_Expired, value)) return;
                _Expired = value;
                OnPropertyChanged(E.Expired);
            }
        }

        #endregion Fields
    }
}
