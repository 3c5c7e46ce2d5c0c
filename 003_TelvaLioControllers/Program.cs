// Runs the MVC app; a bare path goes to DefaultController's Index action.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();

var app = builder.Build();
app.MapControllerRoute("default", "{controller=Default}/{action=Index}/{id?}");
app.Run();
