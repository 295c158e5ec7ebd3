/*
 * Holds the contact form fields that MVC model binding fills from a post; these attributes decide
 * ModelState.IsValid, and only a valid form leads to a send attempt.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace SiteSylaVex.Models
{
    public class ContatoMOD
    {
        [Required(ErrorMessage = "* é obrigatório.")]
        public string nome { get; set; }

        /// <summary>
        /// EmailAddress checks the address format; DataType only marks it for display.
        /// </summary>
        [Required(ErrorMessage = "* é obrigatório.")]
        [DataType(DataType.EmailAddress)]
        [EmailAddress]
        public string email { get; set; }

        [DataType(DataType.PhoneNumber, ErrorMessage = "Número inválido")]
        [Required(ErrorMessage = "* é obrigatório.")]
        public string telefone { get; set; }

        [Required(ErrorMessage = "* é obrigatório.")]
        public string assunto { get; set; }

        [Required(ErrorMessage = "* é obrigatória.")]
        public string msg { get; set; }
    }
}
