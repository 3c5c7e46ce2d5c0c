/*
 * Serves notes as JSON through the ContentController helpers, backed by an EntityRepository over
 * NotesContext. Uploads land under the content root's uploads folder, and SaveUpload then stores
 * the new file name on the note whose id came with the upload.
 */
using Abstraction.Core.Controllers;
using Microsoft.AspNetCore.Mvc;
using PrileTor.CRUDS.Repository.Core;

public class NotesController : ContentController<Note>
{
    private readonly EntityRepository<Note> repository;

    public NotesController(NotesContext context, IWebHostEnvironment environment)
    {
        repository = new EntityRepository<Note>(context, "");
        RootPath = environment.ContentRootPath;
        // CreateDirectory does nothing when the folder exists, so each new controller instance can
        // call it.
        Directory.CreateDirectory(Path.Combine(RootPath, "uploads"));
    }

    [HttpPost]
    public JsonResult Create([FromBody] Note note) => GetObjectResult(repository.Create(note), null, false);

    public JsonResult Read(int id) => GetObjectResult(repository.Read(id), null, false);

    public JsonResult List() => GetListResult(repository.ListAll(), null);

    // Upload hands the route's id on as a string; the note's key is an int.
    protected override dynamic GetTypedKey(dynamic key) => int.Parse(key);

    protected override bool SaveUpload(dynamic recordId, string fileName, string uploadType = null)
    {
        Note note = repository.Read(GetTypedKey(recordId));
        if (note == null)
            return false;
        note.FileName = fileName;
        return repository.Update(note) != null;
    }
}
