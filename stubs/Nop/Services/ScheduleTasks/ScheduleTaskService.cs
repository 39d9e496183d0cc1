// Stand-in for nopCommerce's Nop.Services: the schedule task service, on the ScheduleTask table.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

public class ScheduleTaskService : IScheduleTaskService
{
    private readonly IRepository<ScheduleTask> _taskRepository;

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public async Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false)
    {
        return await _taskRepository.Table
            .Where(task => showHidden || task.Enabled)
            .OrderBy(task => task.Id)
            .ToListAsync();
    }

    public Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return Task.FromResult<ScheduleTask>(null);

        return _taskRepository.Table.Where(task => task.Type == type).OrderBy(task => task.Id).FirstOrDefaultAsync();
    }

    public Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);

    public Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task);

    public Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
}
