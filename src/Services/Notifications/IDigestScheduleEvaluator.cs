/*
 * Declares digest timing, judged from the settings and a UTC instant: whether to send now, and the
 * next or current occurrence, either of which may be null.
 */
using System;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public interface IDigestScheduleEvaluator
{
    bool ShouldSendNow(InstagramAutomationSettings settings, DateTime nowUtc);

    DateTime? GetNextOccurrenceUtc(InstagramAutomationSettings settings, DateTime nowUtc);

    DateTime? GetCurrentOccurrenceUtc(InstagramAutomationSettings settings, DateTime nowUtc);
}
