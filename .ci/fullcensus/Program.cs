// Full census: every compiler error of the whole engine, method bodies included, even while
// declaration errors remain (the compiler itself stops at those). Run through .ci/full-census.
// Usage: FullCensus OUTFILE REFERENCES.json TOP
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.Text.Json;

// Arguments are positional: OUTFILE, REFERENCES.json, TOP. TOP must have no trailing slash, or the
// relative paths and the folder tally below come out wrong.
var outFile = args[0];
var top = args[2];
// These are the symbols of a .NET Framework 4.8 build, so #if blocks are parsed as that build
// compiles them.
var defines = "TRACE;DEBUG;NETFRAMEWORK;NET48;NET20_OR_GREATER;NET30_OR_GREATER;NET35_OR_GREATER;NET40_OR_GREATER;NET45_OR_GREATER;NET451_OR_GREATER;NET452_OR_GREATER;NET46_OR_GREATER;NET461_OR_GREATER;NET462_OR_GREATER;NET47_OR_GREATER;NET471_OR_GREATER;NET472_OR_GREATER;NET48_OR_GREATER".Split(';');
var po = new CSharpParseOptions(LanguageVersion.Latest, preprocessorSymbols: defines);
var files = Directory.GetFiles(Path.Combine(top, "002_App/src"), "*.cs", SearchOption.AllDirectories).ToList();
if (Directory.Exists(Path.Combine(top, "stubs"))) files.AddRange(Directory.GetFiles(Path.Combine(top, "stubs"), "*.cs", SearchOption.AllDirectories));
if (Environment.GetEnvironmentVariable("FC_SERVICE") == "1") files.AddRange(Directory.GetFiles(Path.Combine(top, "001_RunPelmeTor/src"), "*.cs", SearchOption.AllDirectories));
// Parse order does not matter, since the output lines are deduplicated and sorted.
var trees = files.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), po, f)).ToList();
// These global usings stand in for implicit usings, which a bare compilation would not add.
trees.Add(CSharpSyntaxTree.ParseText("global using global::System;global using global::System.Collections.Generic;global using global::System.IO;global using global::System.Linq;global using global::System.Net.Http;global using global::System.Threading.Tasks;", po, "GlobalUsings.g.cs"));
var doc = JsonDocument.Parse(File.ReadAllText(args[1]));
var refs = new List<MetadataReference>();
foreach (var it in doc.RootElement.GetProperty("Items").GetProperty("ReferencePathWithRefAssemblies").EnumerateArray())
{
    var path = it.GetProperty("FullPath").GetString();
    var r = MetadataReference.CreateFromFile(path);
    // A comma-separated alias list becomes the extern aliases of that reference.
    if (it.TryGetProperty("Aliases", out var al) && al.GetString() is string a && a.Length > 0) r = r.WithAliases(a.Split(','));
    refs.Add(r);
}
foreach (var extra in new[] { "System.ServiceProcess.dll", "System.Configuration.Install.dll" }) refs.Add(MetadataReference.CreateFromFile("/usr/lib/mono/4.5/" + extra));
var comp = CSharpCompilation.Create("App", trees, refs, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));
// Errors only. Warnings never reach the list or the counts.
var diags = comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
var lines = diags.Select(d =>
{
    var s = d.Location.IsInSource ? d.Location.GetLineSpan() : default;
    // Positions are 1-based. Errors without a source location are listed as "(none)".
    var p = d.Location.IsInSource ? s.Path.Replace(top + "/", "") + "(" + (s.StartLinePosition.Line + 1) + "," + (s.StartLinePosition.Character + 1) + ")" : "(none)";
    return p + ": error " + d.Id + ": " + d.GetMessage();
}).Distinct().OrderBy(x => x).ToList();
File.WriteAllLines(outFile, lines);
Console.WriteLine($"fullcensus: {lines.Count} errors (list: {outFile})");
foreach (var g in lines.Select(l => System.Text.RegularExpressions.Regex.Match(l, @"error (CS\d+)").Groups[1].Value).GroupBy(x => x).OrderByDescending(g => g.Count()).Take(12))
    Console.WriteLine($"  {g.Count(),6} {g.Key}");
Console.WriteLine("-- by folder");
// The group is the whole directory below 002_App/src. Files directly in src, stubs, service files
// and "(none)" lines fall under the empty key.
foreach (var g in lines.Select(l => System.Text.RegularExpressions.Regex.Match(l, @"^002_App/src/([^(]*)/").Groups[1].Value).GroupBy(x => x).OrderByDescending(g => g.Count()).Take(30))
    Console.WriteLine($"  {g.Count(),6} {g.Key}");
