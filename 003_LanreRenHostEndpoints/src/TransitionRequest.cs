namespace LanreRen.Host.Endpoints;

/// <summary>
/// The doc-type action to run on a document (Submit, Approve, Post, Convert, ...).
/// </summary>
public sealed record TransitionRequest(string Action);
