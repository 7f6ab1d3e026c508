/*
 * Adds no behavior of its own; everything comes from WmiExtensionInstallerBase.
 */
using Intel.EVLEVIA.Common;

namespace Intel.EVLEVIA.BackupRecover.Service
{
	public class BackupRecoverWmiExtensionInstaller : WmiExtensionInstallerBase
	{
		public BackupRecoverWmiExtensionInstaller()
		{
		}
	}
}
