/*
 * Builds the MAUI app with App as its root and registers two Open Sans font files under short
 * aliases for use in markup. No custom handlers are added.
 */
using Microsoft.Extensions.Logging;

namespace Belbeza;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            })
            .ConfigureMauiHandlers(handlers =>
            {
            });

        return builder.Build();
    }
}
