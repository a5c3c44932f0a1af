/*
 * A Web Forms contact page: clicking btnMensaje runs enviaMensaje, which checks the three inputs
 * in order and builds a plain-text acknowledgment that quotes the visitor's message. It sends that
 * text through EnviaHTMLEmail, first to the visitor and then, only if that send returned, to a
 * fixed team address. EnviaHTMLEmail fills an HTML template read from disk and takes its SMTP host
 * and password from environment variables. On success the fields are cleared and msgbox queues a
 * browser alert; any exception's message is shown in lblError.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Net;
using System.Collections.Specialized;

namespace VelviTia
{
    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.HtmlControls.HtmlInputText txtNombre;
        protected System.Web.UI.HtmlControls.HtmlInputText txtEmail;
        protected System.Web.UI.HtmlControls.HtmlTextArea txtMensaje;
        protected System.Web.UI.WebControls.Button btnMensaje;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        private void enviaMensaje()
        {
            
            // This is set before validation, so every postback through this handler keeps the
            // scroll position, including one that ends with a validation error.
            MaintainScrollPositionOnPostBack = true;
            // Validation stops at the first empty field, so only one error shows at a time; with
            // both name and email empty, only the name message appears.
            if (String.IsNullOrEmpty(txtNombre.Value))
            {
                lblError.Text = "Debe indicar su nombre.";
                return;
            }
            if (String.IsNullOrEmpty(txtEmail.Value))
            {
                lblError.Text = "Debe indicar su email.";
                return;
            }
            if (String.IsNullOrEmpty(txtMensaje.Value))
            {
                lblError.Text = "Debe indicar su mensaje.";
                return;
            }

            // The text uses \n line breaks and is HTML-encoded later in EnviaHTMLEmail, so any
            // markup the visitor typed appears as literal text in the sent mail.
            string free_text = "Estimado(a) "+txtNombre.Value+", hemos recibido su mensaje, en breve un miembro de nuestro equipo se pondrá en contacto con usted.\n";
            free_text = free_text + "\n";

            free_text = free_text + "Mensaje:\n";
            free_text = free_text + txtMensaje.Value;

            try
            {
                // EnviaHTMLEmail either returns true or throws. The team copy is therefore sent
                // only after the visitor's copy succeeds, and an exception from either send skips
                // the field clearing and goes to the catch.
                if (this.EnviaHTMLEmail(txtNombre.Value, txtEmail.Value, "ValvoZo Contacto.", DateTime.Now.ToString(), "ValvoZo Contacto.", free_text))
                  
                {
                    this.EnviaHTMLEmail(txtNombre.Value, "equipo@sitio.example", "ValvoZo Contacto.", DateTime.Now.ToString(), "ValvoZo Contacto.", free_text);
                    txtNombre.Value = "";
                    txtEmail.Value = "";
                    txtMensaje.Value = "";
                    msgbox("Correcto. Mensaje enviado.");
                }
            }
            catch(Exception _error)
            {
                lblError.Text = _error.Message; 
            }
        }
       

        /// <summary>
        /// Sends a plain-text, high-priority message over port 587 with SSL, using the sender
        /// account and the password from SMTP_PASSWORD. Unlike EnviaHTMLEmail, its host is fixed
        /// rather than read from SMTP_HOST.
        /// </summary>
        public void enviar(string para, string asunto, string body)
        {
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress("contacto@sitio.example");
            mail.To.Add(para);
            mail.Subject = asunto;
            mail.Body = body;
            mail.IsBodyHtml = false;
            mail.Priority = MailPriority.High;

           
            SmtpClient client = new SmtpClient("smtp.office365.com");
            client.Credentials = new NetworkCredential("contacto@sitio.example", Environment.GetEnvironmentVariable("SMTP_PASSWORD"));
            client.Port = 587;
            
            client.EnableSsl = true;

            client.Send(mail);
        }


        protected void btnMensaje_Click(object sender, EventArgs e)
        {
            enviaMensaje();
        }

        public void msgbox(string mensaje)
        {
            // The text is placed between single quotes in a call to a client function
            // AlertaGeneral, which the rendered page must define. Because the key "CallMyFunction"
            // is fixed, only one such script can be registered per request.
            string Script = "AlertaGeneral('"+mensaje+"');";
            Page.ClientScript.RegisterStartupScript(GetType(),"CallMyFunction", Script, true);
        }

        public bool EnviaHTMLEmail(string nombre, string para, string asunto, string fechaenvio, string titulo, string contenido)
        {
            string _host = Environment.GetEnvironmentVariable("SMTP_HOST") ?? "smtp.office365.com";
            string _emisor = "contacto@sitio.example";
            int _port = 587;
            string _pass = Environment.GetEnvironmentVariable("SMTP_PASSWORD");
            // The path is resolved against the application root. MailDefinition reads the file in
            // CreateMailMessage and replaces each <%...%> token below with its value.
            string emailTemplateFilePath = Server.MapPath("~/assets/email/EmailText.txt");
            MailDefinition md = new MailDefinition();
            md.BodyFileName = emailTemplateFilePath;

            md.Subject = asunto; //Asunto
            md.From = _emisor;
            md.IsBodyHtml = true;

            ListDictionary replacements = new ListDictionary();
            // Each value is HTML-encoded because the body is sent as HTML.
            replacements.Add("<%receptor%>", HttpUtility.HtmlEncode(nombre));
            replacements.Add("<%fechahora%>", HttpUtility.HtmlEncode(fechaenvio));
            replacements.Add("<%titulo%>", HttpUtility.HtmlEncode(titulo));
            replacements.Add("<%contenido%>", HttpUtility.HtmlEncode(contenido));
           

            // The new Button only fills the owner-control argument that CreateMailMessage
            // requires; it is never added to the page.
            using (MailMessage msg = md.CreateMailMessage(para, replacements, new System.Web.UI.WebControls.Button()))
            using (SmtpClient smtp = new SmtpClient())
            {
                smtp.Credentials = new NetworkCredential(_emisor, _pass);
                smtp.Host = _host;//Direccion del servidor smtp
                smtp.Port = _port;//puerto de comunicación del servidor
                smtp.EnableSsl = true;//para comunicación ssl
                smtp.Send(msg); //envio del correo
            }
            // This returns true whenever Send completes; a failure reaches the caller as an
            // exception, never as false.
            return true;
        }

    }
}
