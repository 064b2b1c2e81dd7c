/*
 * Read-only view of the basic file verdict, implemented by BasicInfoResponse. Because it exposes
 * only getters, consumers can read the deserialized fields but cannot reassign them through it.
 * The nullable dates and probability mark values the payload may leave out.
 */
using System;
using System.Collections.Generic;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public interface IBasicInfoResponse
    {
        DateTime? FirstAnalysisDate { get; }

        DateTime? LastAnalysisDate { get; }

        float? MalwareProbability { get; }

        bool Presence { get; }

        bool Upload { get; }

        ErrorCodesEnum ReturnCode { get; }

        string ResultDescription { get; }

        string ResultMessage { get; }

        string SHA1 { get; }

        string SubmitToken { get; }

        ValkyrieVerdict Verdict { get; }

        string VerdictSource { get; }

        bool IsWhiteListed { get; }

        FileCategories[] CategoryIds { get; }

        Dictionary<string, string> FilesystemPermissions { get; }
    }
}
