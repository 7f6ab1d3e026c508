using System.Management.Instrumentation;

[assembly: Instrumented(@"root\SynoLor")]
[assembly: WmiConfiguration(@"root\SynoLor", HostingModel = ManagementHostingModel.Decoupled)]
