/*
 * Sets the application's main page to a new MainPage on creation.
 */
namespace RuTIMS_GRM
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
