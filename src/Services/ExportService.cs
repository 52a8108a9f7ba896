/*
 * Copies every FeedbackLodge row from ExternalDatabaseService into a standalone SQLite file under
 * AppDataDirectory/exports. It also lists the exported files with size, creation time and an
 * upload status read from each file, and passes a chosen file to the platform share sheet.
 * Exporting and listing build the same exports folder path, so listing finds exactly the files
 * that exporting writes.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using RuTIMS_GRM.Data;
using SQLite;

namespace RuTIMS_GRM.Services;

public class ExportService
{
    /// <summary>
    /// The data source for exports.
    /// </summary>
    private readonly ExternalDatabaseService _dbService;

    public ExportService(ExternalDatabaseService dbService)
    {
        _dbService = dbService;
    }

    /// <summary>
    /// Returns a tuple whose FilePath is non-null only on success; errors are reported through
    /// Message and never thrown.
    /// </summary>
    public async Task<(bool Success, string Message, string? FilePath)>
        ExportDatabaseByDbNameAsync(string dbName)
    {
        SQLiteAsyncConnection? exportDb = null;
        try
        {
            // Get all FeedbackLodge data from external db
            var feedbackList = await _dbService.GetAllFeedbackLodgeAsync();

            // A null or empty source table creates no folder and no file.
            if (feedbackList == null || feedbackList.Count == 0)
                return (false, "No records found to export.", null);

            // Build export folder path
            var exportsFolder = Path.Combine(FileSystem.AppDataDirectory, "exports");
            if (!Directory.Exists(exportsFolder))
                Directory.CreateDirectory(exportsFolder);

            // File name from dbName
            var fileName = $"{dbName}.db3";
            // For example, dbName "batch1" produces exports/batch1.db3; an existing file with that
            // name is deleted and replaced.
            var exportPath = Path.Combine(exportsFolder, fileName);

            // Delete if already exists
            if (File.Exists(exportPath))
                File.Delete(exportPath);

            // Create new db file and insert data
            exportDb = new SQLiteAsyncConnection(exportPath, true);
            await exportDb.CreateTableAsync<FeedbackLodge>();

            foreach (var item in feedbackList)
            {
                // Zeroing Id lets the new file's table assign its own keys, as the import path
                // also relies on; this changes only the in-memory list, not the source table.
                item.Id = 0;
            }

            // All rows go in one transaction, so a failure during insert leaves no partial rows.
            await exportDb.InsertAllAsync(feedbackList, runInTransaction: true); 

            // The connection is closed before the path is returned, so the file can be read or
            // shared immediately.
            await exportDb.CloseAsync();

            return (true, "Database exported successfully.", exportPath);
        }
        catch (Exception ex)
        {
            // The export file is closed on failure too, so it is not left open and locked.
            if (exportDb != null) await exportDb.CloseAsync();
            return (false, $"Export failed: {ex.Message}", null);
        }
    }

    /// <summary>
    /// Returns all exported database files from the exports folder.
    /// </summary>
    public async Task<List<ExportedDbInfo>> GetExportedDatabasesAsync()
    {
        var exportsFolder = Path.Combine(FileSystem.AppDataDirectory, "exports");
        if (!Directory.Exists(exportsFolder))
            return new List<ExportedDbInfo>();

        var files = Directory.GetFiles(exportsFolder, "*.db3");
        var result = new List<ExportedDbInfo>();

        foreach (var file in files)
        {
            // Stays false when the file cannot be read or has no rows.
            var isSynced = false;
            SQLiteAsyncConnection? db = null;
            try
            {
                db = new SQLiteAsyncConnection(file, true);
                // Upload status comes from the first row only; an empty table yields null, which
                // becomes false.
                var record = await db.Table<FeedbackLodge>().FirstOrDefaultAsync();
                isSynced = record?.IsSynced ?? false;
                await db.CloseAsync();
            }
            catch { if (db != null) await db.CloseAsync(); }

            result.Add(new ExportedDbInfo
            {
                FileName = Path.GetFileName(file),
                FilePath = file,
                ExportedAt = File.GetCreationTime(file),
                FileSizeKb = (int)(new FileInfo(file).Length / 1024),
                IsUploaded = isSynced
            });
        }

        // Newest exports come first, ordered by file creation time.
        return result.OrderByDescending(x => x.ExportedAt).ToList();
    }

    /// <summary>
    /// Opens the share sheet for a given exported file.
    /// </summary>
    public async Task ShareDatabaseAsync(string filePath)
    {
        // A missing file returns silently without opening the share sheet.
        if (!File.Exists(filePath)) return;

        await Share.RequestAsync(new ShareFileRequest
        {
            Title = "Share Database",
            File = new ShareFile(filePath)
        });
    }
}

/// <summary>
/// One row in the exported-files list; the three status properties derive a label, text color and
/// background color from IsUploaded.
/// </summary>
public class ExportedDbInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public DateTime ExportedAt { get; set; }
    public int FileSizeKb { get; set; }
    public bool IsUploaded { get; set; }

    public string StatusLabel => IsUploaded ? "Uploaded" : "Pending";
    public string StatusColor => IsUploaded ? "#2e7d32" : "#e65100";
    public string StatusBg => IsUploaded ? "#e8f5e9" : "#fff3e0";
}
