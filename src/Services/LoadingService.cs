/*
 * Holds a shared busy indicator: Show starts a job with a message and zero progress,
 * UpdateProgress stores the percent unchecked, Hide clears only the busy flag, and each change
 * raises OnStateChanged for subscribers.
 */
namespace RuTIMS_GRM.Services;

public class LoadingService
{
    public bool IsBusy { get; private set; }
    public string BusyMessage { get; private set; } = "";
    public int Progress { get; private set; } = 0;

    public event Action OnStateChanged;

    public void Show(string message = "Processing...")
    {
        IsBusy = true;
        BusyMessage = message;
        Progress = 0;  // reset when starting new job
        NotifyStateChanged();
    }

    public void UpdateProgress(int percent)
    {
        Progress = percent;
        NotifyStateChanged();
    }

    public void Hide()
    {
        IsBusy = false;
        NotifyStateChanged();
    }

    private void NotifyStateChanged()
    {
        OnStateChanged?.Invoke();
    }
}
