using System.ComponentModel.DataAnnotations;
using System.Data;
using JalriTo.Sign;

namespace Velsabex.Services;

/// Настройки электронной подписи: единственная строка, новую не заводят и не удаляют.
public class SignOptionsService : BaseCrudService<SignOptionsModel>
{
	private static int? _warnDays;

	/// За сколько дней предупреждать об истекающих сертификатах. До первого
	/// чтения — значение модели по умолчанию. `UpdateAsync` обновляет кеш,
	/// `LoadWarnDaysAsync` читает значение из базы один раз.
	public static int WarnDays => _warnDays ?? new SignOptionsModel().SignCertificateWarnDays;

	/// Перечитывает значение из базы, если ещё не читали.
	public static async Task LoadWarnDaysAsync()
	{
		// The value is read from the database only once. If the settings row is missing, the value
		// stays null, so the next call reads the database again.
		if (_warnDays is not null) return;
		try
		{
			_warnDays = (await new SignOptionsService().GetCurrentAsync())?.SignCertificateWarnDays;
		}
		catch (Exception ex)
		{
			// A read failure is only logged, and WarnDays keeps the model default.
			Program.Log.Error(ex);
		}
	}

	public Task<SignOptionsModel?> GetCurrentAsync() => GetAsync(1);

	public override async Task<bool> UpdateAsync(SignOptionsModel payload, IDbTransaction? transaction = null)
	{
		// The id is forced to 1 whatever the caller passed, so only the single settings row is
		// ever written.
		payload.Id = 1;
		var ok = await base.UpdateAsync(payload, transaction);
		// The cache takes the new value even when the update reports false.
		_warnDays = payload.SignCertificateWarnDays;
		return ok;
	}

	public override Task<int> InsertAsync(SignOptionsModel payload, IDbTransaction? transaction = null) =>
		throw new ValidationException("Настройки ЭП — часть системных настроек, новую строку не заводят");

	public override Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null) =>
		throw new NotSupportedException();
}
