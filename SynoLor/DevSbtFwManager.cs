/*
 * Keeps all SbtFwManager behaviour except that its hardware check always reports a supported
 * machine.
 */
namespace SynoLor
{
    public static partial class EvleviaFwManagerFactory
    {
        private class DevSbtFwManager : SbtFwManager
        {
            public override Status IsEvleviaMachine(out bool isEvleviaMachine)
            {
                isEvleviaMachine = true;
                return Status.Success;
            }
        }
    }
}
