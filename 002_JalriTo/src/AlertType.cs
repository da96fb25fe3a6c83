/*
 * Alert kinds: implicit values run 0 to 2, and DocClaimErrorsCheck is pinned at 3.
 */
namespace JalriTo;

public enum AlertType
{
    Информация,
    ПоверкаОборудования,
    // ЭП
    ЭлектроннаяПодпись,

    DocClaimErrorsCheck = 3
}
