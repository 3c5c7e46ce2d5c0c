/*
 * Hosts the notes example. JSON goes through Newtonsoft, notes live in an in-memory database named
 * Notes that is lost on exit, and routes need both a controller and an action, as in
 * /Notes/Read/3.
 */
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddDbContext<NotesContext>(options => options.UseInMemoryDatabase("Notes"));

var app = builder.Build();
app.MapControllerRoute("default", "{controller}/{action}/{id?}");
app.Run();

public class Note
{
    public int Id { get; set; }
    public string Text { get; set; }
    public string FileName { get; set; }
}

public class NotesContext : DbContext
{
    public NotesContext(DbContextOptions<NotesContext> options) : base(options) { }
    public DbSet<Note> Notes { get; set; }
}
