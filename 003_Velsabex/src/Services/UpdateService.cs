using Velopack;

namespace Velsabex.Services;

/// <summary>
/// Обертка над <see cref="UpdateManager"/> Velopack: проверка, загрузка и применение
/// обновлений с HTTPS-ленты. Никаких обращений к UI.
/// </summary>
public sealed class UpdateService {

    /// <summary>Адрес HTTPS-папки с дистрибутивом Velopack.</summary>
    public const string FeedUrl = "https://updates.example";

    /// <summary>
    /// A single manager per service instance, pointed at the feed.
    /// </summary>
    private readonly UpdateManager _manager = new(FeedUrl);

    /// <summary>true у Velopack-установки; false у отладочного запуска из дерева проекта.</summary>
    public bool IsInstalled => _manager.IsInstalled;

    /// <summary>Текущая версия; null, когда установка не из пакета.</summary>
    public string? CurrentVersion => _manager.CurrentVersion?.ToString();

    /// <summary>
    /// Проверка ленты на новую версию; null, если обновлений нет.
    /// </summary>
    public Task<UpdateInfo?> CheckForUpdatesAsync() => _manager.CheckForUpdatesAsync();

    /// <summary>
    /// Загрузка обновления с прогрессом в процентах.
    /// </summary>
    public Task DownloadAsync(UpdateInfo updateInfo, Action<int> progress)
        => _manager.DownloadUpdatesAsync(updateInfo, progress);

    /// <summary>
    /// Применение загруженного обновления и перезапуск приложения.
    /// </summary>
    public void ApplyAndRestart(UpdateInfo updateInfo) => _manager.ApplyUpdatesAndRestart(updateInfo);
}
