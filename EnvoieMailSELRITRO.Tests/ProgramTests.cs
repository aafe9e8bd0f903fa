/*
 * Starts a loopback SMTP server with a self-signed certificate, then runs the mailer's entry point
 * against an XML file that lists one sender and three recipients. The recipients cover an HTML
 * body, HTML converted to PDF and a PDF attachment, and the first test inspects the messages the
 * server stored. The second test points the mailer at a port where nothing listens and counts the
 * error lines printed to the console. Both tests share one temp folder.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using PdfSharp.Pdf.IO;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Messages are keyed by subject, and a later message with the same subject overwrites an
    /// earlier one. A message that arrives without TLS is dropped, so looking it up in the test
    /// throws KeyNotFoundException.
    /// </summary>
    class Store : MessageStore
    {
        public readonly ConcurrentDictionary<string, MimeMessage> Mails = new();

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken token)
        {
            var mail = MimeMessage.Load(new MemoryStream(buffer.ToArray()));
            if (context.Pipe.IsSecure) Mails[mail.Subject] = mail;
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    /// <summary>
    /// Binding to port 0 lets the OS choose an unused port. The listener is stopped so the caller
    /// can reuse that number.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static readonly string Dir = Directory.CreateTempSubdirectory().FullName;

    static void Run(int port)
    {
        File.WriteAllText(Path.Combine(Dir, "pj.html"), "<p>Votre facture</p>");
        File.WriteAllBytes(Path.Combine(Dir, "pj.pdf"), new byte[] { 37, 80, 68, 70, 1, 2, 3 });
        // The objet and typePj elements both carry the type, so each stored mail can be found by
        // its subject. The facture markup is entity-escaped, so it reaches the program as element
        // text rather than as child nodes.
        string Recepteur(string type, string pj) =>
            $"<recepteur><mail>client@example.com</mail><objet>{type}</objet><contenu>Bonjour</contenu>" +
            $"<facture>&lt;h1&gt;Facture 42&lt;/h1&gt;</facture><pj>{Path.Combine(Dir, pj)}</pj><typePj>{type}</typePj></recepteur>";
        var xml = Path.Combine(Dir, "mails.xml");
        File.WriteAllText(xml, $"<root><envoyeur><smtp>127.0.0.1</smtp><port>{port}</port><nomCompte>selritro@example.com</nomCompte>" +
            $"<pass>secret</pass></envoyeur>{Recepteur("html", "pj.html")}{Recepteur("htmltopdf", "")}{Recepteur("pdf", "pj.pdf")}</root>");
        typeof(EnvoieMailSELRITRO.Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { xml } });
    }

    [Fact]
    public void SendsOneMailPerRecepteur()
    {
        var store = new Store();
        var port = FreePort();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(store);
        using var cert = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        // The callback is process-wide. It accepts the server only when the certificate hash
        // matches the test certificate.
        ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => c.GetCertHashString() == cert.GetCertHashString();
        var options = new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(cert)).Build();
        using var stop = new CancellationTokenSource();
        // The server task is discarded and keeps running until stop is cancelled.
        _ = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);

        Run(port);

        // The HTML mail body is the contenu text followed by the contents of pj.html.
        Assert.Equal("Bonjour<p>Votre facture</p>", store.Mails["html"].HtmlBody.TrimEnd());
        // Single throws unless the mail carries exactly one MimePart attachment. DecodeTo removes
        // the transfer encoding, so the returned bytes are the raw file.
        byte[] Attached(string objet, string name)
        {
            var part = store.Mails[objet].Attachments.OfType<MimePart>().Single();
            Assert.Equal(name, part.FileName);
            var bytes = new MemoryStream();
            part.Content.DecodeTo(bytes);
            return bytes.ToArray();
        }
        var pdf = PdfReader.Open(new MemoryStream(Attached("htmltopdf", "facture.pdf")), PdfDocumentOpenMode.Import);
        Assert.Equal(540, pdf.Pages[0].Width.Point);
        // The attached PDF must match the source file byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, "pj.pdf")), Attached("pdf", "piecejointe.pdf"));
        stop.Cancel();
    }

    [Fact]
    public void ReportsEachFailedSendAndGoesOn()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { Run(FreePort()); }
        finally { Console.SetOut(console); }

        // Splitting on the marker and subtracting one counts its occurrences. Three failures show
        // that the program reports each failed recipient and goes on to the next.
        Assert.Equal(3, output.ToString().Split("Exception caught in CreateTestMessage2(): ").Length - 1);
    }
}
