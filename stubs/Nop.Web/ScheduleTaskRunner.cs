// Stand-in for nopCommerce's task scheduler: runs each enabled schedule task every ScheduleTask.Seconds in a fresh DI scope.
using Nop.Services.ScheduleTasks;

namespace Nop.Web;

public class ScheduleTaskRunner : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;

    public ScheduleTaskRunner(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// Checks once a second and runs each due task in this process, one after another;
    /// nopCommerce's own scheduler instead starts each task through an HTTP request to the store's
    /// schedule task endpoint.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                IList<int> due;
                await using (var scope = _scopeFactory.CreateAsyncScope())
                {
                    var now = DateTime.UtcNow;
                    due = (await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync())
                        .Where(task => task.Enabled && (task.LastStartUtc is not { } last || last.AddSeconds(task.Seconds) <= now))
                        .Select(task => task.Id)
                        .ToList();
                }

                foreach (var taskId in due)
                    await RunAsync(taskId);
            }
            catch (Exception) when (!stoppingToken.IsCancellationRequested)
            {
                // The database may not be ready yet at start; the next round tries again.
            }

            await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
        }
    }

    /// <summary>
    /// Runs one task now through its IScheduleTask type, recording its start, end and success.
    /// </summary>
    public async Task RunAsync(int taskId)
    {
        await using var scope = _scopeFactory.CreateAsyncScope();
        var taskService = scope.ServiceProvider.GetRequiredService<IScheduleTaskService>();
        var task = (await taskService.GetAllTasksAsync(showHidden: true)).FirstOrDefault(task => task.Id == taskId);
        if (task == null)
            return;

        task.LastStartUtc = DateTime.UtcNow;
        await taskService.UpdateTaskAsync(task);
        try
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(task.Type)).FirstOrDefault(found => found != null)
                ?? throw new InvalidOperationException($"Schedule task type '{task.Type}' is not loaded.");
            var instance = (IScheduleTask)ActivatorUtilities.GetServiceOrCreateInstance(scope.ServiceProvider, type);
            await instance.ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
        }
        catch (Exception exception)
        {
            await scope.ServiceProvider.GetRequiredService<Nop.Services.Logging.ILogger>().ErrorAsync($"Schedule task '{task.Name}' failed: {exception.Message}", exception);
            if (task.StopOnError)
                task.Enabled = false;
        }

        task.LastEndUtc = DateTime.UtcNow;
        await taskService.UpdateTaskAsync(task);
    }
}
