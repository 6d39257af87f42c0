/*
 * Stand-in for glib.Email's MimeReader, the relay's second parser for a mail whose body came out
 * empty. It hands the parsing on to MimeKit: the text body, else the HTML body.
 */
using MimeKit;

namespace glib.Email
{
    public class Email
    {
        public string Body { get; set; }
    }

    public class MimeReader
    {
        public Email GetEmail(string path)
        {
            MimeMessage message = MimeMessage.Load(path);
            return new Email { Body = message.TextBody ?? message.HtmlBody };
        }
    }
}
