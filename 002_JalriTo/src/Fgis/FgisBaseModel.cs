/*
 * Base for FGIS reference rows. It supplies a nullable FGIS id and a text value, and each setter
 * calls OnPropertyChanged only when the value actually changes.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Fgis
{
    public class FgisBaseModel : BaseModel
    {
        private int? _fgisId;
        [Display(Name = "ФГИС #")]
        public int? FgisId
        {
            get => _fgisId;
            set
            {
                if (_fgisId == value) return;
                _fgisId = value;
                OnPropertyChanged(nameof(FgisId));
            }
        }

        private string _name = null!;
        [Display(Name = "ФГИС Значение")]
        public string Name
        {
            get => _name;
            set
            {
                // String == compares content, so assigning an equal string held in another
                // instance raises no notification.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }
}
