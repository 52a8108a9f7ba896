/*
 * Reads login state from app preferences: the user and download flags count as set only when
 * stored as integer 1, and Logout removes those keys plus email and user_type.
 */
using Microsoft.Maui.Storage;

namespace RuTIMS_GRM.Services;

public class UserSessionService
{
    public bool IsUserLoggedIn()
    {
        return Preferences.Get("user_flag", 0) == 1;
    }

    public bool IsDownloadFromServer()
    {
        return Preferences.Get("download_from_server", 0) == 1;
    }

    public string GetEmail()
    {
        return Preferences.Get("email", string.Empty);
    }

    public void Logout()
    {
        Preferences.Remove("email");
        Preferences.Remove("download_from_server");
        Preferences.Remove("user_flag");
        Preferences.Remove("user_type");
    }
}
