/*
 * Declares one parameterless asynchronous entry point for the automation run.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks;

public interface IInstagramAutomationRunner
{
    Task RunAsync();
}
