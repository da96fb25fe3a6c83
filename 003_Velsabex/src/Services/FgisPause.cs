namespace Velsabex.Services;

/// <summary>
/// Паузы между обращениями к ФГИС.
/// </summary>
public static class FgisPause
{
    /// <summary> Случайная пауза в [fromSec; toSec], границы не уже друг друга: запуск с обратными границами не должен ронять пакет. </summary>
    public static int Seconds(int fromSec, int toSec, Random random)
    {
        // Negative bounds are clamped to 0, and an upper bound below the lower one collapses to
        // the lower bound. So Seconds(5, 2) always returns 5.
        var from = Math.Max(0, fromSec);
        var to = Math.Max(from, toSec);
        // Random.Next excludes its upper bound, so the +1 lets toSec itself be chosen.
        return random.Next(from, to + 1);
    }

    /// <summary> Сколько ещё ждать, чтобы пауза к этой минуте была <paramref name="seconds"/> : 0, если уже прошла. </summary>
    public static TimeSpan Left(DateTime? lastCallEnd, int seconds, DateTime now)
    {
        // With no previous call there is nothing to wait for.
        if (lastCallEnd is null) return TimeSpan.Zero;
        var left = lastCallEnd.Value.AddSeconds(seconds) - now;
        // A negative remainder means the pause has already passed, so it is clamped to zero.
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }
}
