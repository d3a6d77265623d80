namespace BleHid.Localization;

/// <summary>
/// A problem found in a translation. Nothing is thrown: a bad translation is never allowed to
/// stop BleHid from starting, since falling back to English is always possible.
/// </summary>
/// <param name="Key">The string it was about, or null for a problem with the whole file.</param>
public sealed record TranslationProblem(string? Key, string Message);
