/*
 * Commands for the splash screen; Message is the only member.
 */
namespace Velsabex.Forms.Utils;

public enum SplashScreenCommand
{
    Message
}
