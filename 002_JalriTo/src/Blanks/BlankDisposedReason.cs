/*
 * Reasons a blank is disposed of: 0, 1, then explicit 4 and 99, so no member has 2 or 3.
 */
namespace JalriTo.Blanks;

public enum BlankDisposedReason
{
    Использован,

    Испорчен,

    Аннулирован = 4,

    Прочее = 99
}
