// Stand-in for the Telegram Bot API, run by itself: dotnet run --project stubs/Telegram [--urls http://127.0.0.1:5451]
namespace Telegram;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var url = args.SkipWhile(arg => arg != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5451";
        await using var app = TelegramServer.Build(url, new TelegramState());
        await app.StartAsync();
        Console.WriteLine($"Telegram Bot API stand-in listening on {string.Join(", ", app.Urls)}");
        await app.WaitForShutdownAsync();
    }
}
