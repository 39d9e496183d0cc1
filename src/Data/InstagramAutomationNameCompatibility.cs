/*
 * Maps every plugin entity type to a fixed table name with the NORBETRO_ prefix. nopCommerce's
 * NameCompatibilityManager reads these mappings, and the migrations call GetTableName on it before
 * they check whether a table exists, create a table or add an index.
 */
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data;

/// <summary>
/// "NORBETRO_" table prefix; column names mirror entity properties 1:1.
/// </summary>
public class InstagramAutomationNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Builds a new dictionary on every read and lists thirteen entity types. Any type not listed
    /// keeps the platform's default table name.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(SocialAccount), "NORBETRO_SocialAccount" },
        { typeof(SocialToken), "NORBETRO_SocialToken" },
        { typeof(InstagramKeyword), "NORBETRO_Keyword" },
        { typeof(InstagramEvent), "NORBETRO_Event" },
        { typeof(InstagramPendingReply), "NORBETRO_PendingReply" },
        { typeof(SocialConversation), "NORBETRO_Conversation" },
        { typeof(InstagramMessageWindow), "NORBETRO_MessageWindow" },
        { typeof(SocialOptOut), "NORBETRO_OptOut" },
        { typeof(InstagramFlowTemplate), "NORBETRO_FlowTemplate" },
        { typeof(SocialEventLog), "NORBETRO_EventLog" },
        { typeof(InstagramProcessedMessage), "NORBETRO_ProcessedMessage" },
        { typeof(InstagramFlowButton), "NORBETRO_FlowButton" },
        { typeof(InstagramFlowReaskPhrase), "NORBETRO_ReaskPhrase" }
    };

    /// <summary>
    /// Empty, so every column keeps its entity property name.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
