// Stand-in for nopCommerce's Nop.Services: the scheduled task contract and the schedule task service interface.
using Nop.Core.Domain.ScheduleTasks;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// A task run periodically by the scheduler.
/// </summary>
public interface IScheduleTask
{
    Task ExecuteAsync();
}

public interface IScheduleTaskService
{
    /// <param name="showHidden">True to include disabled tasks.</param>
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);

    /// <summary>
    /// Gets the task with the given type name, or null.
    /// </summary>
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    Task InsertTaskAsync(ScheduleTask task);

    Task UpdateTaskAsync(ScheduleTask task);

    Task DeleteTaskAsync(ScheduleTask task);
}
