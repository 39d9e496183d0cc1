// Stand-in for the Meta Graph API, run by itself: dotnet run --project stubs/MetaGraph [--urls http://127.0.0.1:5450]
namespace MetaGraph;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var url = args.SkipWhile(arg => arg != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5450";
        await using var app = MetaGraphServer.Build(url, new GraphState());
        await app.StartAsync();
        Console.WriteLine($"Meta Graph stand-in listening on {string.Join(", ", app.Urls)}");
        await app.WaitForShutdownAsync();
    }
}
