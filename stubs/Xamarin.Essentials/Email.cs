// Stand-in for Xamarin.Essentials Email: the mail the phone would compose (recipients, subject and
// attachment paths) is shown on the screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks the library's Html format.
    /// </summary>
    public enum EmailBodyFormat
    {
        PlainText
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            var adjuntos = new List<string>();
            foreach (var adjunto in message.Attachments ?? new List<EmailAttachment>())
            {
                adjuntos.Add(adjunto.FullPath);
            }
            // Body and BodyFormat are never shown or used, and no mail app opens.
            Pantalla.Mostrar("Correo a " + string.Join(", ", message.To ?? new List<string>())
                + " | Asunto: " + message.Subject
                + " | Adjuntos: " + (adjuntos.Count > 0 ? string.Join(", ", adjuntos) : "ninguno"));
            return Task.CompletedTask;
        }
    }
}
