/*
 * Base MVC controller that builds JSON responses and handles single-file uploads. Message helpers
 * take text from a LocaleResolver when both it and a code are given, and otherwise from the
 * MessageRepository created in the constructor. The result builders use those helpers to wrap data
 * and ObjectError lists in ResultObject or ResultList, then serialize them with reference loops
 * ignored. Upload checks the first posted file against FileLengthLimit and FilesExtensionsLimit,
 * writes it under the folder from GetUploadPath with a GUID name, and then calls the SaveUpload
 * hook. Subclasses change this behavior by setting the protected limits and RootPath or by
 * overriding the virtual hooks.
 */
using Abstraction.Core.Flex;
using Abstraction.Core.Notifiers;
using Abstraction.Core.Repository;
using Abstraction.Core.Resolvers;
using Abstraction.Core.Results;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Abstraction.Core.Controllers
{
    public class BasicController : Controller
    {
        /// <summary>
        /// Prefix that Upload passes to GetUploadPath; it is empty by default, so the uploads
        /// folder path then begins with the directory separator.
        /// </summary>
        protected string RootPath { get; set; }
        protected MessageRepository RepositoryMessage;
        /// <summary>
        /// Allowed extensions, each including the leading dot; Upload compares them
        /// case-insensitively, so ".PNG" also passes.
        /// </summary>
        protected string[] FilesExtensionsLimit { get; set; }
        protected long FileLengthLimit { get; set; }
        public IAntiforgery antiforgery;
        public BasicController()
        {
            RootPath = string.Empty;
            FileLengthLimit = 1 * 1024; // Converted to kilobytes
            FilesExtensionsLimit = new[] { ".jpg", ".png" };
            MessageNotifier = new Notifier();
            RepositoryMessage = new MessageRepository();
        }

        /// <summary>
        /// Static, so one Notifier is shared by every controller deriving from BasicController, and
        /// each new instance's constructor replaces it.
        /// </summary>
        public static Notifier MessageNotifier { get; set; }

        /// <summary>
        /// Each message helper returns the resolver's text only when both the resolver and the code
        /// are non-null; passing just one of them falls back to the repository's standard text.
        /// </summary>
        protected string GetWelcomeMessage(LocaleResolver localeResolver = null, string messageCode = null)
        {
            if (localeResolver != null && messageCode != null)
            {
                return localeResolver.GetLocaleMessage(messageCode);
            }

            return RepositoryMessage.GetStandardWelcomeMessage();
        }

        protected string GetStandardOkMessage(LocaleResolver localeResolver = null, string messageCode = null)
        {
            if (localeResolver != null && messageCode != null)
            {
                return localeResolver.GetLocaleMessage(messageCode);
            }

            return RepositoryMessage.GetStandardOkMessage();
        }

        protected string GetStandardErrMessage(LocaleResolver localeResolver = null, string messageCode = null)
        {
            if (localeResolver != null && messageCode != null)
            {
                return localeResolver.GetLocaleMessage(messageCode);
            }

            return RepositoryMessage.GetStandardErrMessage();
        }

        protected string GetStandardExceptionMessage(LocaleResolver localeResolver = null, string messageCode = null)
        {
            if (localeResolver != null && messageCode != null)
            {
                return localeResolver.GetLocaleMessage(messageCode);
            }
            return RepositoryMessage.GetStandardExceptionMessage();
        }

        /// <summary>
        /// Unlike the other helpers, the fallback uses messageCode as a key: "Size", "Min", "Max"
        /// and "Required" map to standard texts, and anything else, including null, yields the
        /// locale-info-not-found text.
        /// </summary>
        protected string GetValidationLocaleMessage(LocaleResolver localeResolver = null, string messageCode = null)
        {
            if (localeResolver != null && messageCode != null)
            {
                return localeResolver.GetLocaleMessage(messageCode);
            }

            switch (messageCode)
            {
                case "Size":
                    return RepositoryMessage.GetStandardSizeMessage();
                case "Min":
                    return RepositoryMessage.GetStandardMinMessage();
                case "Max":
                    return RepositoryMessage.GetStandardMaxMessage();
                case "Required":
                    return RepositoryMessage.GetStandardRequiredMessage();
                default:
                    return RepositoryMessage.GetStandardLocaleInfoNotFoundMessage();
            }
        }

        /// <summary>
        /// Builds a one-item list in which an empty or null message is replaced by the standard
        /// error text, so the default call yields field "" with the standard error.
        /// </summary>
        protected List<ObjectError> GetStandardErrorLocaleMessage(string caption = "", string message = "")
        {
            var _listErrors = new List<ObjectError>();
            _listErrors.Add(new ObjectError { field = caption, defaultMessage = string.IsNullOrEmpty(message) ? GetStandardErrMessage() : message });
            return _listErrors;
        }

        /// <summary>
        /// Treats each incoming defaultMessage as a validation code and maps it through
        /// GetValidationLocaleMessage with no resolver, e.g. field "Name" with "Required" becomes
        /// field "Name" with the standard required text; errors must not be null, since foreach
        /// would throw.
        /// </summary>
        protected List<ObjectError> GetValidationLocaleMessages(List<ObjectError> errors)
        {
            var _listErrors = new List<ObjectError>();

            foreach (var item in errors)
            {
                _listErrors.Add(new ObjectError { field = item.field, defaultMessage = GetValidationLocaleMessage(null, item.defaultMessage) });
            }

            return _listErrors;
        }

        /// <summary>
        /// With localeEnabled, a non-null errors list is discarded and replaced by the single
        /// generic error from GetStandardErrorLocaleMessage, whatever it held, while a null list
        /// stays null; without it, errors pass through unchanged.
        /// </summary>
        protected JsonResult GetJSONObjectResult(dynamic objectResult, List<ObjectError> errors, bool localeEnabled, string authorizationCode = "")
        {
            List<ObjectError> _localeErrors = null;
            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            var _result = new ResultObject<dynamic>(objectResult, localeEnabled ? _localeErrors : errors, authorizationCode);
            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// ex is read only when loadStandardExceptionMessage is false, so it must be non-null in
        /// that case; with the flag set, the error is the standard exception text under field
        /// "Exception".
        /// </summary>
        protected JsonResult GetJSONObjectResultWithException(dynamic objectResult, Exception ex, string field = "", bool loadStandardExceptionMessage = false, string authorizationCode = "")
        {
            var _errors = new List<ObjectError>();

            if (loadStandardExceptionMessage == true)
                _errors.Add(new ObjectError("Exception", GetStandardExceptionMessage(null, null)));
            else
                _errors.Add(new ObjectError(field, ex.Message));

            var _result = new ResultObject<dynamic>(objectResult, _errors, authorizationCode);
            return Json(_result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// Treats the whole list as one page: totalRecords and listSize are both its count,
        /// listNumber is 1, and first and last are always false. listRecords must not be null, and
        /// error handling matches GetJSONObjectResult.
        /// </summary>
        protected JsonResult GetJSONListResult(List<dynamic> listRecords, List<ObjectError> errors, bool localeEnabled = false, string authorizationCode = "")
        {
            List<ObjectError> _localeErrors = null;

            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            var _result = new ResultList<dynamic>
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
        /// Copies page number, size and total from pagedRecords; RecordsList is materialized with
        /// ToList so the result holds a list rather than a deferred sequence.
        /// </summary>
        protected JsonResult GetJSONListWiseResults(PagedRecords<dynamic> pagedRecords, List<ObjectError> errors, bool localeEnabled = false, string authorizationCode = "")
        {
            List<ObjectError> _localeErrors = null;

            if (localeEnabled)
            {
                _localeErrors = errors != null ? GetStandardErrorLocaleMessage() : null;
            }

            var _result = new ResultList<dynamic>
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
        /// Unlike the object variant, a null ex is allowed here and leaves errors null.
        /// </summary>
        protected JsonResult GetJSONListResultWithException(List<dynamic> listRecords, Exception ex, string field = "", bool loadStandardExceptionMessage = false, string authorizationCode = "")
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

            var _result = new ResultList<dynamic>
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
        /// Hook that lets subclasses convert a key; the base returns it unchanged.
        /// </summary>
        protected virtual dynamic GetTypedKey(dynamic key)
        {
            return key;
        }

        /// <summary>
        /// Reads the optional "uploadType" form field and returns null when the field is absent.
        /// </summary>
        protected virtual string GetUploadType()
        {
            if (Request.Form != null)
            {
                if (Request.Form.TryGetValue("uploadType", out var uploadType))
                    return uploadType;
            }

            return null;
        }

        /// <summary>
        /// With root "/srv" and separator '/', no type gives "/srv/uploads/" and type "img" gives
        /// "/srv/uploads/img/". A type such as "../x" resolves to "/srv/x/", which lies outside the
        /// uploads folder, so null is returned. The prefix test ignores case.
        /// </summary>
        protected virtual string GetUploadPath(string absoluteRootPath = "")
        {
            var uploadsPath = string.Format("{0}{1}uploads{1}", absoluteRootPath, Path.DirectorySeparatorChar);
            var uploadType = GetUploadType();
            if (uploadType != null)
            {
                var typedPath = string.Format("{0}{1}uploads{1}{2}{1}", absoluteRootPath, Path.DirectorySeparatorChar, uploadType);
                var uploadsFullPath = Path.GetFullPath(uploadsPath);
                var typedFullPath = Path.GetFullPath(typedPath);

                if (!typedFullPath.StartsWith(uploadsFullPath, StringComparison.OrdinalIgnoreCase))
                    return null;

                return typedPath;
            }

            return uploadsPath;
        }

        /// <summary>
        /// Hook that records the stored file. The base returns false, so Upload reports success
        /// false unless a subclass overrides it, even though the file has already been written.
        /// </summary>
        protected virtual bool SaveUpload(dynamic recordId, string fileName, string uploadType = null)
        {
            return false;
        }

        /// <summary>
        /// Only the first posted file is processed. Each rejection returns success false with the
        /// standard error text in fileName; a disallowed extension has no else branch and falls
        /// through to the final return.
        /// </summary>
        [HttpPost]
        public virtual async Task<JsonResult> Upload(string id)
        {
            if (Request.Form != null && Request.Form.Files != null && Request.Form.Files.Count > 0)
            {
                var file = Request.Form.Files[0];

                if (file != null && file.Length > 0)
                {
                    // FileLengthLimit is in kilobytes, so the byte limit is 1024 times it; with
                    // the default of 1024, files up to 1048576 bytes pass and 1048577 bytes fails.
                    if (file.Length <= 1024 * this.FileLengthLimit)
                    {
                        // Path.GetExtension keeps the dot and gives an empty string for names
                        // without one, which never matches the allowed list.
                        var extension = Path.GetExtension(file.FileName);

                        if (FilesExtensionsLimit.Contains(extension, StringComparer.OrdinalIgnoreCase))
                        {
                            // The stored name is a fresh GUID plus the original extension, so the
                            // client's file name is never used on disk.
                            var guid = Guid.NewGuid();
                            var newFileName = string.Format("{0}{1}", guid.ToString(), extension);
                            var uploadPath = GetUploadPath(RootPath);
                            if (uploadPath == null)
                                return Json(new { success = false, fileName = GetStandardErrMessage() }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });

                            // A null uploadPath has already returned above, so Combine always gets
                            // a folder here.
                            var filePath = Path.Combine(uploadPath, newFileName);

                            // CreateNew throws if a file with this name already exists instead of
                            // overwriting it, and the target folder must already exist.
                            using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                            {
                                await file.CopyToAsync(fileStream);
                                fileStream.Close();
                            }

                            // GetUploadType is read again here, so SaveUpload receives the same
                            // type that chose the folder.
                            var isUploaded = SaveUpload(id, newFileName, GetUploadType());
                            return Json(new { success = isUploaded, fileName = newFileName }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
                        }
                    }
                    else
                    {
                        return Json(new { success = false, fileName = GetStandardErrMessage() }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
                    }
                }
            }

            return Json(new { success = false, fileName = GetStandardErrMessage() }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }
    }
}
