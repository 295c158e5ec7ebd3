using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SiteSylaVex.Tests
{
    /// <summary>
    /// Runs against the site as ./test.sh starts it (./start.sh --no-smtp); each test starts the SMTP
    /// stand-ins it needs on the controller's own ports, 25 and 587.
    /// </summary>
    public class ContactPageTests
    {
        /// <summary>
        /// One client is shared by every test, and relative paths such as "Index/Index" resolve
        /// against this base address.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(2) };
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        sealed class SmtpStandIn : IDisposable
        {
            readonly string folder = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));
            readonly Process process;

            public SmtpStandIn(int port)
            {
                process = Process.Start("/usr/bin/python3", new[] { Path.Combine(Root, "stubs", "smtp_server.py"), port.ToString(), folder,
                    Path.Combine(Root, "run", "cert.pem"), Path.Combine(Root, "run", "key.pem") });
                // Polls until the stub accepts a connection, for 101 attempts with 100 ms pauses
                // between them (about 10 seconds); after that the exception filter is false and
                // the SocketException fails the test.
                for (var i = 0; ; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) return; }
                    catch (SocketException) when (i < 100) { Thread.Sleep(100); }
                }
            }

            /// <summary>
            /// Mail is read from the "new" subfolder; until the stub creates it, this returns an
            /// empty array, so Assert.Empty holds before any send.
            /// </summary>
            public string[] Messages => Directory.Exists(Path.Combine(folder, "new"))
                ? Array.ConvertAll(Directory.GetFiles(Path.Combine(folder, "new")), File.ReadAllText) : new string[0];

            /// <summary>
            /// Waiting for exit after Kill frees the port before a later test binds the same one.
            /// </summary>
            public void Dispose() { process.Kill(); process.WaitForExit(); }
        }

        static string Post(string nome, string email)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> {
                { "nome", nome }, { "telefone", "11 5555-0000" }, { "email", email }, { "assunto", "Matricula 2027" }, { "msg", "Ola" } });
            // The status code is not checked; the body is HTML-decoded so assertions can use
            // literal characters such as é and quotes.
            var response = Http.PostAsync("Index/Index", form).Result;
            return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ContactFormIsShown()
        {
            foreach (var path in new[] { "", "Index/Index" })
            {
                var page = Http.GetStringAsync(path).Result;
                foreach (var field in new[] { "nome", "telefone", "email", "assunto", "msg" })
                    Assert.Contains("name=\"" + field + "\"", page);
            }
        }

        [Fact]
        public void InvalidPostRedisplaysFormWithMessagesAndMailsNothing()
        {
            using (var local = new SmtpStandIn(25))
            {
                // An empty name and a malformed address must both fail validation, and the bad
                // address must be echoed back.
                var page = Post("", "not-an-address");
                Assert.Contains("* é obrigatório.", page);
                Assert.Contains("The email field is not a valid e-mail address.", page);
                Assert.Contains("value=\"not-an-address\"", page);
                Assert.Contains("modelInvalid", page);
                Assert.Empty(local.Messages);
            }
        }

        [Fact]
        public void ValidPostMailsTheContactAndShowsSuccessEachTime()
        {
            using (var local = new SmtpStandIn(25))
            {
                // The send methods are not actions: a request for one is not found and mails nothing.
                Assert.Equal(HttpStatusCode.NotFound, Http.GetAsync("Index/sendMailSuccess?nome=Ana").Result.StatusCode);
                // A second send in the same session fails if the Success view leaves TempData unread.
                for (var sent = 1; sent <= 2; sent++)
                {
                    // The ampersand checks that the name is HTML-encoded in the mail body, which
                    // expects "&amp;".
                    var page = Post("Ana & Bia", "ana@mail.example");
                    Assert.Contains("E-mail enviado com sucesso.", page);
                    Assert.Contains("Matricula 2027", page);
                    // The count grows by exactly one per post: 1 after the first, 2 after the
                    // second.
                    Assert.Equal(sent, local.Messages.Length);
                }
                var mail = local.Messages[0];
                Assert.Contains("From: \"Escola Exemplo\" <contact@school.example>", mail);
                Assert.Contains("To: owner@mail.example", mail);
                Assert.Contains("Cc: backup@school.example, backup.school@mail.example", mail);
                Assert.Contains("Subject: Contato via Site", mail);
                Assert.Contains("<strong>Nome: </strong>Ana &amp; Bia", mail);
            }
        }

        [Fact]
        public void FailedSendIsReportedToSupportAndShowsError()
        {
            // Only port 587 listens, so the main send fails and the failure report is the single
            // message captured here.
            using (var report = new SmtpStandIn(587))
            {
                Assert.Equal(HttpStatusCode.NotFound, Http.GetAsync("Index/sendMailError?erroRetorno=fake").Result.StatusCode);
                Assert.Contains("Ocorreu um erro ao enviar sua mensagem.", Post("Ana", "ana@mail.example"));
                var mail = Assert.Single(report.Messages);
                Assert.Contains("To: developer@mail.example", mail);
                Assert.Contains("Cc: support.school@mail.example", mail);
                Assert.Contains("Subject: Erro no Envio de E-mail", mail);
                Assert.Contains("<strong>Nome: </strong>Ana<br />", mail);
                Assert.Contains("System.Net.Mail.SmtpException", mail);
            }
        }

        [Fact]
        public void BothServersDownStillShowsErrorEachTime()
        {
            // A second failure in the same session throws if the Error view leaves TempData unread.
            for (var i = 0; i < 2; i++)
                Assert.Contains("Ocorreu um erro ao enviar sua mensagem.", Post("Ana", "ana@mail.example"));
        }
    }
}
