// Replaces the grievance server that RuTIMS_GRM calls, which can't be had on this machine. It
// answers the same paths under /api/CitizenFeedback/ whatever the request's host, from the data
// files in Data/ and from what it receives while it runs (kept in memory only).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using SQLite;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

JsonArray Load(string name) =>
    JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name)))!.AsArray();
string Now() => DateTime.Now.ToString("s");

var grievanceTypes = Load("grievance-types.json");
var offices = Load("offices.json");
var users = Load("users.json");
var grievances = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
foreach (var grievance in Load("grievances.json").Select(g => g!.AsObject()))
    grievances[(string)grievance["grmCode"]!] = grievance;
var lastId = grievances.Count;

var api = app.MapGroup("/api/CitizenFeedback");

api.MapGet("/get_grievance_type", () => grievanceTypes);

api.MapGet("/get_plrip_office_name", () => offices);

api.MapPost("/validate_user", (Credentials login) =>
{
    var user = users.FirstOrDefault(u =>
        string.Equals((string?)u!["email"], login.Email, StringComparison.OrdinalIgnoreCase) &&
        (string?)u["password"] == login.Password);
    return user is null
        ? Results.Json(new { success = "0", message = "Invalid email or password." })
        : Results.Json(new
        {
            success = "1",
            message = "Login Successful",
            user_type = (string?)user["user_type"],
            organization = (string?)user["organization"]
        });
});

// Each row of the uploaded app database is kept by its GRM code, registered now and Pending.
api.MapPost("/upload-db", async (IFormFile? file) =>
{
    if (file is null)
        return Results.BadRequest(new { success = false, message = "No file uploaded." });

    var path = Path.GetTempFileName();
    try
    {
        await using (var stream = File.Create(path))
            await file.CopyToAsync(stream);

        var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
        List<UploadedRow> rows;
        try
        {
            rows = db.Query<UploadedRow>("SELECT grm_code, grievanceType, description, office_code FROM table_feedback_lodge")
                     .Where(r => !string.IsNullOrWhiteSpace(r.GrmCode)).ToList();
        }
        finally
        {
            db.Close();
        }

        foreach (var row in rows)
        {
            grievances[row.GrmCode!] = new JsonObject
            {
                ["id"] = Interlocked.Increment(ref lastId),
                ["registered_date"] = Now(),
                ["office_name"] = (string?)offices.FirstOrDefault(o => (string?)o!["officeCode"] == row.OfficeCode)?["officeName"] ?? row.OfficeCode,
                ["grmCode"] = row.GrmCode,
                ["grievance"] = row.GrievanceType,
                ["grievance_desc"] = row.Description,
                ["status"] = "Pending",
                ["reminder"] = false,
                ["rem_clar_date"] = null,
                ["tookAction"] = false
            };
        }
        return Results.Json(new { success = true, insertedCount = rows.Count });
    }
    catch (SQLiteException ex)
    {
        return Results.BadRequest(new { success = false, message = $"Unreadable database: {ex.Message}" });
    }
    finally
    {
        File.Delete(path);
    }
}).DisableAntiforgery();

api.MapGet("/check_feedback", (string? grmCode) =>
    grmCode is not null && grievances.TryGetValue(grmCode, out var grievance)
        ? Results.Json(new { success = true, data = new[] { grievance } })
        : Results.Json(new { success = false, message = "No grievance found for this GRM code." }));

api.MapPost("/lodge_reminder", (ReminderRequest request) =>
{
    if (request.GrmCode is null || !grievances.TryGetValue(request.GrmCode, out var grievance))
        return Results.Json(new { success = false, message = "No grievance found for this GRM code." });

    grievance["reminder"] = true;
    grievance["rem_clar_date"] = Now();
    return Results.Json(new { success = true, message = "Reminder lodged.", grmCode = request.GrmCode });
});

app.Run();

record Credentials(string? Email, string? Password);

record ReminderRequest(string? GrmCode);

class UploadedRow
{
    [Column("grm_code")] public string? GrmCode { get; set; }
    [Column("grievanceType")] public string? GrievanceType { get; set; }
    [Column("description")] public string? Description { get; set; }
    [Column("office_code")] public string? OfficeCode { get; set; }
}
