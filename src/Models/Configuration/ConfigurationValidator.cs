/*
 * Validates the plugin's admin configuration model. The constructor registers one FluentValidation
 * rule per setting, plus one rule on the whole model for the weekly digest days. Each rule pairs a
 * bound with an error message looked up by resource key through the localization service, so a
 * rejected value shows its own text next to its field.
 */
using FluentValidation;
using System;
using System.Globalization;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Configuration;

/// <summary>
/// Represents a configuration model validator
/// </summary>
public class ConfigurationValidator : BaseNopValidator<ConfigurationModel>
{
    #region Ctor

    /// <summary>
    /// The localization service only supplies message text; whether a rule passes depends on the
    /// model values alone.
    /// </summary>
    public ConfigurationValidator(ILocalizationService localizationService)
    {
        RuleFor(model => model.GraphApiVersion)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.GraphApiVersion.Required"));
        // This and the next three counts use a strict bound, so zero is rejected, while the
        // retention, grace and polling settings below accept zero.
        RuleFor(model => model.MaxDmPerHourPerAccount)
            .GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.MaxDmPerHourPerAccount.Invalid"));
        RuleFor(model => model.ConversationWindowHours)
            .GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.ConversationWindowHours.Invalid"));
        RuleFor(model => model.MaxPendingReplyAttempts)
            .GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.MaxPendingReplyAttempts.Invalid"));
        RuleFor(model => model.TokenRefreshThresholdDays)
            .GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.TokenRefreshThresholdDays.Invalid"));
        // Zero passes here, unlike the counts above; negative values fail.
        RuleFor(model => model.EventLogRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.EventLogRetentionDays.Invalid"));
        // The digest cooldown and the every-N-days interval both need at least 1, so a zero
        // cooldown or interval is rejected.
        RuleFor(model => model.DigestCooldownMinutes)
            .GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.DigestCooldownMinutes.Invalid"));
        // The value is trimmed, then parsed with the exact hh:mm pattern, so " 07:30 " passes
        // while "07:30:00" fails for its extra seconds part. Null or blank text fails before any
        // parsing, and the range check keeps the time within a single day.
        RuleFor(model => model.DigestTimeOfDay)
            .Must(value => !string.IsNullOrWhiteSpace(value)
                           && TimeSpan.TryParseExact(value.Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out var d)
                           && d >= TimeSpan.Zero && d < TimeSpan.FromDays(1))
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.DigestTimeOfDay.Invalid"));
        RuleFor(model => model.DigestEveryNDays)
            .GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.DigestEveryNDays.Invalid"));
        // Zero grace is accepted, and no upper bound is set.
        RuleFor(model => model.DigestCatchUpGraceMinutes)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.DigestCatchUpGraceMinutes.Invalid"));
        // Checked on the whole model because it ties two fields together: the day checkboxes only
        // matter when DigestScheduleModeId is Weekly, and then at least one must be ticked. The error
        // is attached to DigestDayMon so it shows beside the day list.
        RuleFor(model => model)
            .Must(model => model.DigestScheduleModeId != (int)DigestScheduleMode.Weekly
                           || model.DigestDayMon || model.DigestDayTue || model.DigestDayWed || model.DigestDayThu
                           || model.DigestDayFri || model.DigestDaySat || model.DigestDaySun)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.DigestDaysOfWeek.Required"))
            .OverridePropertyName(nameof(ConfigurationModel.DigestDayMon));
        // The reminder interval must be at least one minute.
        RuleFor(model => model.CriticalAlertReminderMinutes)
            .GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.CriticalAlertReminderMinutes.Invalid"));
        // Zero passes here as well, and no upper limit is applied.
        RuleFor(model => model.MessagePollMinIntervalSeconds)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.MessagePollMinIntervalSeconds.Invalid"));
        // FluentValidation's length check counts characters and lets a null value pass, so only
        // text longer than 1000 characters fails.
        RuleFor(model => model.FlowDefaultClosingText)
            .MaximumLength(1000)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.FlowDefaultClosingText.Invalid"));
    }

    #endregion
}
