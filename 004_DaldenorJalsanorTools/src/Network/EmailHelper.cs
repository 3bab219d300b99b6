/*
 * Sends e-mail through the base sender and disposes each SmtpClient once its send completes, then
 * forwards the result through InvokeSendCompleted. The handler unsubscribes itself before
 * disposing, so it does not stay attached to the client.
 */
using System.Net.Mail;

namespace Daldenor.Jalsanor.Tools.Network
{
    public sealed class EmailHelper : EMailSender
    {
        public string SendersString => GetSendersString(To, Cc);

        public static string GetSendersString(string mainSender, string copyTo)
        {
            return mainSender + (string.IsNullOrWhiteSpace(copyTo) ? string.Empty : ", " + copyTo);
        }

        protected override void OnSmtpSendReady(SmtpClient client, MailMessage message)
        {
            SendCompletedEventHandler onSendCompleted = null;
            onSendCompleted = (sender, args) =>
                                    {
                                        var cli = sender as SmtpClient;
                                        if (cli != null)
                                        {
                                            client.SendCompleted -= onSendCompleted;
                                            cli.Dispose();
                                        }

                                        InvokeSendCompleted(args, message);
                                    };
            client.SendCompleted += onSendCompleted;
        }
    }
}
