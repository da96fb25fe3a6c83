/*
 * Generic CRUD service for blank document item rows. It adds no behaviour beyond BaseCrudService
 * and the item-service interface.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Blanks;

namespace Velsabex.Services.Blanks;

public class BaseDocBlankItemService<T> : BaseCrudService<T>, IBaseDocBlankItemService<T>
    where T : BaseDocBlankItemModel
{
}
