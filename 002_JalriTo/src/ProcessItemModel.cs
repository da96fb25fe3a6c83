/*
 * Result row with a name, a protocol type name, an outcome and an error message, each captioned by
 * its Display name, and a PropertyChanged event for binding.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using PropertyChanged;
using Attributes = JalriTo.Attributes;

namespace JalriTo;

public class ProcessItemModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    [Display(Name = "Документы заявителя")]
    public string? Name { get; set; }
    [Display(Name = "Вид протокола")]
    public string? ProtocolTypeName { get; set; }
    [Display(Name = "Результат")]
    public ProcessItemResult Result { get; set; }
    [Display(Name = "Сообщение")]
    public string? ErrorMessage { get; set; }
}
