/*
 * Starts the web app, copies the configured API hosts and credentials into static fields, and
 * creates the SQLite database before serving requests.
 */
using EvneDor.Classes.Simulation;
using EvneDor.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();

var app = builder.Build();

// An absent setting keeps the field's current value here, unlike ClientSecret and Password, which
// become null.
SimulationsController.LoadTargetApi = app.Configuration["LoadTargetApi"] ?? SimulationsController.LoadTargetApi;
ProcessApi.EventPayApi = app.Configuration["EventPayApi"] ?? ProcessApi.EventPayApi;
SimulationsController.ClientSecret = app.Configuration["ClientSecret"];
SimulationsController.Password = app.Configuration["Password"];

using (var db = new EvneDor.Models.EvneDorContext())
{
    db.Database.EnsureCreated();
}

app.MapControllers();

app.Run();
