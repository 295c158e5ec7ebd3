using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Configuration;

namespace SiteSylaVex.Controllers
{
    /// <summary>
    /// Serves the contact form and mails the submitted details, reporting failures to a support
    /// address.
    /// </summary>
    public class IndexController : Controller
    {

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Outcome is carried from the send methods back here through ViewBag.enviado and
        /// ViewBag.msgErroSuccess, so those names must stay in step.
        /// </summary>
        [HttpPost]
        public ViewResult Index(Models.ContatoMOD dadosTela)
        {
            var ErroRetorno = "";

            // Validation comes from the attributes on ContatoMOD; nothing is mailed unless every
            // one passes.
            if (ModelState.IsValid)
            {
                try
                {
                    sendMailSuccess(dadosTela);

                    // sendMailSuccess catches its own exceptions and sets enviado to false, so
                    // this branch, not the catch below, is the usual failure path.
                    if (ViewBag.enviado == true)
                    {
                        TempData.Add("Sucesso", "E-mail enviado com sucesso.");
                        ViewBag.assunto = dadosTela.assunto;
                        return View("Success");
                    }
                    else
                    {
                        // Holds the full exception text from the failed send, stack trace
                        // included, for the support mail.
                        ErroRetorno = ViewBag.msgErroSuccess;
                        // sendMailError swallows its own failures, so the visitor always reaches
                        // the error page even if support is never told.
                        sendMailError(dadosTela, ErroRetorno);

                        TempData.Add("Erro", "Ocorreu um erro ao enviar sua mensagem.");
                        return View("Error");
                    }
                }
                catch (Exception e)
                {
                    // Reached only by exceptions outside sendMailSuccess's own try, such as
                    // TempData.Add throwing when the key is already present.
                    ErroRetorno = e.ToString();
                    sendMailError(dadosTela, ErroRetorno);

                    TempData.Add("Erro", "Ocorreu um erro ao enviar sua mensagem.");
                    return View("Error");
                }
            }

            else
            {
                // Signals the view that validation failed; the same view is redisplayed with the
                // posted values and messages.
                ViewBag.modelValid = "modelInvalid";
                return View();
            }
        }

        #region SEND EMAIL SUCCESS

        /// <summary>
        /// Sets ViewBag.enviado to true only after Send returns; any exception sets it to false and
        /// stores the text in msgErroSuccess.
        /// </summary>
        [NonAction]
        public void sendMailSuccess(Models.ContatoMOD dadosTela)
        {
            //CRIA UMA INSTANCIA DA MENSAGEM...
            StringBuilder strMail = new StringBuilder();

            //CRIA UMA INSTANCIA DO OBJETO QUE REALIZARA O ENVIO 
            //DO E-MAIL...
            MailMessage objEmail = new MailMessage();

            // Every user field is HTML-encoded because the body is sent as HTML; a name such as
            // "<b>" arrives as literal text.
            try
            {
                //COLOCA NO CORPO DO E-MAIL TODOS OS DADOS PREENCHIDOS...
                strMail.Append("<h2><strong>Contato</strong></h2>");
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Nome: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.nome));
                strMail.Append("<br />");
                strMail.Append("<strong>Telefone: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.telefone));
                strMail.Append("<br />");
                strMail.Append("<strong>E-mail: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.email));
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Assunto: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.assunto));
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Mensagem: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.msg));

                //QUEM VAI RECEBER A MENSAGEM...  
                objEmail.To.Add("owner@mail.example");
                //CC = COM COPIA...
                objEmail.CC.Add("backup@school.example");
                objEmail.CC.Add("backup.school@mail.example");
                //QUEM VAI ENVIAR A MENSAGEM... 
                objEmail.From = new MailAddress(@"Escola Exemplo <contact@school.example>");
                //ASSUNTO...
                objEmail.Subject = "Contato via Site";
                //COPIA A MENSAGEM DO CORPO DE TEXTO PARA EM HTML... 
                objEmail.Body = strMail.ToString();
                //O CORPO DA MENSAGEM ENVIADA POR E-MAIL DEVE SER EM HTML?
                objEmail.IsBodyHtml = true;

                //CRIA UMA INSTANCIA DO OBJETO QUE REALIZARA A AUTENTICACAO 
                //DO E-MAIL NA REDE DA EMPRESA...
                SmtpClient SMTP = new SmtpClient();
                //PEGA LOCALHOST
                SMTP.Host = "localhost";
                // Port 25 with EnableSsl set needs a local server that accepts STARTTLS; otherwise
                // Send throws and the error path runs.
                SMTP.Port = 25;
                //CASO AUTENTICAÇÃO NÃO SEJA DEFAULT = FALSE...
                SMTP.UseDefaultCredentials = false;
                //LOGIN E SENHA
                SMTP.Credentials = new NetworkCredential("contact@school.example", ConfigurationManager.AppSettings["SmtpPassword"]);
                //AUTENTIQUE O DOMINIO...
                SMTP.EnableSsl = true;
                //ENVIA O E-MAIL...
                SMTP.Send(objEmail);

                //OBJETO OTIMIZADO PARA BAIXO CONSUMO...
                objEmail.Dispose();
                SMTP.Dispose();

                // Set last so that a throw from Send or Dispose leaves the flag false via the
                // catch.
                ViewBag.enviado = true;

            }
            catch (Exception ex)
            {
                objEmail.Dispose();
                ViewBag.msgErroSuccess = ex.ToString();
                ViewBag.enviado = false;
            }
        }

        #endregion

        #region SEND EMAIL ERROR

        /// <summary>
        /// erroRetorno is the error text to report and is HTML-encoded as well, so angle brackets in a
        /// stack trace show literally.
        /// </summary>
        [NonAction]
        public void sendMailError(Models.ContatoMOD dadosTela, string erroRetorno)
        {

            //CRIA UMA INSTANCIA DA MENSAGEM...
            StringBuilder strMail = new StringBuilder();

            //CRIA UMA INSTANCIA DO OBJETO QUE REALIZARA O ENVIO 
            //DO E-MAIL...
            MailMessage objEmail = new MailMessage();

            // Repeats the body built in sendMailSuccess and adds the error; changes to one layout
            // should be mirrored in the other.
            try
            {
                //COLOCA NO CORPO DO E-MAIL TODOS OS DADOS PREENCHIDOS...
                strMail.Append("<h2><strong>Contato</strong></h2>");
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Nome: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.nome));
                strMail.Append("<br />");
                strMail.Append("<strong>Telefone: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.telefone));
                strMail.Append("<br />");
                strMail.Append("<strong>E-mail: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.email));
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Assunto: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.assunto));
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Mensagem: </strong>");
                strMail.Append(HttpUtility.HtmlEncode(dadosTela.msg));
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<br />");
                strMail.Append("<strong>Erro ao enviar:");
                strMail.Append("<p style=\"color:red;\">" + HttpUtility.HtmlEncode(erroRetorno) + "</p></strong>");


                //QUEM VAI RECEBER A MENSAGEM...  
                objEmail.To.Add("developer@mail.example");
                //CC = COM COPIA...
                objEmail.CC.Add("support.school@mail.example");

                //QUEM VAI ENVIAR A MENSAGEM... 
                objEmail.From = new MailAddress(@"Escola Exemplo <test.sender@mail.example>");
                //ASSUNTO...
                objEmail.Subject = "Erro no Envio de E-mail";
                //COPIA A MENSAGEM DO CORPO DE TEXTO PARA EM HTML... 
                objEmail.Body = strMail.ToString();
                //O CORPO DA MENSAGEM ENVIADA POR E-MAIL DEVE SER EM HTML?
                objEmail.IsBodyHtml = true;

                //CRIA UMA INSTANCIA DO OBJETO QUE REALIZARA A AUTENTICACAO 
                //DO E-MAIL NA REDE DA EMPRESA...
                SmtpClient SMTP = new SmtpClient();
                // Uses a separate external server so a report can still go out when the local one
                // is the cause of the failure.
                SMTP.Host = "smtp.gmail.com";
                SMTP.Port = 587;
                //CASO AUTENTICAÇÃO NÃO SEJA DEFAULT = FALSE...
                SMTP.UseDefaultCredentials = false;
                //LOGIN E SENHA
                SMTP.Credentials = new NetworkCredential("test.sender@mail.example", ConfigurationManager.AppSettings["ErrorSmtpPassword"]);
                //AUTENTIQUE O DOMINIO...
                SMTP.EnableSsl = true;

                //ENVIA O E-MAIL...
                SMTP.Send(objEmail);

                //OBJETO OTIMIZADO PARA BAIXO CONSUMO...
                objEmail.Dispose();
                SMTP.Dispose();

            }
            catch (Exception ex)
            {
                objEmail.Dispose();
                // Stored but not read by Index, so a failed report is silent to the visitor.
                ViewBag.msgErroError = ex.ToString();
            }


        }

        #endregion
    }
}
