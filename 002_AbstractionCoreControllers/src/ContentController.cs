/*
 * Generic subclass of BasicController that builds the same ResultList and ResultObject JSON
 * envelopes as the base class's dynamic helpers, but typed to T. The list builders fill counts and
 * paging fields the same way the base versions do. The object builders first round-trip the value
 * through Newtonsoft JSON into a new T and then wrap it. The FlexObject variants delegate to the
 * dynamic object helpers in BasicController.
 */
using Abstraction.Core.Flex;
using Abstraction.Core.Repository;
using Abstraction.Core.Results;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Abstraction.Core.Notifiers;

namespace Abstraction.Core.Controllers
{
    public class ContentController<T> : BasicController
    {

        public ContentController() { }

        /// <summary>
        /// Typed counterpart of GetJSONListResult: with localeEnabled, non-null errors become the
        /// single generic error, and the list is reported as one page with first and last false.
        /// </summary>
        protected JsonResult GetListResult(List<T> listRecords, List<ObjectError> errors, bool localeEnabled = false, string authorizationCode = "")
        {
            List<ObjectError> _localeErrors = null;

            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            var _result = new ResultList<T>
            {
                contents = listRecords,
                errors = _localeErrors == null ? errors : _localeErrors,
                totalRecords = listRecords.Count,
                listSize = listRecords.Count,
                listNumber = 1,
                first = false,
                last = false,
                code = authorizationCode
            };

            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// A null ex leaves errors null; otherwise the error under field carries ex.Message unless
        /// the standard exception text is requested.
        /// </summary>
        protected JsonResult GetListResultWithException(List<T> listRecords, Exception ex, string field = "", bool loadStandardExceptionMessage = false, string authorizationCode = "")
        {
            List<ObjectError> _errors = null;

            if (ex != null)
            {
                _errors = new List<ObjectError>();

                if (loadStandardExceptionMessage == true)
                    _errors.Add(new ObjectError("Exception", GetStandardExceptionMessage(null, null)));
                else
                    _errors.Add(new ObjectError(field, ex.Message));
            }

            var _result = new ResultList<T>
            {
                errors = _errors,
                contents = listRecords,
                totalRecords = listRecords.Count,
                listSize = listRecords.Count,
                listNumber = 1,
                first = false,
                last = false,
                code = authorizationCode
            };

            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// Page number, size and total come from pagedRecords, and contents is materialized with
        /// ToList.
        /// </summary>
        protected JsonResult GetListWiseResults(PagedRecords<T> pagedRecords, List<ObjectError> errors, bool localeEnabled = false, string authorizationCode = "")
        {

            List<ObjectError> _localeErrors = null;

            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            var _result = new ResultList<T>
            {
                contents = pagedRecords.RecordsList.ToList(),
                errors = _localeErrors == null ? errors : _localeErrors,
                totalRecords = pagedRecords.RecordCount,
                listSize = pagedRecords.Size,
                listNumber = pagedRecords.Page,
                first = false,
                last = false,
                code = authorizationCode
            };

            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// Locale handling matches GetJSONObjectResult: with localeEnabled, any non-null errors
        /// become the single generic error.
        /// </summary>
        protected JsonResult GetObjectResult(T objectResult, List<ObjectError> errors, bool localeEnabled, string authorizationCode = "")
        {
            List<ObjectError> _localeErrors = null;

            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            // Stop Iteration in case of recursivity
            var originalJSON = JsonConvert.SerializeObject(objectResult, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            // The response carries this new T, not objectResult, so only members that Newtonsoft
            // writes and can read back into T reach the client. A reference back to an object
            // already being written is dropped, and the indented formatting has no effect on the
            // result.
            var responseObject = JsonConvert.DeserializeObject<T>(originalJSON);

            var _result = new ResultObject<T>(responseObject, localeEnabled ? _localeErrors : errors, authorizationCode);
            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// ex must be non-null unless loadStandardExceptionMessage is true, because ex.Message is
        /// read otherwise.
        /// </summary>
        protected JsonResult GetObjectResultWithException(T objectResult, Exception ex, string field = "", bool loadStandardExceptionMessage = false, string authorizationCode = "")
        {
            var _errors = new List<ObjectError>();

            if (loadStandardExceptionMessage == true)
                _errors.Add(new ObjectError("Exception", GetStandardExceptionMessage(null, null)));
            else
                _errors.Add(new ObjectError(field, ex.Message));

            // Stop Iteration in case of recursivity
            var originalJSON = JsonConvert.SerializeObject(objectResult, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            var responseObject = JsonConvert.DeserializeObject<T>(originalJSON);

            var _result = new ResultObject<T>(responseObject, _errors, authorizationCode);
            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// FlexObject results go straight to the dynamic base helpers and skip the JSON round-trip
        /// used for T.
        /// </summary>
        protected JsonResult GetFlexObjectResult(FlexObject objectResult, List<ObjectError> errors, bool localeEnabled, string authorizationCode = "")
        {
            return GetJSONObjectResult(objectResult, errors, localeEnabled, authorizationCode);
        }

        protected JsonResult GetFlexObjectResultWithException(FlexObject objectResult, Exception ex, string field = "", bool loadStandardExceptionMessage = false, string authorizationCode = "")
        {
            return GetJSONObjectResultWithException(objectResult, ex, field, loadStandardExceptionMessage, authorizationCode);
        }
    }
}
