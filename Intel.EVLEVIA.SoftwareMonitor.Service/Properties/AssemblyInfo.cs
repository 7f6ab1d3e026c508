using System.Management.Instrumentation;

[assembly: WmiConfiguration(@"root\SynoLor", HostingModel = ManagementHostingModel.Decoupled)]
