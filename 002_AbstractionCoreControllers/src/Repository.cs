using System.Collections.Generic;

namespace Abstraction.Core.Repository
{
    /// <summary>
    /// The standard texts of the controllers' messages.
    /// </summary>
    public class MessageRepository
    {
        public string GetStandardWelcomeMessage() => "Welcome.";
        public string GetStandardOkMessage() => "The operation completed successfully.";
        public string GetStandardErrMessage() => "The operation could not be completed.";
        public string GetStandardExceptionMessage() => "An unexpected error occurred.";
        public string GetStandardSizeMessage() => "The value is not of an allowed size.";
        public string GetStandardMinMessage() => "The value is below the allowed minimum.";
        public string GetStandardMaxMessage() => "The value is above the allowed maximum.";
        public string GetStandardRequiredMessage() => "The value is required.";
        public string GetStandardLocaleInfoNotFoundMessage() => "No locale information was found for this message.";
    }

    /// <summary>
    /// One page of records with the total count of records, the page size and the page number.
    /// </summary>
    public class PagedRecords<T>
    {
        public IEnumerable<T> RecordsList { get; set; }
        public int RecordCount { get; set; }
        public int Size { get; set; }
        public int Page { get; set; }
    }
}
