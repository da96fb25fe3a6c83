/*
 * Chooses which equipment number, inventory or serial, the FGIS mapping matches on.
 */
namespace Velsabex.Services.Interfaces;

public enum FgisEquipmentMappingType
{
    ИнвНомер,
    ЗавНомер
}
