/*
 * Message levels 0 to 2. Information and Notice both equal 0, Warning is 1 and Error is 2.
 */
namespace JalriTo.Parameters;

public enum ParameterResultMessageType
{
    Сообщение,
    Предупреждение,
    Ошибка,

    [Display(Name = "Сообщение")]
    Information = Сообщение,
    Notice = Сообщение,
    Warning = Предупреждение,
    Error = Ошибка
}
