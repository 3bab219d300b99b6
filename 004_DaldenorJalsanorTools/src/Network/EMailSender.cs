/*
 * Builds one SMTP message from string settings and sends it asynchronously. Initialize copies an
 * EmailSettings, and the Set methods change single parts. SendMessage checks IsValid, creates the
 * SmtpClient and MailMessage, lets OnSmtpSendReady attach completion handling, then calls
 * SendAsync. InvokeSendCompleted raises SendCompleted and disposes the message with its
 * attachments and alternate views. Attachments come from the ';'-separated path string or from an
 * explicit list, with CustomAttachmentList added on top.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using NLog;
using Daldenor.Jalsanor.Tools.ExtensionMethods;

namespace Daldenor.Jalsanor.Tools.Network
{
	public abstract class EMailSender
	{
        /// <summary>
        /// Separates the attachment paths and also the mail addresses in the settings strings.
        /// </summary>
        public const char AttachmentSeparator = ';';

        /// <summary>
        /// Used only while AttachmentPaths is blank, and each SetAttachments call replaces it.
        /// </summary>
        private List<Attachment> _explicitAttachments = new List<Attachment>();

        /// <summary>
        /// A public field that callers can fill before SendMessage.
        /// </summary>
        public List<Attachment> CustomAttachmentList = new List<Attachment>();
        protected static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every path gets the generic binary content type.
        /// </summary>
        private string GetContentType(string contentPath)
        {
            return "application/octet-stream";
        }

        /// <summary>
        /// Переводит строку из списка адресов в список объектов  MailAddress
        /// </summary>
        /// <param name="addresses">Строка, в которой адреса написаны через ';'</param>
        /// <returns>Список объектов MailAddress</returns>
        private static IEnumerable<MailAddress> ParseMailAddresses(string addresses)
        {
            var list = new List<MailAddress>();
            if (string.IsNullOrWhiteSpace(addresses)) return list;
            var mailAddresses = addresses.Split(AttachmentSeparator);
            foreach (var address in mailAddresses)
            {
                try
                {
                    var mailAddress = new MailAddress(address);
                    list.Add(mailAddress);
                }
                catch (Exception e)
                {
                    Log.WarnException("Ошибка в адресе электронной почты",e);
                }
            }
            return list;    
        }

        #region ToMailAddresses
        /// <summary>
        /// A non-blank AttachmentPaths takes precedence and the explicit list is then ignored.
        /// Paths that are blank or name no existing file are skipped without a log entry. Each read
        /// creates new Attachment objects.
        /// </summary>
        protected IEnumerable<Attachment> AttachmentList
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(AttachmentPaths))
                {
                    var list = new List<Attachment>();
                    if (AttachmentPaths == null)
                        return list;
                    list.AddRange(AttachmentPaths.Split(AttachmentSeparator)
                              .Where(attachment => !string.IsNullOrWhiteSpace(attachment) && File.Exists(attachment))
                              .Select(attachment => new Attachment(attachment, GetContentType(attachment))));
                    return list;
                }
                // The explicit list goes with the next message alone, which disposes it.
                return _explicitAttachments;
            }
        }

        protected IEnumerable<MailAddress> ToMailAddresses
        {
            get { return ParseMailAddresses(To); }
        }

        protected IEnumerable<MailAddress> BccMailAddresses
        {
            get { return ParseMailAddresses(Bcc); } 
        }

        protected IEnumerable<MailAddress> CcMailAddresses
        {
            get { return ParseMailAddresses(Cc); }
        }


        /// <summary>
        /// Only the first valid address in From is used, and any further ones are ignored.
        /// </summary>
        protected MailAddress FromMailAddress
        {
            get { return ParseMailAddresses(From).FirstOrDefault(); }
        }

        /// <summary>
        /// Проверка данных на корректность и наличие необходимых данных для создания письма
        /// </summary>
        /// <returns>
        /// <b>True</b> данные корректны и есть. Письмо может быть отправлено.
        /// <b>False</b> - данные отсутствуют или не корректны. Письмо не может быть отправлено.
        /// </returns>
        protected virtual bool IsValid
        {
            // Requires a host, a port from 1 to 65535, at least one parsable To address and a
            // parsable From, while Cc and Bcc are optional. The address strings are parsed again
            // on each read, so parse warnings are logged each time.
            get 
            {
                if (string.IsNullOrWhiteSpace(Host))
                    return false;
                if (Port is <= 0 or >= 65536)
                    return false;
                if (!ToMailAddresses.GetEnumerator().MoveNext())
                    return false;
                if (FromMailAddress == null)
                    return false;
                return true;
            }
        }

        protected bool IsBodyHtml
        {
            // The match is case-insensitive and ignores trailing whitespace. A null Body is plain
            // text.
            get { return Body?.TrimEnd().EndsWith("</html>", true, null) ?? false;}
        }
        protected string PrepareBody()
        {
            return Body ?? string.Empty;
        }

        protected bool IsLoginSet { get { return !string.IsNullOrWhiteSpace(Login); } }

        #endregion

        #region Работа с сообщениями

        public event SendCompletedEventHandler SendCompleted;
        /// <summary>
        /// Subscribers run before the message is disposed. Disposing the attachments closes their
        /// content streams. msg is null when SendMessage failed before building it.
        /// </summary>
        protected void InvokeSendCompleted(AsyncCompletedEventArgs e, MailMessage msg)
        {
            SendCompleted?.Invoke(this, e);
            if (msg != null)
            {
                msg.Attachments.ToListSafe().ForEach(x => x.Dispose());
                msg.AlternateViews.ToListSafe().ForEach(x => x.Dispose());

                msg.Attachments?.Clear();
                msg.AlternateViews?.Clear();
                msg.Dispose();
            }
            if (e.Error == null)
                Log.Info("email успешно выслан");
            else
                Log.ErrorException("Во время отправки email'а произошла ошибка", e.Error);
        }

        #endregion
        public bool EnableSsl { get; private set; }

        #region Свойства сообщения

        public string Host { get; private set; }

        public int Port { get; private set; }

        public string To { get; private set; }

        public string Bcc { get; private set; }

        public string Cc { get; private set; }

        public string From { get; private set; }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public string Body { get; private set; }

        public string Subject { get; private set; }

		public void SetSubject(string subject)
		{
			Subject = subject;
		}

        public string AttachmentPaths { get; private set; }

        #endregion

        /// <summary>
        /// Инициализация всех стандартных свойств строками из EmailSettings
        /// Метод должен вызываться до выполнения InitLogon()
        /// </summary>
        /// <param name="element">Экземпляр настроек объекта EmailSettings</param>
        public void Initialize(EmailSettings element)
        {
            // Values are stored even when invalid, because the check below only logs and
            // SendMessage checks again.
            EnableSsl = element.EnableSsl;
            Host = element.Host;
            Port = element.Port;
            To = element.To;
            From = element.From;
            Bcc = element.Bcc;
            Cc = element.Cc;
            Subject = element.Subject;
            Login = element.Login;
            Password = element.Password;
            Body = element.Body;
            AttachmentPaths = element.Attachments;
            if (!IsValid)
                Log.Error("Неверная конфигурация EmailSettings");
        }

        public void SetAttachments(string attachments)
        {
            // Switches to path-based attachments by dropping any explicit list.
            _explicitAttachments = new List<Attachment>();
            AttachmentPaths = attachments;
        }

        public void SetAttachments(List<Attachment> attachments)
        {
            // Blanking the path string is what makes AttachmentList return the explicit list.
            AttachmentPaths = string.Empty;
            _explicitAttachments = attachments;
        }

        public void SetBody(string body)
        {
            Body = body;
        }

        /// <summary>
        /// Метод отправляет письмо выбранному адресату с определенными параметрами.
        /// </summary>
        public void SendMessage()
        {
            if (!IsValid)
            {
                Log.Error("Ошибка в параметра email. Cообщение не может быть отправлено.");
                return;
            }
            MailMessage mMessage = null;
            try
            {
                Log.Info("Начало выполненния команды посылки email.");
                // Without a login, the default network credentials of the process are sent.
                var smtpClient = new SmtpClient
                                 {
                                     Host = Host,
                                     Port = Port,
                                     Credentials =  IsLoginSet ? new NetworkCredential(Login, Password) : CredentialCache.DefaultNetworkCredentials,
                                     EnableSsl = EnableSsl
                                 };
                mMessage = CreateMailMessage();
                // Called before SendAsync, so a handler attached by a subclass cannot miss the
                // completion.
                OnSmtpSendReady(smtpClient, mMessage);
                smtpClient.SendAsync(mMessage, null);
                Log.Info("email выслан, ждем ответа");
            }
            catch (Exception ex)
            {
                // A failure during setup or in SendAsync reaches subscribers as a cancelled
                // completion carrying the exception.
                InvokeSendCompleted(new AsyncCompletedEventArgs(ex, true, null), mMessage);
                Log.ErrorException("Ошибка отправки сообщения по e-mail", ex);
            }
        }

        /// <summary>
        /// The base hook attaches nothing, so with it SendCompleted is raised only for failures
        /// caught in SendMessage.
        /// </summary>
        protected virtual void OnSmtpSendReady(SmtpClient client, MailMessage message)
        {
        }

        private MailMessage CreateMailMessage()
        {
            var mailMessage = new MailMessage();
            foreach (var mailAddress in ToMailAddresses)
                mailMessage.To.Add(mailAddress);
            foreach (var mailAddress in BccMailAddresses)
                mailMessage.Bcc.Add(mailAddress);
            foreach (var mailAddress in CcMailAddresses)
                mailMessage.CC.Add(mailAddress);
            mailMessage.Subject = Subject ?? string.Empty;
            // PrepareBody turns a null Body into an empty string.
            mailMessage.Body = Body?? PrepareBody();
            mailMessage.IsBodyHtml = IsBodyHtml;
            foreach (var attachment in AttachmentList)
                mailMessage.Attachments.Add(attachment);
            // CustomAttachmentList is added on top of the configured attachments and is disposed
            // with the message, so both lists are handed to this message alone.
            foreach (var attachment in CustomAttachmentList)
                mailMessage.Attachments.Add(attachment);
            _explicitAttachments = new List<Attachment>();
            CustomAttachmentList = new List<Attachment>();
            mailMessage.From = FromMailAddress;
            mailMessage.Sender = FromMailAddress;
            return mailMessage;
        }
    }
}
