/*
 * Alert CRUD contract plus marking one alert read and listing unread alerts.
 */
using JalriTo;

namespace Velsabex.Services.Interfaces;

public interface IAlertService : IBaseCrudService<AlertModel>
{
    Task SetReadAsync(AlertModel alert);
    Task<List<AlertModel>> GetUnReadListAsync();
}
