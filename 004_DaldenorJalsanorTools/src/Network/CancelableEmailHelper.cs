/*
 * Sends e-mail through the base sender while holding the SmtpClient of the pending send, so that
 * send can be cancelled and a second send is refused until the first one ends. On completion the
 * handler removes itself and disposes the client if it is still the held one. It then forwards the
 * result through InvokeSendCompleted.
 */
using System.Net.Mail;

namespace Daldenor.Jalsanor.Tools.Network
{
    public sealed class CancelableEmailHelper : EMailSender
    {
        private SmtpClient _client = null;

        /// <summary>
        /// A held client means a send is still pending, so SendMessage rejects the new message.
        /// </summary>
        protected override bool IsValid => _client == null && base.IsValid;

        protected override void OnSmtpSendReady(SmtpClient client, MailMessage message)
        {
            _client = client;
            SendCompletedEventHandler onSendCompleted = null;
            onSendCompleted = (sender, args) =>
                                    {
                                        var cli = sender as SmtpClient;
                                        if (cli != null)
                                        {
                                            client.SendCompleted -= onSendCompleted;
                                            // After CancelSendEMail the field is already null, so
                                            // a late completion skips disposal here.
                                            if (cli == _client)
                                                ClearSettings();
                                        }

                                        InvokeSendCompleted(args, message);
                                    };
            client.SendCompleted += onSendCompleted;
        }

        public void CancelSendEMail()
        {
            _client?.SendAsyncCancel();
            ClearSettings();
        }

        private void ClearSettings()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}
