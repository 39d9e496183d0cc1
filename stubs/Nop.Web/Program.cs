// Stand-in for nopCommerce's web host (Nop.Web): the start. It loads, installs and serves the plugin.
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
var nopHost = new NopHost(builder);

var app = builder.Build();
await nopHost.ConfigureAsync(app);

app.Run();

public partial class Program
{
}
