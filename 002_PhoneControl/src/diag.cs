/*
 * Records for the step-by-step connection check. Each link says whether its part works, what was
 * found and what to do. The result bundles the links with the number of the main cause, 0 when all
 * is in order, and joins them into one log line.
 */
using System.Linq;

namespace PhoneControl;

/// One link of the check: whether it is in order, what was found, what to do if not,
/// and the same thing as a line of words for the log.
internal sealed record DiagLink(
    int Number,
    string Name,
    bool Ok,
    string Found,
    string Note,
    string Do,
    bool CanFix,
    string Log,
    // The check could not reach a verdict, as against answered with "not working".
    bool Unknown = false,
    // The check's finding for this link is not certain.
    bool Unsure = false);

internal sealed record DiagResult(DiagLink[] Links, int MainCause, string Summary, bool CanFix)
{
    /// The whole check on one line for the log.
    public string LogLine =>
        string.Join("; ", Links.Select(link => $"{link.Number} {link.Log}")) +
        (MainCause == 0 ? "; all in order" : $"; main cause {MainCause}");
}
