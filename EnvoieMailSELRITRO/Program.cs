/*
 * Reads an XML file named by the first command-line argument and turns it into the Shema.root
 * model. It then sends one HTML email per recepteur element through the SMTP server described by
 * envoyeur. Each recipient's typePj chooses how the body and attachment are built: an HTML file
 * appended to the body, a PDF rendered from HTML, or an existing PDF file attached. A failed send
 * is written to the console, and the loop moves on to the next recipient.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using TheArtOfDev.HtmlRenderer.PdfSharp;

namespace EnvoieMailSELRITRO
{
    public  class Program
    {
        static void Main(string[] args)
        {
            int k = 0;

            // args[0] must be present and point to a readable file, or the program stops here. The
            // file is decoded with the platform's default encoding.
            string xml = File.ReadAllText(args[0], Encoding.Default);

            var serializer = new XmlSerializer(typeof(Shema.root));
            using (TextReader reader = new StringReader(xml))
            {
                Shema.root result = (Shema.root)serializer.Deserialize(reader);

                // Each recepteur becomes its own message, so N recipients produce N separate
                // sends.
                foreach (Shema.Recepteur item in result.recepteur)
                {
                    string from = result.envoyeur.nomCompte;
                    string to = item.mail;
                    MailMessage message = new MailMessage(from, to);
                    message.Subject = item.objet;
                    message.IsBodyHtml = true;

                    // Format HTML
                    if (item.typePj == "html")
                    {
                        // The file at pj is read as HTML and placed after contenu, so both make up
                        // a single body.
                        message.Body = item.contenu + File.ReadAllText(item.pj, Encoding.Default);
                    }

                    // Format PDF
                    if (item.typePj == "htmltopdf")
                    {
                        byte[] bytes = null;
                        using (var memPdf = new MemoryStream())
                        {
                            // The HTML markup held in facture is rendered in memory to an
                            // Executive-size PDF with a zero margin, and no file is written.
                            var pdf = PdfGenerator.GeneratePdf(item.facture, PdfSharp.PageSize.Executive, 0);
                            pdf.Save(memPdf);
                            bytes = memPdf.ToArray();
                        }

                        message.Body = item.contenu;
                        // The bytes go into a new stream because memPdf is disposed when the using
                        // block above ends.
                        message.Attachments.Add(new Attachment(new MemoryStream(bytes), "facture.pdf"));
                    }

                    // If typePj matches none of the three values, no body is set and the message
                    // is sent with only its subject.
                    if (item.typePj == "pdf")
                    {
                        message.Body = item.contenu;

                        byte[] bytes = File.ReadAllBytes(item.pj);
                        message.Attachments.Add(new Attachment(new MemoryStream(bytes), "piecejointe.pdf"));
                    }


                    // The port is kept as a string and converted here, and this conversion sits
                    // outside the try block.
                    var smtpClient = new SmtpClient(result.envoyeur.smtp, Convert.ToInt32(result.envoyeur.port));
                    smtpClient.UseDefaultCredentials = true;
                    // The credentials assigned after UseDefaultCredentials are the ones used: the
                    // sender's account name and pass.
                    smtpClient.Credentials = new NetworkCredential(result.envoyeur.nomCompte, result.envoyeur.pass);
                    smtpClient.EnableSsl = true;
                    try
                    {
                        // Catching the exception here lets the remaining recipients still be sent.
                        smtpClient.Send(message);
                    }
                    catch (Exception ex)
                    {
                        k = k + 1;
                        Console.WriteLine("Exception caught in CreateTestMessage2(): {0}", ex.ToString());
                    }
                }
            }
        }

    }
}
