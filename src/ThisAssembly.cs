using System.CodeDom.Compiler;

[GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.0.50.19461")]
static class ThisAssembly {
    internal const string AssemblyVersion = "0.0.0.0";
    internal const string AssemblyFileVersion = "0.0.0.457";
    internal const string AssemblyInformationalVersion = "0.0.0+fd51f3153f";
    internal const string AssemblyName = "Microsoft.Speech.Tools.Common";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "fd51f3153fb913fa243b78f321e0cb7372f938f1";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637245657040000000, System.DateTimeKind.Utc);
    internal const string RootNamespace = "Microsoft.Speech.Tools.Common";
    internal const string AssemblyTitle = AssemblyName;
}
