using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();

var app = builder.Build();

using (var db = new EvneDor.Models.EvneDorContext())
{
    db.Database.EnsureCreated();
}

app.MapControllers();

app.Run();
