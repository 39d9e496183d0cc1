/*
 * Scheduled task entry point that hands each execution to the automation runner, which does the
 * locking and the per-scope steps.
 */
using Nop.Services.ScheduleTasks;
namespace Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks;
public class InstagramAutomationTask : IScheduleTask {
	private readonly IInstagramAutomationRunner _runner;
	public InstagramAutomationTask(IInstagramAutomationRunner runner) => _runner = runner;
	public async Task ExecuteAsync() => await _runner.RunAsync();
}
