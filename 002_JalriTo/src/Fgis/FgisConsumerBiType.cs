/*
 * Three consumer kinds, numbered 0 (ФизЛицо), 1 (ЮрЛицо) and 2 (ИП).
 */
namespace JalriTo.Fgis;

public enum FgisConsumerBiType
{
    ФизЛицо,
    ЮрЛицо,
    ИП
}
