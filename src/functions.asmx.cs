/*
 * A script-callable web service whose FuncionContacto builds the same plain-text acknowledgment as
 * the contact page from a client-supplied name, email and message. It sends that text with enviar,
 * first to the given email and then to a fixed team address. The JSON reply is a one-element array
 * holding either a success text or "Error: " plus the exception message. A client therefore has to
 * check the text's prefix rather than rely on an HTTP error status.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;

namespace VelviTia
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class functions : System.Web.Services.WebService
    {

        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public Array FuncionContacto(string nombre, string email, string mensaje)
        {

            // If the first enviar throws, the team copy is not sent, and either way the array ends
            // up with exactly one entry.
            ArrayList data = new ArrayList();
            try
            {
                string asunto = "ValvoZo Contacto.";
                string free_text = "Estimado(a) " + nombre + ", hemos recibido su mensaje, en breve un miembro de nuestro equipo se pondrá en contacto con usted.\n";
                free_text = free_text + "\n";

                free_text = free_text + "Mensaje:\n";
                free_text = free_text + mensaje;
                enviar(email, asunto, free_text);
                enviar("equipo@sitio.example", asunto, free_text);
                data.Add("Correcto: Mensaje enviado.");

               

            }
            catch(Exception _error)
            {
                string _mensajeerror = "Error: " + _error.Message;
                data.Add(_mensajeerror);

            }
            
            return data.ToArray();
        }

        public void enviar(string para, string asunto, string body)
        {
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress("contacto@sitio.example");
            mail.To.Add(para);
            mail.Subject = asunto;
            mail.Body = body;
            mail.IsBodyHtml = false;
            mail.Priority = MailPriority.High;

            // The using blocks dispose the message and client after Send, even when it throws. The
            // host is taken from SMTP_HOST when that variable is set, otherwise from the fixed
            // fallback.
            using (mail)
            using (SmtpClient client = new SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "smtp.office365.com"))
            {
                client.Credentials = new NetworkCredential("contacto@sitio.example", Environment.GetEnvironmentVariable("SMTP_PASSWORD"));
                client.Port = 587;

                client.EnableSsl = true;
                client.Send(mail);
            }
        }
    }
}
