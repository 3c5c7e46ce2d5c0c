/*
 * Shapes the JSON that the controller helpers return. ResultObject wraps one item and ResultList a
 * page of items, and both carry a free code string and ObjectError entries that each name a field
 * and its message.
 */
using System.Collections.Generic;

namespace Abstraction.Core.Results
{
    public class ObjectError
    {
        public ObjectError() { }

        public ObjectError(string field, string defaultMessage)
        {
            this.field = field;
            this.defaultMessage = defaultMessage;
        }

        public string field { get; set; }
        public string defaultMessage { get; set; }
    }

    public class ResultObject<T>
    {
        public ResultObject(T content, List<ObjectError> errors, string code)
        {
            this.content = content;
            this.errors = errors;
            this.code = code;
        }

        public T content { get; set; }
        public List<ObjectError> errors { get; set; }
        public string code { get; set; }
    }

    public class ResultList<T>
    {
        public List<T> contents { get; set; }
        public List<ObjectError> errors { get; set; }
        /// <summary>
        /// The list helpers fill these. A plain list of 2 items gives totalRecords 2, listSize 2
        /// and listNumber 1, while a page copies its RecordCount, Size and Page.
        /// </summary>
        public int totalRecords { get; set; }
        public int listSize { get; set; }
        public int listNumber { get; set; }
        public bool first { get; set; }
        public bool last { get; set; }
        public string code { get; set; }
    }
}
