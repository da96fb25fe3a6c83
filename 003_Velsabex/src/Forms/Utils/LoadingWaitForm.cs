using DevExpress.XtraSplashScreen;

namespace Velsabex.Forms.Utils;

/// <summary>
/// The wait form of start-up and of the main window; SplashScreenCommand.Message shows its text as
/// the description.
/// </summary>
public class LoadingWaitForm : WaitForm
{
    public LoadingWaitForm()
    {
        Text = "Velsabex";
        SetCaption("Пожалуйста, подождите");
        SetDescription("Загрузка...");
    }

    public override void ProcessCommand(Enum cmd, object? arg)
    {
        if (cmd is SplashScreenCommand.Message)
            SetDescription(Convert.ToString(arg) ?? "");
    }
}
