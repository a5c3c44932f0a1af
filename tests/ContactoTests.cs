/*
 * Tests drive a running site over HTTP, either by posting the page's form or by calling its JSON
 * service, and then read the mail drop folder to see what was sent. Each test puts a fresh GUID
 * marker into its inputs so that Correos picks out only that test's messages from the shared
 * folder. CorreoYCopia then expects exactly two of them: one to the marker-built visitor address
 * and one to the team.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace VelviTia.Tests
{
    // Pruebas por HTTP contra el sitio que sirve ./run.sh (http://localhost:8080/, correo en mail/new).
    public class ContactoTests
    {
        static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://localhost:8080/") };
        /// <summary>
        /// The path climbs four levels from the test output directory, so it depends on the build
        /// output layout under the test project.
        /// </summary>
        static readonly string buzon = Path.Combine(AppContext.BaseDirectory, "../../../../mail/new");

        // Los correos guardados que contienen la marca: destinatario y texto (cabeceras y cuerpo decodificado).
        static List<(string para, string texto)> Correos(string marca)
        {
            var correos = new List<(string, string)>();
            // A missing folder yields an empty list, so the "no mail sent" assertions also pass
            // when the folder does not exist.
            foreach (var archivo in Directory.Exists(buzon) ? Directory.GetFiles(buzon) : new string[0])
            {
                // Headers end at the first blank line, with LF line endings expected, so partes[1]
                // holds the body.
                var partes = File.ReadAllText(archivo).Split("\n\n", 2);
                // If "base64" appears anywhere in the headers, the whole body is decoded as
                // base64; otherwise it is kept as is.
                var cuerpo = partes[0].Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(partes[1])) : partes[1];
                if (cuerpo.Contains(marca))
                    correos.Add((Regex.Match(partes[0], @"X-RcptTo: (\S+)").Groups[1].Value, partes[0] + "\n\n" + cuerpo));
            }
            return correos;
        }

        // El correo a quien escribe, del tipo dado, y su copia al equipo: devuelve el primero.
        static string CorreoYCopia(string marca, string tipo)
        {
            var correos = Correos(marca);
            Assert.Equal(2, correos.Count);
            Assert.Single(correos, c => c.para == "equipo@sitio.example");
            var texto = Assert.Single(correos, c => c.para == marca + "@cliente.example").texto;
            Assert.Contains("Content-Type: " + tipo, texto);
            return texto;
        }

        static async Task<string> EnviaFormulario(string nombre, string email, string mensaje)
        {
            // Scrapes the page's hidden inputs so the postback carries them. The regex only
            // matches attributes in the order type, name, id, value.
            var campos = Regex.Matches(await http.GetStringAsync(""), "type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            campos["txtNombre"] = nombre;
            campos["txtEmail"] = email;
            campos["txtMensaje"] = mensaje;
            // The button's name and value tell the page which submit handler to run.
            campos["btnMensaje"] = "Enviar";
            var respuesta = await http.PostAsync("Default.aspx", new FormUrlEncodedContent(campos));
            return await respuesta.Content.ReadAsStringAsync();
        }

        static async Task<string[]> LlamaServicio(string nombre, string email, string mensaje)
        {
            var json = new StringContent(JsonSerializer.Serialize(new { nombre, email, mensaje }), Encoding.UTF8, "application/json");
            var respuesta = await http.PostAsync("functions.asmx/FuncionContacto", json);
            // The ASMX JSON reply wraps its result in "d", which here is an array of strings.
            var d = JsonDocument.Parse(await respuesta.Content.ReadAsStringAsync()).RootElement.GetProperty("d");
            return d.EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        [Fact]
        public async Task Pagina_EnviaCorreoAlVisitanteYCopiaAlEquipo()
        {
            var marca = Guid.NewGuid().ToString("N");
            var html = await EnviaFormulario("Ana & " + marca, marca + "@cliente.example", "Hola & adiós " + marca);
            Assert.Contains("AlertaGeneral('Correcto. Mensaje enviado.');", html);
            // The response must not echo back any submitted value.
            Assert.DoesNotContain(marca, html);
            var visitante = CorreoYCopia(marca, "text/html");
            Assert.Contains("<p>Ana &amp; " + marca + "</p>", visitante);
            // The visitor mail must HTML-encode both the ampersand and the accented letter, which
            // becomes the entity &#243;.
            Assert.Contains("Mensaje:\nHola &amp; adi&#243;s " + marca, visitante);
        }

        [Theory]
        [InlineData(0, "Debe indicar su nombre.")]
        [InlineData(1, "Debe indicar su email.")]
        [InlineData(2, "Debe indicar su mensaje.")]
        public async Task Pagina_CampoVacio_MuestraSuErrorYNoEnvia(int vacio, string error)
        {
            var marca = Guid.NewGuid().ToString("N");
            var valores = new[] { "Ana " + marca, marca + "@cliente.example", "Hola " + marca };
            // Index 0, 1 or 2 blanks the name, email or message, matching the InlineData rows.
            valores[vacio] = "";
            Assert.Contains("<span id=\"lblError\">" + error + "</span>", await EnviaFormulario(valores[0], valores[1], valores[2]));
            Assert.Empty(Correos(marca));
        }

        [Fact]
        public async Task Pagina_EnvioFallido_MuestraElErrorYNoEnvia()
        {
            var marca = Guid.NewGuid().ToString("N");
            // The email "ana" has no domain, so sending should fail. Only some non-empty error
            // text is required, and no success alert.
            var html = await EnviaFormulario("Ana " + marca, "ana", "Hola " + marca);
            Assert.Matches("<span id=\"lblError\">[^<]+</span>", html);
            Assert.DoesNotContain("AlertaGeneral('", html);
            Assert.Empty(Correos(marca));
        }

        [Fact]
        public async Task Servicio_EnviaCorreoAlRemitenteYCopiaAlEquipo()
        {
            var marca = Guid.NewGuid().ToString("N");
            Assert.Equal(new[] { "Correcto: Mensaje enviado." }, await LlamaServicio("Pepe " + marca, marca + "@cliente.example", "Hola " + marca));
            // Unlike the page, the service's mail to the sender is plain text.
            var remitente = CorreoYCopia(marca, "text/plain");
            Assert.Contains("Estimado(a) Pepe " + marca + ",", remitente);
            Assert.Contains("Mensaje:\nHola " + marca, remitente);
        }

        [Fact]
        public async Task Servicio_EmailVacio_DevuelveErrorYNoEnvia()
        {
            var marca = Guid.NewGuid().ToString("N");
            // A failure comes back as a single string with the "Error: " prefix.
            Assert.StartsWith("Error: ", Assert.Single(await LlamaServicio("Pepe " + marca, "", "Hola " + marca)));
            Assert.Empty(Correos(marca));
        }
    }
}
