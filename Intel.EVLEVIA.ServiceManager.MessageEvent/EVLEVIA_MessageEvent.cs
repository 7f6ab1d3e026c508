/*
 * Publishes an application message as a WMI event. Fire copies an EvleviaMessage into a new event
 * instance and raises it through Instrumentation.Fire. If that throws DirectoryNotFoundException,
 * the error is logged, the event assembly is reinstalled and the event is raised once more; any
 * error from that second attempt is logged and swallowed. Other exceptions from the first attempt
 * reach the caller.
 */
using System;
using System.Management.Instrumentation;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.MessageEvent
{
	[InstrumentationClass(InstrumentationType.Event)]
	public class EVLEVIA_MessageEvent
	{
		/// <summary>
		/// With a value of 1 the loop body runs once, so the only second attempt is the one inside
		/// the catch block.
		/// </summary>
		private const int NumberOfRetries = 1;
		public string ApplicationName { get; private set; }
		public string ApplicationId { get; private set; }
		public int EventId { get; private set; }
		public string EventTitle { get; private set; }
		public string Message { get; private set; }
		private SeverityLevel _eventSeverityLevel;
		private SeverityLevel _applicationSeverityLevel;

		public DateTime Timestamp { get; set; }

		public int EventSeverityLevel
		{
			get
			{
				return (int)_eventSeverityLevel;
			}
			private set
			{
				// Rejects integers that match no SeverityLevel member, so the constructor throws
				// ArgumentException when a message carries an out-of-range severity.
				if (!Enum.IsDefined(typeof (SeverityLevel), value))
				{
					throw new ArgumentException();
				}

				_eventSeverityLevel = (SeverityLevel)value;
			}
		}

		public int ApplicationSeverityLevel
		{
			get
			{
				return (int)_applicationSeverityLevel;
			}
			private set
			{
				if (!Enum.IsDefined(typeof(SeverityLevel), value))
				{
					throw new ArgumentException();
				}

				_applicationSeverityLevel = (SeverityLevel)value;
			}
		}

		private EVLEVIA_MessageEvent(EvleviaMessage alert)
		{
			ApplicationName = alert.ApplicationName;
			ApplicationId = alert.ApplicationId.ToString();
			EventId = alert.EventId;
			EventTitle = alert.EventTitle;
			Message = alert.Message;
			EventSeverityLevel = (int)alert.EventSeverityLevel;
			ApplicationSeverityLevel = (int)alert.ApplicationSeverityLevel;
			Timestamp = alert.Timestamp;
		}

		public static void Fire(EvleviaMessage alert)
		{
			for (int i = 0; i < NumberOfRetries; i++)//retry in case the mof file is corrupted in first time
			{
				try
				{
					Instrumentation.Fire(new EVLEVIA_MessageEvent(alert));
				}
				catch (System.IO.DirectoryNotFoundException exp)
				{
					EvleviaLogger.Instance.Error(exp);
					// Reinstalling first gives the second Fire a chance to find the registration
					// that the first attempt could not.
					ReinstallMessageEvent();
					try
					{
						Instrumentation.Fire(new EVLEVIA_MessageEvent(alert));
					}
					catch (Exception ex)
					{
						EvleviaLogger.Instance.Error(ex);
					}

					continue;
				}

				break;
			}
		}

		private static void ReinstallMessageEvent()
		{
			EVLEVIA_InstallerHelper.InstallUtils(new[] { "Intel.SmallBusinessAdvantage.General.MessageEvent.dll" });
		}
	}
}
