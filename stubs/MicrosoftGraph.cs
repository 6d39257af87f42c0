/*
 * Stand-in for the model classes of Microsoft.Graph 4.x, which can't be had here (see README.md):
 * only the types and members that the relay uses, under the same names.
 */
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public enum BodyType
    {
        Text,
        Html
    }

    public class EmailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public class Attachment
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int? Size { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public byte[] ContentBytes { get; set; }
    }

    public class MessageAttachmentsCollectionPage : List<Attachment>
    {
    }

    public class Message
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public Recipient From { get; set; }
        public IEnumerable<Recipient> ToRecipients { get; set; }
        public IEnumerable<Recipient> CcRecipients { get; set; }
        public IEnumerable<Recipient> BccRecipients { get; set; }
        public MessageAttachmentsCollectionPage Attachments { get; set; }
    }
}
