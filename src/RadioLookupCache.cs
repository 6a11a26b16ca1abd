using System.Collections.Generic;

/// <summary>
/// Lazily built lookup tables for model strings.
/// </summary>
internal class RadioLookupCache
{
	internal static Dictionary<string, int> ModelLookup;
	internal static Dictionary<string, int> RadioTypeLookup;
}
