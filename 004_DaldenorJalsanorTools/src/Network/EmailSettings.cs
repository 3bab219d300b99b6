/*
 * Holds the settings that EMailSender.Initialize copies. Every text field starts empty and Port
 * starts at 0, which IsValid rejects until it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldenor.Jalsanor.Tools.Network
{
    public class EmailSettings
    {
        public string Host = string.Empty;
        public int Port;
        public string To=string.Empty;
        public string Bcc = string.Empty;
        public string Cc = string.Empty;
        public string From = string.Empty;
        public string Login = string.Empty;
        public string Password = string.Empty;
        public bool EnableSsl;
        public string Body = string.Empty;
        public string Subject = string.Empty;
        public string Attachments = string.Empty;

        public static string CreateAttachentsString(IEnumerable<string> files)
        {
            // Null or empty input gives an empty string, while ["a.txt", "b.txt"] gives
            // "a.txt;b.txt".
            var attachments = files?.ToArray() ?? Array.Empty<string>();
            return !attachments.Any() 
                ? string.Empty 
                : string.Join(EMailSender.AttachmentSeparator.ToString(), attachments);
        }

        public override string ToString()
        {
            // The password is always written as asterisks, and the other fields appear as stored.
            return $"Server {Host}:{Port},Login {Login} Password ***,  Email from {From} to {To}, Subject {Subject}";
        }
    }
}
