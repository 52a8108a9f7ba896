using Microsoft.AspNetCore.Components.WebView.Maui;

namespace RuTIMS_GRM
{
    /// <summary>
    /// A single BlazorWebView showing the Razor components, as MainPage.xaml would declare it.
    /// </summary>
    public class MainPage : ContentPage
    {
        public MainPage()
        {
            var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
            blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Components.Routes) });
            Content = blazorWebView;
        }
    }
}
