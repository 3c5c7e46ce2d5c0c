/*
 * The upload tests fake a multipart form on the controller context, write into a fresh temp folder
 * and log SaveUpload calls instead of storing anything. The other tests check how object, flex and
 * list results carry content, errors and codes, and how message lookups fall back from a
 * LocaleResolver to MessageRepository texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abstraction.Core.Controllers;
using Abstraction.Core.Flex;
using Abstraction.Core.Repository;
using Abstraction.Core.Resolvers;
using Abstraction.Core.Results;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests
{
    public class Item
    {
        public string Name { get; set; }
    }

    // The library's caller: a controller derived from ContentController<T>, whose helpers it calls.
    public class ControllerTests : ContentController<Item>
    {
        /// <summary>
        /// Holds one entry per SaveUpload call, formatted as the id, file name and upload type
        /// separated by spaces.
        /// </summary>
        private readonly List<string> saved = new List<string>();

        public ControllerTests()
        {
            // xUnit builds a new instance per test, so each test gets its own random root.
            RootPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Creating uploads/notes also creates uploads, so both the untyped and the typed
            // uploads have a folder.
            Directory.CreateDirectory(Path.Combine(RootPath, "uploads", "notes"));
        }

        protected override bool SaveUpload(dynamic recordId, string fileName, string uploadType = null)
        {
            saved.Add($"{recordId} {fileName} {uploadType}");
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Directory.Delete(RootPath, true);
        }

        /// <summary>
        /// Builds a form with an optional uploadType field and an optional zero-filled file of the
        /// given length. It puts the form on the controller context so Upload reads it from the
        /// request, then returns the answer as JSON.
        /// </summary>
        private async Task<JObject> PostUpload(string fileName, int length, string uploadType = null)
        {
            var fields = new Dictionary<string, StringValues>();
            if (uploadType != null)
                fields["uploadType"] = uploadType;
            var files = new FormFileCollection();
            if (fileName != null)
                files.Add(new FormFile(new MemoryStream(new byte[length]), 0, length, "file", fileName));
            var httpContext = new DefaultHttpContext();
            httpContext.Request.Form = new FormCollection(fields, files);
            ControllerContext = new ControllerContext { HttpContext = httpContext };
            return JObject.FromObject((await Upload("7")).Value);
        }

        private static JObject Answer(JsonResult result) => JObject.FromObject(result.Value);

        [Fact]
        public async Task UploadWritesTheFileUnderANewNameAndRecordsIt()
        {
            var answer = await PostUpload("photo.JPG", 1024);
            var fileName = (string)answer["fileName"];
            Assert.True((bool)answer["success"]);
            // The stored name is a 36-character GUID followed by the original extension with its
            // case kept, here .JPG.
            Assert.Matches("^[0-9a-f-]{36}\\.JPG$", fileName);
            Assert.Equal(1024, new FileInfo(Path.Combine(RootPath, "uploads", fileName)).Length);

            var typed = await PostUpload("photo.png", 10, "notes");
            Assert.True(System.IO.File.Exists(Path.Combine(RootPath, "uploads", "notes", (string)typed["fileName"])));
            // A null uploadType interpolates as empty, so the untyped entry ends in a trailing
            // space after the file name.
            Assert.Equal(new[] { $"7 {fileName} ", $"7 {typed["fileName"]} notes" }, saved);
        }

        [Fact]
        public async Task UploadRefusesWhatItMayNotWrite()
        {
            // In order: a .txt extension, one byte more than 1024 × FileLengthLimit, a .. type
            // that would leave uploads, an empty file, and no file at all.
            var refusals = new[]
            {
                await PostUpload("notes.txt", 10),
                await PostUpload("photo.jpg", 1024 * (int)FileLengthLimit + 1),
                await PostUpload("photo.jpg", 10, ".."),
                await PostUpload("photo.jpg", 0),
                await PostUpload(null, 0),
            };
            Assert.All(refusals, answer =>
            {
                Assert.False((bool)answer["success"]);
                // A refusal puts the standard error text in fileName rather than a name.
                Assert.Equal(GetStandardErrMessage(), (string)answer["fileName"]);
            });
            Assert.Empty(Directory.GetFiles(RootPath, "*", SearchOption.AllDirectories));
            Assert.Empty(saved);
        }

        [Fact]
        public void ObjectResultsCarryContentErrorsAndCode()
        {
            var item = new Item { Name = "pen" };
            var errors = new List<ObjectError> { new ObjectError("Name", "Size") };

            // Without the locale flag, the content is a copy of the item, the error list is the
            // same instance and the code passes through unchanged.
            var plain = (ResultObject<Item>)GetObjectResult(item, errors, false, "code").Value;
            Assert.Equal("pen", plain.content.Name);
            Assert.NotSame(item, plain.content);
            Assert.Same(errors, plain.errors);
            Assert.Equal("code", plain.code);

            // With the flag, the error's message becomes the standard error text, while null
            // errors stay null.
            var locale = (ResultObject<Item>)GetObjectResult(item, errors, true).Value;
            Assert.Equal(GetStandardErrMessage(), locale.errors.Single().defaultMessage);
            Assert.Null(((ResultObject<Item>)GetObjectResult(item, null, true).Value).errors);

            // An exception's message is reported under the given field name.
            var failed = (ResultObject<Item>)GetObjectResultWithException(item, new Exception("broken"), "Name").Value;
            Assert.Equal(("Name", "broken"), (failed.errors[0].field, failed.errors[0].defaultMessage));
            var standard = (ResultObject<Item>)GetObjectResultWithException(item, null, "Name", true).Value;
            Assert.Equal(("Exception", GetStandardExceptionMessage()), (standard.errors[0].field, standard.errors[0].defaultMessage));

            var flex = new FlexObject { ["size"] = 3 };
            Assert.Equal(3, (int)Answer(GetFlexObjectResult(flex, null, false))["content"]["size"]);
            Assert.Equal("broken", (string)Answer(GetFlexObjectResultWithException(flex, new Exception("broken")))["errors"][0]["defaultMessage"]);
        }

        [Fact]
        public void ListResultsCountTheListOrTakeThePage()
        {
            var items = new List<Item> { new Item { Name = "a" }, new Item { Name = "b" } };

            // A plain list counts itself: 2 items give 2 records, a list size of 2 and list number
            // 1.
            var listed = (ResultList<Item>)GetListResult(items, null).Value;
            Assert.Equal((items, 2, 2, 1), (listed.contents, listed.totalRecords, listed.listSize, listed.listNumber));
            Assert.Null(((ResultList<Item>)GetListResultWithException(items, null).Value).errors);

            var paged = new PagedRecords<Item> { RecordsList = items, RecordCount = 10, Size = 2, Page = 3 };
            // A page copies its own numbers instead of counting the 2 items: 10 records in pages
            // of 2, with this being page 3.
            var page = (ResultList<Item>)GetListWiseResults(paged, new List<ObjectError>(), true).Value;
            Assert.Equal((10, 2, 3), (page.totalRecords, page.listSize, page.listNumber));
            Assert.Equal(new[] { "a", "b" }, page.contents.Select(i => i.Name));
            // With the flag, even an empty error list yields one standard error entry.
            Assert.Equal(GetStandardErrMessage(), page.errors.Single().defaultMessage);

            var dynamicPage = new PagedRecords<dynamic> { RecordsList = items, RecordCount = 10, Size = 2, Page = 3 };
            var untyped = (ResultList<dynamic>)GetJSONListWiseResults(dynamicPage, null).Value;
            Assert.Equal((10, 2, 3, null), (untyped.totalRecords, untyped.listSize, untyped.listNumber, untyped.errors));
        }

        [Fact]
        public void MessagesComeFromTheResolverOrTheRepository()
        {
            var standard = new MessageRepository();
            var resolver = new LocaleResolver(new Dictionary<string, string> { ["ok"] = "Bien." });

            Assert.Equal("Bien.", GetStandardOkMessage(resolver, "ok"));
            Assert.Equal(standard.GetStandardOkMessage(), GetStandardOkMessage(resolver));
            // An unknown code falls back to the resolver's not-found text, not to the welcome
            // text.
            Assert.Equal(standard.GetStandardLocaleInfoNotFoundMessage(), GetWelcomeMessage(resolver, "welcome"));

            // Each error's defaultMessage holds a key. Size, Min, Max and Required map to their
            // standard texts, and any other key maps to the not-found text.
            var keys = new[] { "Size", "Min", "Max", "Required", "Other" }.Select(key => new ObjectError("field", key)).ToList();
            Assert.Equal(new[]
            {
                standard.GetStandardSizeMessage(), standard.GetStandardMinMessage(), standard.GetStandardMaxMessage(),
                standard.GetStandardRequiredMessage(), standard.GetStandardLocaleInfoNotFoundMessage(),
            }, GetValidationLocaleMessages(keys).Select(error => error.defaultMessage));

            var error = GetStandardErrorLocaleMessage("Name").Single();
            Assert.Equal(("Name", standard.GetStandardErrMessage()), (error.field, error.defaultMessage));
        }
    }
}
