/*
 * Builds alert emails from application messages and sends them over SMTP, either at once for a
 * single warning or error, or as a daily digest at noon. Every outgoing mail goes through one
 * queue: only the mail at its head is being sent, and the completion handler removes it, retries
 * it, or starts the next one. The SMTP account settings are stored in the shared SmtpData object,
 * and the per-application recipients and frequency are stored in MailConfigData. Start must run
 * before OnTimeChange, because OnTimeChange reschedules the timer that Start creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Threading;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.ServiceManager.Service.Properties;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    [Export(typeof(IOnTimeChange))]
    [Export(typeof(ServicePiece))]
    [Export(typeof(IMailSetting))]
    [Export(typeof(IAppMailSettings))]
    internal class MailClient : ServicePiece, IMailClient, IMailSetting, IAppMailSettings, IOnTimeChange, IDisposable
    {
        /// <summary>
        /// Carries one queued mail together with its own SmtpClient and the messages it reports, as
        /// the UserState of SendAsync. This lets the completion handler dispose the right objects
        /// and mark the right messages.
        /// </summary>
        private class AsyncMailContext
        {
            public SmtpClient SmtpClient { get; set; }
            public int Retries { get; set; }
            public IEnumerable<EvleviaMessage> Messages { get; set; }
            public MailMessage Mail { get; set; }
        }

        /// <summary>
        /// 24 × 60 × 60 × 1000 = 86,400,000 ms, one day, which still fits in the int period that
        /// Timer.Change takes.
        /// </summary>
        private const int MailTimerPeriod = 24 * 60 * 60 * 1000;

        private readonly ILogger _logger;
        private readonly IServiceData _serviceData;
        private readonly MailConfigData _mailConfigData;
        private readonly IMessages _messages;
        private readonly SmtpData _smtpData;
        private Timer _onceADayTimer;
        /// <summary>
        /// ms1, ms2 and ms3 hold the warning, error and success icon streams of the latest mail
        /// that needed each icon; each SendMail replaces them.
        /// </summary>
        private MemoryStream ms1;
        private MemoryStream ms2;
        private MemoryStream ms3;
        private byte[] _convertTo;

        /// <summary>
        /// FIFO of mails waiting to be sent; the head is the mail currently in flight or being
        /// retried, and it leaves the queue only when it succeeds or runs out of retries. Guarded
        /// by locking the queue itself.
        /// </summary>
        private readonly Queue<AsyncMailContext> _pendingMails = new Queue<AsyncMailContext>();

        [ImportingConstructor]
        public MailClient(SmtpData smtpData, ILogger logger, IMessages messages, MailConfigData mailConfigData, IServiceData serviceData)
        {
            _smtpData = smtpData;
            _logger = logger;
            _mailConfigData = mailConfigData;
            _serviceData = serviceData;
            _messages = messages;
        }

        private void SendMail(IEnumerable<EvleviaMessage> evleviaMessages)
        {
            // An empty list sends nothing; the Count() check also stops First() below from
            // throwing.
            if (evleviaMessages == null || evleviaMessages.Count() == 0)
            {
                return;
            }
            // Recipients are chosen by the ApplicationId of the first message only, so callers
            // pass messages from one application at a time.
            AppMailSettings appMailSettings = _mailConfigData.AppMailSettings
                            .Find(s => s.ApplicationId.CompareTo(evleviaMessages.First().ApplicationId) == 0);
            // Without recipients or complete SMTP credentials the method returns quietly; the
            // messages keep their SendMailState, so a daily digest would pick them up again on the
            // next run.
            if (appMailSettings == null || appMailSettings.RecipientMails == null ||
                appMailSettings.RecipientMails.Count == 0 || _smtpData == null ||
                string.IsNullOrEmpty(_smtpData.Hostname) || string.IsNullOrEmpty(_smtpData.Login) ||
                string.IsNullOrEmpty(_smtpData.Password))
            {
                return;
            }
            try
            {
                var message = evleviaMessages.First();
                // One message and several messages use different subject and body format strings;
                // both take the application name and the computer name.
                var isSingleMessage = evleviaMessages.Count() == 1;
                var subject = new StringBuilder(GlobalApplicationInfo.ProductName);
                subject.Append(": ");
                var formatMessageKey = isSingleMessage ? MessagesId.MAIL_SUBJECT : MessagesId.MAIL_SUBJECT_MULTIPLE;
                var formatMessageKeyObject = isSingleMessage ? MessagesId.MAIL_SINGLE_MESSAGE_FORMAT : MessagesId.MAIL_MULTIPLE_MESSAGES_FORMAT;
                subject.Append(string.Format(LocalizedMessages.GetMessage(formatMessageKey), message.ApplicationName, ComputerName));
                var plainBody = new StringBuilder();
                var htmlBody = new StringBuilder();
                plainBody.Append(string.Format(LocalizedMessages.GetMessage(formatMessageKeyObject), message.ApplicationName, ComputerName));
                plainBody.AppendLine();
                htmlBody.Append("<style>td {background:rgb(235,235,235);}</style>");
                htmlBody.Append("<b>");
                // The computer name is wrapped in <i> only in the HTML body; the plain body gets
                // it unformatted.
                htmlBody.Append(string.Format(LocalizedMessages.GetMessage(formatMessageKeyObject), message.ApplicationName, "<i>" + ComputerName + "</i>"));
				htmlBody.Append("</b><br/><br/>");
                htmlBody.Append("<table cellspacing=2 cellpadding=10 width=95% ");
                // A single message is shown without a table border; a digest table keeps the
                // default border.
                if (isSingleMessage)
                {
                    htmlBody.Append("border=0 ");
                }
                htmlBody.Append(">");
                var error = false;
                var warning = false;
                var success = false;
                // Each message becomes one plain-text line and one HTML table row. The img cid
                // written here must match a ContentId attached further down: "Warning", "Error" or
                // "Message".
                foreach(var evleviaMessage in evleviaMessages)
                {
                    plainBody.Append(evleviaMessage.Timestamp);
                    plainBody.Append(":\t ");
	                htmlBody.Append("<tr valign=middle><td width=40 align=center>");
                    htmlBody.Append("<img src=cid:");
                    // Error and Critical share the error icon, and any other level that is not
                    // Warning counts as a success. For example, a digest with one Warning and one
                    // Success row sets warning and success, so exactly those two icons are
                    // attached.
                    switch (evleviaMessage.EventSeverityLevel)
                    {
                        case SeverityLevel.Warning:
                            plainBody.Append(LocalizedMessages.GetMessage(MessagesId.WARNING_MESSAGE_TYPE));
                            htmlBody.Append("Warning");
                            warning = true;
                            break;
                        case SeverityLevel.Error:
                        case SeverityLevel.Critical:
                            plainBody.Append(LocalizedMessages.GetMessage(MessagesId.ERROR_MESSAGE_TYPE));
                            htmlBody.Append("Error");
                            error = true;
                            break;
                        default:
                            plainBody.Append(LocalizedMessages.GetMessage(MessagesId.SUCCESSFUL_MESSAGE_TYPE));
                            htmlBody.Append("Message");
                            success = true;
                            break;
                    }
					htmlBody.Append(" width=25 />");
					htmlBody.Append("</td>");
                    htmlBody.Append("<td width=150>");
                    htmlBody.Append(evleviaMessage.Timestamp);
                    plainBody.Append(":\t ");
                    plainBody.Append(evleviaMessage.EventTitle);
                    htmlBody.Append("</td>");
                    htmlBody.Append("<td>");
                    // Title and text are HTML-encoded only in the HTML view; the plain view
                    // carries them as they are.
                    htmlBody.Append(WebUtility.HtmlEncode(evleviaMessage.EventTitle));
                    if (!String.IsNullOrEmpty(evleviaMessage.Message))
                    {
                        plainBody.Append(" - ");
                        plainBody.Append(evleviaMessage.Message);
                        htmlBody.Append(" - ");
                        htmlBody.Append(WebUtility.HtmlEncode(evleviaMessage.Message));
                    }
                    plainBody.AppendLine();
                    htmlBody.Append("</td></tr>");
                }
                htmlBody.Append("</table>");
                // The sender address is the SMTP login, the same account the credentials use.
                var mail = new MailMessage
                               {
                                   From = new MailAddress(_smtpData.Login),
                                   Subject = subject.ToString()
                               };
                // The plain view is added before the HTML view, so under multipart/alternative
                // rules, clients that can render HTML prefer the HTML view.
                var plainTextView = AlternateView.CreateAlternateViewFromString(plainBody.ToString(),
                                                                                 null, 
                                                                                 MediaTypeNames.Text.Plain);

                var htmlView = AlternateView.CreateAlternateViewFromString(htmlBody.ToString(),
                                                                                 null,
                                                                                 MediaTypeNames.Text.Html); 
                var convertor = new ImageConverter();
                // An icon is attached only if some row refers to it, so the flags set in the loop
                // decide which linked resources exist.
                if (warning)
                {
                    _convertTo = (byte[])convertor.ConvertTo(Resources.non_critical_small, typeof(byte[]));
                    ms1 = new MemoryStream(_convertTo);
                    htmlView.LinkedResources.Add(new LinkedResource(ms1, "image/png")
                                                      {
                                                          ContentId = "Warning"
                                                      });
                }
                if (error)
                {
                    ms2 = new MemoryStream((byte[])convertor.ConvertTo(Resources.critical_small, typeof(byte[])));
                    htmlView.LinkedResources.Add(new LinkedResource(ms2, "image/png")
                                                        {
                                                            ContentId = "Error"
                                                        });
                }
                if (success)
                {
                    ms3 = new MemoryStream((byte[])convertor.ConvertTo(Resources.successful_small, typeof(byte[])));
                    htmlView.LinkedResources.Add(new LinkedResource(ms3, "image/png")
                                                        {
                                                            ContentId = "Message"
                                                        });
                }
                mail.AlternateViews.Add(plainTextView);
                mail.AlternateViews.Add(htmlView);
                foreach (var recipient in appMailSettings.RecipientMails)
                {
                    mail.To.Add(recipient);
                }

                _logger.Verbose("SEND MAIL FROM: " + _smtpData.Login);
                mail.To.ToList().ForEach(email => _logger.Verbose("SEND MAIL TO: " + email));
                _logger.Verbose("SEND MAIL SUBJECT: " + subject);
                _logger.Verbose("SEND MAIL BODY:\n================================================================================\n" + plainBody + "================================================================================");
                // Each mail gets its own SmtpClient with SendCompleted wired, so concurrent mails
                // do not share a client.
                var smtpClient = InitializeSmtpClient(_smtpData);
                // Retries = 3 allows three attempts in all; each failure in the completion handler
                // subtracts one, and the mail is dropped at zero.
                var mailContext = new AsyncMailContext { Retries = 3, Messages = evleviaMessages, Mail = mail, SmtpClient = smtpClient };
                lock (_pendingMails)
                {
                    _pendingMails.Enqueue(mailContext);
                    // A count of 1 means the queue was empty and nothing is in flight, so sending
                    // starts here. Otherwise the completion handler of the earlier mail starts
                    // this one when it reaches the head.
                    if (_pendingMails.Count == 1)
                    {
                        try
                        {
                            // If SendAsync throws synchronously, the handler is called directly
                            // with the error, so the retry and dequeue rules still apply. lock is
                            // reentrant on the same thread, so the handler's own lock on the queue
                            // does not block here.
                            smtpClient.SendAsync(mail, mailContext);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            SmtpClientSendCompleted(mailContext.SmtpClient, new AsyncCompletedEventArgs(ex, false, mailContext));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This catches failures while building the mail, such as a malformed address,
                // before anything is queued; the messages stay unsent.
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Decides how one new message is mailed and records the choice in its SendMailState.
        /// Immediately sends only a warning or worse and marks anything lower as None. OnceAday
        /// keeps the frequency, so the noon timer collects the message later.
        /// </summary>
        public void SendMail(EvleviaMessage message)
        {
            var enrolledApplications = _mailConfigData.AppMailSettings.ToList();
            var app =
                _mailConfigData.AppMailSettings.Find(s => s.ApplicationId.CompareTo(message.ApplicationId) == 0);
            // An unknown application or one with alerts switched off marks the message None and
            // returns before _messages.Save().
            if (app == null || !app.SendAlerts)
            {
                message.SendMailState = SendMailFrequency.None;
                return;
            }
            if (app.SendMailFrequency == SendMailFrequency.Immediately)
            {
                if (IsErrorOrWarning(message))
                {
                    message.SendMailState = app.SendMailFrequency;
                    SendMail(new List<EvleviaMessage> { message });
                }
                else
                {
                    message.SendMailState = SendMailFrequency.None;
                }
            }
            else
            {
                message.SendMailState = app.SendMailFrequency;
            }
            _messages.Save();
        }

        private static bool IsErrorOrWarning(EvleviaMessage message)
        {
            // This relies on the enum order of SeverityLevel: any level ordered at or above
            // Warning counts, which includes Error and Critical as handled in SendMail.
            return message.EventSeverityLevel >= SeverityLevel.Warning;
        }

        public void SendTestMail(SmtpData smtpSettings, string subject, string body)
        {
            // An empty password in the form falls back to the stored one through the private
            // getter, so the test can run without re-entering it.
            if (String.IsNullOrEmpty(smtpSettings.Password))
            {
                smtpSettings.Password = Password;
            }
            var sm = InitializeSmtpClient(smtpSettings);
            // The test mail is sent synchronously from the login address to itself, without the
            // queue or retries.
            var mailMessage = new MailMessage(smtpSettings.Login, smtpSettings.Login, subject, body);

            try
            {
                sm.Send(mailMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _messages.AddMessageWithProductNameAsTitle(MessagesId.TEST_MAIL_ERROR, MessagesId.MAIL_SERVER_NOT_AVAILABLE,
                                                           SeverityLevel.Error, SeverityLevel.Success);
                // The return skips the success message below, but finally still disposes the
                // client and the mail.
                return;
            }
            finally
            {
                mailMessage.Dispose();
                sm.Dispose();
            }
            _messages.AddMessageWithProductNameAsTitle(MessagesId.TEST_MAIL_SUCCESS, MessagesId.EMPTY, SeverityLevel.Success,
                                                       SeverityLevel.Success);
        }

        public override void Start()
        {
            // A Timer built from only a callback does not fire until Change gives it a due time,
            // which OnTimeChange does next.
            _onceADayTimer = new Timer(PeriodicallyMailSender);
            OnTimeChange(null, null);
        }

        public override void Stop()
        {
            _logger.Verbose("MailService Stopping");
            _onceADayTimer.Dispose();
            _logger.Verbose("MailService Stopped");
        }

        public void OnTimeChange(object sender, EventArgs e)
        {
            // Computes the delay to the next local noon. At 09:30 the delay is 12:00 − 09:30 =
            // 2:30. At 15:00 it is −3:00 + 24:00 = 21:00. At exactly noon it is zero, so the timer
            // fires at once.
            var ts = new TimeSpan(12, 0, 0);//noon
            var now = DateTime.Now.TimeOfDay;
            var timeToDelay = ts.Subtract(now);
            if (now > ts)
            {
                timeToDelay += new TimeSpan(24, 0, 0);
            }

            _logger.Log(LoggingLevel.Verbose, "MailClient timer due in {0}", timeToDelay.ToString());

            var delay = timeToDelay.TotalMilliseconds;
            // The delay is at most 24 hours, which fits in int milliseconds. The timer then
            // repeats every MailTimerPeriod until it is changed again or disposed.
            _onceADayTimer.Change((int)delay, MailTimerPeriod);
        }

        private void SmtpClientSendCompleted(object sender, AsyncCompletedEventArgs args)
        {
            var mailContext = args.UserState as AsyncMailContext;

            if (mailContext == null)
            {
                _logger.Warning("SmtpClientSendCompleted was called with null or invalid UserState (not an AsyncMailContext)");
                return;
            }

            // On failure the retry count drops. While it is above zero the mail stays at the head,
            // and the Peek below picks the same context again, which resends it.
            if (args.Error != null)
            {
                _logger.Error(string.Format("{0}: {1}", LocalizedMessages.GetUnlocalizedMessage(MessagesId.SMPT_SERVER_NOT_AVAILABLE), args.Error));

                mailContext.Retries -= 1;
                // After the last attempt the mail is dropped and a user-visible error message is
                // added. Its messages are not marked as sent.
                if (mailContext.Retries == 0)
                {
                    lock (_pendingMails)
                    {
                        _pendingMails.Dequeue();
                    }
                    mailContext.Mail.Dispose();
                    mailContext.SmtpClient.Dispose();

                    _messages.AddMessageWithProductNameAsTitle(MessagesId.SMPT_SERVER_NOT_AVAILABLE, MessagesId.MAIL_SERVER_NOT_AVAILABLE,
                                                           SeverityLevel.Error, SeverityLevel.Success);
                }
            }
            else
            {
                lock (_pendingMails)
                {
                    _pendingMails.Dequeue();
                }
                mailContext.Mail.Dispose();
                mailContext.SmtpClient.Dispose();
                // Only a successful send sets the mailed messages to None; the list is the one
                // captured when the mail was built.
                MarkAllMessagesAsSent(mailContext.Messages);
            }

            // The head may be a retry of the same mail or the next queued one. Peek under the lock
            // and send outside it, so a new mail can still be queued while this one starts.
            AsyncMailContext nextMessage = null;
            lock (_pendingMails)
            {
                if (_pendingMails.Count > 0)
                {
                    nextMessage = _pendingMails.Peek();
                }
            }

            if (nextMessage != null)
            {
                try
                {
                    nextMessage.SmtpClient.SendAsync(nextMessage.Mail, nextMessage);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // A synchronous failure recurses into this handler, so each attempt, including
                    // the retries, still counts against Retries.
                    SmtpClientSendCompleted(nextMessage.SmtpClient, new AsyncCompletedEventArgs(ex, false, nextMessage));
                }
            }
        }

        /// <summary>
        /// Builds a client with explicit credentials from the given settings. SendCompleted is
        /// wired here, so every client made for SendMail reports back to the queue handler.
        /// </summary>
        private SmtpClient InitializeSmtpClient(SmtpData smtpData)
        {
            var sm = new SmtpClient
                         {
                             UseDefaultCredentials = false,
                             Credentials = new NetworkCredential(smtpData.Login, smtpData.Password),
                             Host = smtpData.Hostname,
                             Port = smtpData.Port,
                             EnableSsl = smtpData.EnableSsl
                         };

            sm.SendCompleted += SmtpClientSendCompleted;
            return sm;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the noon timer fires; the state argument is unused.
        /// </summary>
        private void PeriodicallyMailSender(object state)
        {
            _logger.Verbose("Periodically sending mail");
            List<AppMailSettings> dailyApps;
            // A settings call changes the list on another thread, so the timer works on a copy.
            lock (_mailConfigData.AppMailSettings)
                dailyApps = _mailConfigData.AppMailSettings.Where(
                    s => s.SendMailFrequency == SendMailFrequency.OnceAday).ToList();
            foreach (var app in dailyApps)
            {
                PeriodicallyMailSender(app);
            }
        }

        private void PeriodicallyMailSender(AppMailSettings app)
        {
            // The pending messages are taken once, so the completion handler marks as sent only
            // the messages that went into the digest, not ones that arrived while it was sent.
            var pendingMessages = _messages.EnumerateMessages().Where(msg => msg.ApplicationId.CompareTo(app.ApplicationId) == 0
                                           && msg.SendMailState == SendMailFrequency.OnceAday).ToList();
            // A digest goes out only if at least one pending message is a warning or worse.
            // Success rows then ride along in the same mail. An all-success batch is marked as
            // sent without any mail.
            if (pendingMessages.Any(IsErrorOrWarning))
            {
                SendMail(pendingMessages);
            }
            else
            {
                MarkAllMessagesAsSent(pendingMessages);
                
            }
        }

        private static void MarkAllMessagesAsSent(IEnumerable<EvleviaMessage> pendingMessages)
        {
            // Only SendMailState changes here; the messages are not saved.
            foreach(EvleviaMessage message in pendingMessages) {
                   message.SendMailState = SendMailFrequency.None;
               }
        }
        
        #region IDispose Overrides
        public void Dispose()
        {
            // The streams released here are only those from the most recent mail that used each
            // icon.
            if (_onceADayTimer != null) _onceADayTimer.Dispose();
			if(ms1 != null)
			{
				ms1.Close();
				ms1.Dispose();
			}
			if(ms2 != null)
			{
				ms2.Close();
				ms2.Dispose();
			}
			if(ms3 != null)
			{
				ms3.Close();
				ms3.Dispose();
			}
			GC.SuppressFinalize(this);
        }
        #endregion
        #region IMailSetting
        public void SetSmtpConfiguration(SmtpData smtpData, string computerName)
        {
            // An empty login clears every SMTP field and the computer name, which turns mailing
            // off, because SendMail returns early without credentials.
            if (string.IsNullOrEmpty(smtpData.Login))
            {
                HostName = null;
                Port = 0;
                Login = null;
                Password = null;
                ServerAuthentication = MailServerAuthentication.None;
                EnableSsl = false;
                ComputerName = null;
            }
            else
            {
                /* Esta línea comprueba que el login sea una dirección de correo completa */
                new MailAddress(smtpData.Login);

                HostName = smtpData.Hostname;
                Port = smtpData.Port;
                Login = smtpData.Login;
                // An empty password keeps the stored one, so the settings can be saved again
                // without retyping it.
                if (!string.IsNullOrEmpty(smtpData.Password))
                {
                    Password = smtpData.Password;
                }
                ServerAuthentication = smtpData.ServerAuthentication;
                EnableSsl = smtpData.EnableSsl;
                ComputerName = computerName;
            }

            // The setters write straight into the shared SmtpData and MailConfigData, so saving
            // the service data persists them.
            _serviceData.Save();
            _logger.SupportInfo(MessagesId.MAIL_SETTINGS_SUCCESS); 
        }

        /// <summary>
        /// HostName, Port, Login, Password, ServerAuthentication and EnableSsl read and write the
        /// shared SmtpData instance. Changes therefore reach InitializeSmtpClient and the checks in
        /// SendMail on the next mail.
        /// </summary>
        public string HostName
        {
            get
            {
                return _smtpData.Hostname;
            }
            set
            {
                _smtpData.Hostname = value;
            }
        }
        public int Port
        {
            get
            {
                return _smtpData.Port;
            }
            set
            {
                _smtpData.Port = value;
            }
        }
        public string Login
        {
            get
            {
                return _smtpData.Login;
            }
            set
            {
                _smtpData.Login = value;
            }
        }
        /// <summary>
        /// The getter is private, so callers of the interface can set the password but cannot read
        /// it back.
        /// </summary>
        public string Password
        {
            private get
            {
                return _smtpData.Password;
            }
            set
            {
                _smtpData.Password = value;
            }
        }
        public MailServerAuthentication ServerAuthentication
        {
            get
            {
                return _smtpData.ServerAuthentication;
            }
            set
            {
                _smtpData.ServerAuthentication = value;
            }
        }
        public bool EnableSsl
        {
            get
            {
                return _smtpData.EnableSsl;
            }
            set
            {
                _smtpData.EnableSsl = value;
            }
        }
        /// <summary>
        /// The computer name is stored in MailConfigData, not in SmtpData, and is used in the
        /// subject and body of each mail.
        /// </summary>
        public string ComputerName
        {
            get
            {
                return _mailConfigData.ComputerName;
            }
            set
            {
                _mailConfigData.ComputerName = value;
            }
        }

        #endregion IMailSetting
        #region IAppMailSettings
        /// <summary>
        /// Replaces an application's mail settings and handles the messages caught mid-change.
        /// Switching alerts off forces the frequency to None first.
        /// </summary>
        public void SetRecipientMailSettingConfiguration(AppMailSettings appMailSettings)
        {
            if (!appMailSettings.SendAlerts)
            {
                appMailSettings.SendMailFrequency = SendMailFrequency.None;
            }
            // Find runs before Add, so found is the earlier entry. Remove matches by reference, so
            // only that entry leaves and the new one stays.
            var found = _mailConfigData.AppMailSettings.Find(s => s.ApplicationId.CompareTo(appMailSettings.ApplicationId) == 0);
            lock (_mailConfigData.AppMailSettings)
                _mailConfigData.AppMailSettings.Add(appMailSettings);

            if (found != null)
            {
                lock (_mailConfigData.AppMailSettings)
                    _mailConfigData.AppMailSettings.Remove(found);
                /*Si granulaba los mensajes y quito todos la suscripcion*/
                if (found.SendMailFrequency.Equals(SendMailFrequency.OnceAday))
                {
                    // When leaving the daily digest for None, every message of the application is
                    // marked as sent, whatever its state.
                    if (appMailSettings.SendMailFrequency.Equals(SendMailFrequency.None))
                    {
                        MarkAllMessagesAsSent(_messages.EnumerateMessages().Where(msg => msg.ApplicationId.Equals(appMailSettings.ApplicationId)));
                    }
                    // When moving from daily to Immediately, the messages still waiting for noon
                    // are sent now as one digest, or marked as sent if none is a warning or worse.
                    if (appMailSettings.SendMailFrequency.Equals(SendMailFrequency.Immediately))
                    {
                        PeriodicallyMailSender(appMailSettings);
                    }
                }
                
            }
            _serviceData.Save();
            _logger.SupportInfo(SupportInfo.AppEmailSettingsSuccess);
        }
        public IEnumerable<AppMailSettings> EnumerateAppMailSettings()
        {
            // Returns the list held by MailConfigData itself, the one that the lock above and the
            // timer guard.
            return _mailConfigData.AppMailSettings;
        }
        #endregion IAppMailSettings
    }
}
