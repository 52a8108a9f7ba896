/*
 * Wraps a lazily opened SQLite connection to rutimsgrm_ex.db in a "databases" folder one level
 * above the app data directory. It offers FeedbackLodge insert, update, lookup by GrmCode, list,
 * clear, and an import that merges rows from another SQLite file. Every public method awaits init
 * first, which opens the connection and creates the table on first use.
 */
using RuTIMS_GRM.Data;
using SQLite;

namespace RuTIMS_GRM.Services;

public class ExternalDatabaseService
{
    /// <summary>
    /// Null until init runs; afterwards it is reused for all calls.
    /// </summary>
    SQLiteAsyncConnection _databaseEx;
    private readonly string _dbPathEx;
    public ExternalDatabaseService()
    {
        // The ".." places the databases folder beside AppDataDirectory rather than inside it.
        var dbDir = Path.Combine(FileSystem.AppDataDirectory, "..", "databases");
        if (!Directory.Exists(dbDir))
            Directory.CreateDirectory(dbDir);

        _dbPathEx = Path.Combine(dbDir, "rutimsgrm_ex.db");
    }

    /// <summary>
    /// Returns immediately once the connection exists, so table creation runs only on the first
    /// call.
    /// </summary>
    async Task init()
    {
        if (_databaseEx is not null)
            return;

        _databaseEx = new SQLiteAsyncConnection(_dbPathEx, true);

        await _databaseEx.CreateTableAsync<FeedbackLodge>();
    }

    public async Task<int> InsertFeedbackLodgeAsync(FeedbackLodge fl)
    {
        await init();
        return await _databaseEx.InsertAsync(fl);
    }

    public async Task<int> UpdateFeedbackLodgeAsync(FeedbackLodge fl)
    {
        await init();
        // sqlite-net matches the row by primary key, so fl.Id must identify an existing row.
        return await _databaseEx.UpdateAsync(fl);
    }

    /// <summary>
    /// Returns the first row with that code, or null if none exists.
    /// </summary>
    public async Task<FeedbackLodge?> GetFeedbackLodgeByGrmCodeAsync(string grmCode)
    {
        await init();
        return await _databaseEx.Table<FeedbackLodge>()
                               .Where(x => x.GrmCode == grmCode)
                               .FirstOrDefaultAsync();
    }

    public async Task<List<FeedbackLodge>> GetAllFeedbackLodgeAsync()
    {
        await init();
        return await _databaseEx.Table<FeedbackLodge>().ToListAsync();
    }

    public async Task clearTable()
    {
        await init();
        // Removes all FeedbackLodge rows inside a single transaction.
        await _databaseEx.RunInTransactionAsync(t => t.DeleteAll<FeedbackLodge>());
    }

    /// <summary>
    /// Merges rows by GrmCode. For example, an incoming row A with Id 7 overwrites a local row A
    /// with Id 3, keeping Id 3; an incoming row B with no local match is inserted with a fresh Id.
    /// Rows are written one by one, outside a transaction, so a failure partway leaves earlier rows
    /// applied. Errors are returned as a message.
    /// </summary>
    public async Task<(bool Success, string Message)> ImportExportedDbAsync(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
                return (false, "Exported file not found.");

            // Creates the destination table before any source row is read.
            await init(); // ensure destination table exists

            SQLiteAsyncConnection? sourceDb = null;
            try
            {
                // Open imported/exported db as source
                sourceDb = new SQLiteAsyncConnection(filePath , true);

                // Read all feedback rows from exported/imported db
                var incomingRecords = await sourceDb.Table<FeedbackLodge>().ToListAsync();

                // Move each row into default/current db
                foreach (var rec in incomingRecords)
                {
                    var existing = await _databaseEx.Table<FeedbackLodge>()
                                                  .Where(x => x.GrmCode == rec.GrmCode)
                                                  .FirstOrDefaultAsync();                   

                    if (existing != null)
                    {
                        // keep existing local primary key to avoid conflicts
                        rec.Id = existing.Id;
                        await _databaseEx.UpdateAsync(rec);
                    }
                    else
                    {
                        // let destination table assign new Id
                        rec.Id = 0;
                        await _databaseEx.InsertAsync(rec);
                    }
                }               
                
            }
            finally
            {
                if (sourceDb != null)
                    await sourceDb.CloseAsync();
            }

            return (true, "Imported successfully.");
        }
        catch (Exception ex)
        {
            return (false, $"Import failed: {ex.Message}");
        }
    }
}
