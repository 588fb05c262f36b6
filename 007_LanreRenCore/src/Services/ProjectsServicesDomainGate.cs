/*
 * Gives the isolation note text for an activity, choosing between two fixed messages by whether
 * the projects and services domain is dedicated for it.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Services;

/// <summary>Backward-compatible name for isolation UI text.</summary>
public static class ProjectsServicesDomainGate
{
    public static string IsolationNote(string? activityCode)
    {
        if (!ProjectsServicesIsolationCapability.IsDedicated(activityCode))
            return "Projects/services pack not active.";
        return "Jobs and EVM live in project_* + /v1/projects; field services via /v1/services.";
    }
}
