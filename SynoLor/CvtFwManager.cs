/*
 * Identifies a supported machine by processor signature only: IsEvleviaMachine always returns
 * Success carrying the result of IsCloverTrail, which requires model 5, family 6 and extended
 * model 3; e.g. signature word 0x00030651 matches. The factory calls IsCloverTrail before creating
 * this manager.
 */
namespace SynoLor
{
    public static partial class EvleviaFwManagerFactory
    {
        private class CvtFwManager : StubbedFwManager
        {
            // num == '5.6.3'
            private const int CvtModelNumber = 5;
            private const int CvtFamilyCode = 6;
            private const int CvtExtendedModel = 3;

            public override Status IsEvleviaMachine(out bool isEvleviaMachine)
            {
                isEvleviaMachine = IsCloverTrail();
                return Status.Success;
            }

            public static bool IsCloverTrail()
            {
                var cpuInfo = GetCpuInfo();
                return IsCpu(cpuInfo, CvtModelNumber, CvtFamilyCode, CvtExtendedModel);
            }
        }
    }
}
