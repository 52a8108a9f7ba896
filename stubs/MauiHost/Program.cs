// Stands in for MAUI's platform head on this machine: starts the app, shown in a browser.
RuTIMS_GRM.MauiProgram.CreateMauiApp().Run();
