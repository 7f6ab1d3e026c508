// Stand-in for Windows WMI (System.Management.Instrumentation, provider side): the attributes that
// describe provider and event classes, registration of an assembly's classes, firing events, and the
// installers that install an assembly's schema. The work is done by ProviderHost (ProviderHost.cs).
using System.Collections;
using System.Configuration.Install;
using System.Reflection;

namespace System.Management.Instrumentation
{
    public enum ManagementHostingModel
    {
        Decoupled,
        NetworkService,
        LocalService,
        LocalSystem
    }

    public enum InstrumentationType
    {
        Instance,
        Event,
        Abstract
    }

    /// <summary>Namespace of the assembly's [ManagementEntity] classes, e.g. root\SynoLor.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class WmiConfigurationAttribute : Attribute
    {
        public WmiConfigurationAttribute(string scope)
        {
            Scope = scope;
        }

        public string Scope { get; private set; }

        public ManagementHostingModel HostingModel { get; set; }

        public string HostingGroup { get; set; }
    }

    /// <summary>Namespace of the assembly's [InstrumentationClass] classes.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class InstrumentedAttribute : Attribute
    {
        public InstrumentedAttribute(string namespaceName)
        {
            NamespaceName = namespaceName;
        }

        public string NamespaceName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class InstrumentationClassAttribute : Attribute
    {
        public InstrumentationClassAttribute(InstrumentationType instrumentationType)
        {
            InstrumentationType = instrumentationType;
        }

        public InstrumentationType InstrumentationType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ManagementEntityAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Singleton { get; set; }
    }

    public abstract class ManagementMemberAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementKeyAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementProbeAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementConfigurationAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementTaskAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ManagementBindAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementEnumeratorAttribute : ManagementMemberAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementCommitAttribute : ManagementMemberAttribute
    {
    }

    /// <summary>Names the WMI key a [ManagementBind] parameter receives.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementNameAttribute : Attribute
    {
        public ManagementNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Publishes / withdraws an assembly's provider and event classes. The first registration in a
    /// process starts the local channel server; withdrawing the last class stops it.
    /// </summary>
    public static class InstrumentationManager
    {
        public static void RegisterAssembly(Assembly assemblyToRegister) => ProviderHost.Register(assemblyToRegister.GetTypes());

        public static void UnregisterAssembly(Assembly assemblyToUnregister) => ProviderHost.Unregister(assemblyToUnregister.GetTypes());

        public static void RegisterType(Type managementType) => ProviderHost.Register(new[] { managementType });

        public static void UnregisterType(Type managementType) => ProviderHost.Unregister(new[] { managementType });
    }

    public static class Instrumentation
    {
        /// <summary>
        /// Delivers an [InstrumentationClass(Event)] object to every matching watcher, in any process.
        /// Throws DirectoryNotFoundException when the event class's schema is not installed.
        /// </summary>
        public static void Fire(object eventData) => ProviderHost.Fire(eventData);
    }

    /// <summary>Install / Uninstall add or remove the schema of the (derived) installer's assembly.</summary>
    public class DefaultManagementInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            ProviderHost.InstallSchema(GetType().Assembly, true);
        }

        public override void Uninstall(IDictionary savedState)
        {
            ProviderHost.InstallSchema(GetType().Assembly, false);
            base.Uninstall(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            ProviderHost.InstallSchema(GetType().Assembly, false);
            base.Rollback(savedState);
        }
    }

    public class DefaultManagementProjectInstaller : DefaultManagementInstaller
    {
    }
}
