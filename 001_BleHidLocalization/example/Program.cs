// A short walk through BleHid.Localization: pick a language, fill placeholders, check a translation.
using BleHid.Localization;

Console.WriteLine("Languages: " + string.Join(", ", Loc.AvailableLanguages.Select(code => $"{code} ({Loc.NativeName(code)})")));

Loc.Initialize(args.FirstOrDefault() ?? "de");
Console.WriteLine($"Serving {Loc.Language}:");
Console.WriteLine("  " + Loc.T("status.connected", ("device", "iPhone"), ("adapter", "hci0")));
Console.WriteLine("  " + Loc.T("keys.sent", ("count", 3)));
Console.WriteLine("  " + Loc.T("app.title"));

// A translation someone sent in: one placeholder renamed, one value not text.
var file = TranslationFile.Parse("""
    {
      "status.connected": "{gerät} über {adapter} verbunden",
      "status.noAdapter": 42,
      "keys.sent": "{count} Tasten gesendet"
    }
    """);
var report = TranslationValidator.Validate(Loc.SourceStrings, file);
Console.WriteLine($"Translation check: {report.Accepted.Count} accepted, valid: {report.IsValid}");
foreach (var problem in report.Errors.Concat(report.Warnings))
    Console.WriteLine($"  {problem.Key ?? "(file)"}: {problem.Message}");
