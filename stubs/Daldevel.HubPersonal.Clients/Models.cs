// Part of the stand-in for Daldevel.HubPersonal.Clients (the client of the maker's personal Hub
// server, not here): the objects its calls take and give, with the members the callers use.
using System;
using System.Collections.Generic;

namespace Daldevel.HubPersonal.Clients
{
    public class HubPersonalApiException : Exception
    {
        public HubPersonalApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }

    public class HubPersonalResponse
    {
        public HubPersonalResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class User
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string DkPrivateKey { get; set; }
    }

    public class UserSettings
    {
        public string Data { get; set; }
    }

    public class FromJsonTableEntity
    {
        public DateTime Timestamp { get; set; }
    }

    public class Entry : FromJsonTableEntity
    {
        public Guid Id { get; set; }

        public string Data { get; set; }
    }

    public class EntryHistory
    {
        public Guid Id { get; set; }

        public DateTime ModificationDate { get; set; }

        public Entry Data { get; set; }
    }

    public class SaveEntriesRequest
    {
        public Guid EntryId { get; set; }

        public string Data { get; set; }

        public bool AddToRecentlyUsed { get; set; }
    }

    public class RecentlyUsedEntry
    {
        public DateTime Timestamp { get; set; }

        public Entry Entry { get; set; }
    }

    public class FavoriteEntry
    {
        public Guid Id { get; set; }

        public string Data { get; set; }
    }

    public class HandbookPage
    {
        public Guid Id { get; set; }

        public string Data { get; set; }
    }

    public enum HandbookPageHistoryType
    {
        Create,
        Update
    }

    public class HandbookPageHistory
    {
        public Guid Id { get; set; }

        public HandbookPageHistoryType Type { get; set; }

        public DateTime ModificationDate { get; set; }

        public HandbookPage HandbookPage { get; set; }
    }

    public class UpdateAttachmentRequest
    {
        public Guid AttachmentId { get; set; }

        public Guid EntryId { get; set; }

        public string MetaData { get; set; }

        public string MimeType { get; set; }

        public string Attachment { get; set; }
    }

    public class EntryAttachment
    {
        public Guid Id { get; set; }

        public Guid EntryId { get; set; }

        public string MetaData { get; set; }

        public string MimeType { get; set; }
    }

    public class AttachmentResponse
    {
        public string MimeType { get; set; }

        public string Content { get; set; }
    }
}
