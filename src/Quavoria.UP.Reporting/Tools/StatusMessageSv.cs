/*
 * Wraps one status text, set by the constructor and writable afterwards.
 */
namespace Quavoria.UP.Reporting.Tools;

public class StatusMessageSv
{
    public StatusMessageSv(string message)
    {
        this.Text = message;
    }

    public string Text { get; set; }

}
