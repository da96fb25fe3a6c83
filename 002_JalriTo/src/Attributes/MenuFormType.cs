/*
 * Form kinds List, Record and Custom take 0 to 2, and ListForm, RecordForm and CustomForm are
 * aliases of them.
 */
namespace JalriTo.Attributes;

public enum MenuFormType
{
    List,
    Record,
    Custom,

    ListForm = List,
    RecordForm = Record,
    CustomForm = Custom,
}
