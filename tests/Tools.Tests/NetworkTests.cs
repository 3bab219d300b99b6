/*
 * Tests the e-mail helpers and PortViewer against local servers. A netDumbster SMTP server records
 * messages for the recipient checks, a hand-written TCP sink that speaks minimal SMTP captures raw
 * message data for the attachment checks, and a listener that never answers keeps a cancelable
 * send pending. Send subscribes to SendCompleted, calls Initialize and then SendMessage, and waits
 * for the event. The settings carry two To addresses in one semicolon-separated string, a
 * non-ASCII subject and body, and two attachment paths, one of which does not exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daldenor.Jalsanor.Tools.Network;
using netDumbster.smtp;
using Xunit;

namespace Daldenor.Jalsanor.Tools.Tests
{
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own server, which
        /// Dispose stops.
        /// </summary>
        private readonly SimpleSmtpServer _smtp = SimpleSmtpServer.Start();
        private readonly string _attachment = Path.Combine(Path.GetTempPath(), "report_" + Guid.NewGuid().ToString("N") + ".txt");

        public void Dispose()
        {
            _smtp.Dispose();
            File.Delete(_attachment);
        }

        /// <summary>
        /// Attachments is built by CreateAttachentsString from the temp file and a path that does
        /// not exist, which the attachment test expects to be skipped.
        /// </summary>
        private EmailSettings Settings(int port) => new EmailSettings
        {
            Host = "localhost",
            Port = port,
            From = "camera@example.org",
            To = "guard@example.org;chief@example.org",
            Cc = "office@example.org",
            Bcc = "audit@example.org",
            Subject = "Тревога",
            Body = "Движение в зоне 3",
            Attachments = EmailSettings.CreateAttachentsString(new[] { _attachment, "/no/such/file.txt" })
        };

        private static AsyncCompletedEventArgs Send(EmailHelper helper, EmailSettings settings)
        {
            var completed = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            // The handler is attached before sending so that a fast completion is not missed; it
            // hands the result to the waiting thread, and a null Error on it means success.
            helper.SendCompleted += (s, e) => { result = e; completed.Set(); };
            helper.Initialize(settings);
            helper.SendMessage();
            // The 20-second limit fails the test instead of hanging it if SendCompleted never
            // fires.
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(20)));
            return result;
        }

        [Fact]
        public void EmailHelperSendsToCcAndBcc()
        {
            var settings = Settings(_smtp.Configuration.Port);
            // With the attachments cleared, the message is not multipart, so netDumbster can
            // receive it.
            settings.Attachments = string.Empty;
            settings.Body = null;
            settings.Password = "p4ss-word";
            // ToString must not reveal the password.
            Assert.DoesNotContain(settings.Password, settings.ToString());

            var result = Send(new EmailHelper(), settings);

            Assert.True(result.Error == null, result.Error?.ToString());
            var mail = _smtp.ReceivedEmail.Single();
            Assert.Equal(new[] { "guard@example.org", "chief@example.org" }, mail.ToAddresses.Select(a => a.Address));
            Assert.Equal("office@example.org", mail.CcAddresses.Single().Address);
            Assert.Equal("audit@example.org", mail.BccAddresses.Single().Address);
            Assert.Equal("camera@example.org", mail.FromAddress.Address);
            // Bcc recipients are delivered but not named in a header.
            Assert.Null(mail.Headers["Bcc"]);
        }

        /// <summary>
        /// Each attachment's content is its own ASCII name, so its base64 form can be searched for
        /// in the captured data.
        /// </summary>
        private static Attachment TextAttachment(string text) => new Attachment(new MemoryStream(Encoding.ASCII.GetBytes(text)), text + ".txt");

        /// <summary>
        /// Under Mono netDumbster drops the session on a multipart message, so the attachments are
        /// read from what a plain SMTP listener receives. Attachments given as objects go with one
        /// message, which disposes them.
        /// </summary>
        [Fact]
        public void EmailHelperAttachesFilesByPath()
        {
            File.WriteAllText(_attachment, "attached text");
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var data = new StringBuilder();
            var sink = Task.Run(() =>
            {
                // Serves three sessions in turn, one per connection: it greets with 220, answers
                // DATA with 354 and collects body lines up to the lone dot, answers every other
                // command and the end of data with 250, and closes on QUIT.
                for (int mail = 0; mail < 3; mail++)
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 sink");
                    for (string line; (line = reader.ReadLine()) != null && line != "QUIT";)
                    {
                        if (line == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            for (string body; (body = reader.ReadLine()) != ".";)
                                data.AppendLine(body);
                        }
                        writer.WriteLine("250 ok");
                    }
                    writer.WriteLine("221 bye");
                }
            });

            var helper = new EmailHelper();
            var settings = Settings(((IPEndPoint)listener.LocalEndpoint).Port);
            // The first message carries the existing file, the custom attachment object and
            // nothing for the missing path.
            helper.CustomAttachmentList.Add(TextAttachment("custom"));
            var result = Send(helper, settings);
            Assert.True(result.Error == null, result.Error?.ToString());

            settings.Attachments = string.Empty;
            // The next two sends carry only the listed attachment, since the file paths are
            // cleared.
            helper.SetAttachments(new List<Attachment> { TextAttachment("listed") });
            foreach (var again in new[] { Send(helper, settings), Send(helper, settings) })
                Assert.True(again.Error == null, again.Error?.ToString());

            // The sink finishes only after its third session, so this wait confirms that all three
            // messages arrived.
            Assert.True(sink.Wait(TimeSpan.FromSeconds(10)));
            listener.Stop();
            Assert.Contains("filename=" + Path.GetFileName(_attachment), data.ToString());
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), data.ToString());
            // The missing file's name never appears in any message.
            Assert.DoesNotContain("file.txt", data.ToString());
            foreach (var text in new[] { "custom", "listed" })
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes(text)), data.ToString());
        }

        [Fact]
        public void InvalidSettingsAreNotSent()
        {
            var helper = new EmailHelper();
            bool completed = false;
            helper.SendCompleted += (s, e) => completed = true;
            var settings = Settings(_smtp.Configuration.Port);
            // An unparsable address, and then port 0, each stop the send before it starts:
            // SendCompleted never fires and the server receives nothing.
            settings.To = "not an address";
            helper.Initialize(settings);
            helper.SendMessage();

            settings = Settings(0);
            helper.Initialize(settings);
            helper.SendMessage();

            // Half a second gives any stray completion time to show up before the check.
            Thread.Sleep(500);
            Assert.False(completed);
            Assert.Equal(0, _smtp.ReceivedEmailCount);
        }

        [Fact]
        public void CancelableEmailHelperKeepsOneSendAndCancels()
        {
            // A server that accepts and never answers keeps the send in flight.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var helper = new CancelableEmailHelper();
            helper.Initialize(Settings(((IPEndPoint)silent.LocalEndpoint).Port));

            // The first send connects and stays in flight, because the silent server never sends a
            // greeting.
            helper.SendMessage();
            var first = silent.AcceptTcpClientAsync();
            Assert.True(first.Wait(TimeSpan.FromSeconds(10)));
            // A second SendMessage while one is pending is dropped, so no new connection arrives.
            helper.SendMessage();
            Thread.Sleep(500);
            Assert.False(silent.Pending());

            // After the cancel, a new send is accepted and opens a second connection.
            helper.CancelSendEMail();
            helper.SendMessage();
            var second = silent.AcceptTcpClientAsync();
            Assert.True(second.Wait(TimeSpan.FromSeconds(10)));

            // xunit waits for the senders' async operations, which end when their connections close.
            first.Result.Close();
            second.Result.Close();
            silent.Stop();
        }

        [Fact]
        public void PortViewerFindsThisProcessListener()
        {
            // The listener binds to all addresses on a port the system chooses.
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // TryGetPortOwner reports this process as the owner of the listening port.
                Assert.True(PortViewer.TryGetPortOwner(port, out int pid));
                Assert.Equal(Process.GetCurrentProcess().Id, pid);
            }
            finally
            {
                listener.Stop();
            }

            // After Stop nobody owns the port, so the call returns false and sets the id to -1.
            Assert.False(PortViewer.TryGetPortOwner(port, out int none));
            Assert.Equal(-1, none);
        }
    }
}
