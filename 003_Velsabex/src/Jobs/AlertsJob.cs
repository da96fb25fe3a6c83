using Quartz;
using Velsabex.Services;

namespace Velsabex.Jobs;

/// <summary>
/// Shows the alerts the user has not marked read; MainForm schedules it every few minutes.
/// </summary>
[DisallowConcurrentExecution]
public class AlertsJob : IJob
{
    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            var alerts = await new AlertService().GetUnReadListAsync();
            var form = Program.MainForm;
            // The alert windows belong to the main form, so they are made on its thread.
            if (alerts.Count == 0 || form == null || form.IsDisposed || !form.IsHandleCreated)
                return;

            form.BeginInvoke(new Action(() =>
            {
                foreach (var alert in alerts)
                    form.ShowAlert(alert);
            }));
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }
}
