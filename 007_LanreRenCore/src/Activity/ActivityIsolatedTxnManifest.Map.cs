/*
 * Declares one shared string-to-string lookup table for the class.
 */
using System.Collections.Generic;

namespace LanreRen.Core.Activity;

internal static partial class ActivityIsolatedTxnManifest
{
    /// <summary>
    /// Build runs once, during static initialization.
    /// </summary>
    private static readonly Dictionary<string, string> Map = Build();
}
