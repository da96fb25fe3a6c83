/*
 * Exposes the electronic-signature settings as one record over the sys_options table: a signature
 * level and two certificate-expiry thresholds in days. Setters skip equal values; otherwise they
 * store the value and raise OnPropertyChanged with the matching E member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Sign
{
    /// <summary>Настройки электронной подписи в записи системных настроек.</summary>
    [Display(Name = "Настройки ЭП")]
    [Table("sys_options")]
    [MenuPath("RefMenu|Электронная подпись", 999, false, null, MenuFormType.Record, null, null, Order = 4)]
    public class SignOptionsModel : BaseModel
    {
        #region Fields

        /// <summary>
        /// Required never fails on a non-nullable enum, so a value of 0 passes it. EnumDataType is
        /// what rejects undefined numbers.
        /// </summary>
        private SignLevel _SignLevel;
        /// <summary>Уровень подписи</summary>
        [Display(Name = "Уровень подписи")]
        [Required]
        [EnumDataType(typeof(SignLevel))]
        public SignLevel SignLevel
        {
            get { return _SignLevel; }
            set
            {
                if (_SignLevel == value) return;
                _SignLevel = value;
                OnPropertyChanged(E.SignLevel);
            }
        }

        /// <summary>
        /// A new object starts at 7. Range(0, 365) is only reported by data-annotation validation;
        /// the setter itself stores any int, such as 400 or -1.
        /// </summary>
        private int _SignCertificateReserveDays = 7;
        /// <summary>Запас до конца срока сертификата, в днях.</summary>
        [Display(Name = "Запас до конца срока сертификата, дней")]
        [Required]
        [Range(0, 365)]
        public int SignCertificateReserveDays
        {
            get { return _SignCertificateReserveDays; }
            set
            {
                if (_SignCertificateReserveDays == value) return;
                _SignCertificateReserveDays = value;
                OnPropertyChanged(E.SignCertificateReserveDays);
            }
        }

        /// <summary>
        /// Defaults to 30. With both defaults the warning threshold (30) lies above the reserve
        /// (7), but no attribute here ties one value to the other.
        /// </summary>
        private int _SignCertificateWarnDays = 30;
        /// <summary>За сколько дней до конца срока предупреждать
        /// об истечении сертификата.</summary>
        [Display(Name = "Предупреждать об истечении сертификата за, дней")]
        [Required]
        [Range(0, 365)]
        public int SignCertificateWarnDays
        {
            get { return _SignCertificateWarnDays; }
            set
            {
                if (_SignCertificateWarnDays == value) return;
                _SignCertificateWarnDays = value;
                OnPropertyChanged(E.SignCertificateWarnDays);
            }
        }

        #endregion Fields
    }
}
