/*
 * Keeps a local SQLite store of two reference lists, grievance types and office names. Each public
 * method first awaits Init, which opens the connection and creates both tables once, so callers
 * need no setup order. Lists are saved in bulk transactions, read back deduplicated in memory and
 * cleared with table-wide deletes; a refresh is delete then save.
 */
using Microsoft.Maui.Storage;
using RuTIMS_GRM.Data;
using SQLite;
using System.Linq;


namespace RuTIMS_GRM.Services;

public class InternalDatabaseService
{
    private SQLiteAsyncConnection _databaseIn;
    private readonly string _dbPathIn;

    public InternalDatabaseService()
    {
        // The databases folder sits one level above the app data directory and is created here if
        // absent.
        var basePath = Path.Combine(FileSystem.AppDataDirectory, "..", "databases");
        if (!Directory.Exists(basePath))
            Directory.CreateDirectory(basePath);

        _dbPathIn = Path.Combine(basePath, "rutimsgrm_in.db");
    }

    private async Task Init()
    {
        // One connection per service instance is made on first use and reused; the second argument
        // is sqlite-net's storeDateTimeAsTicks flag.
        if (_databaseIn != null) return;
        _databaseIn = new SQLiteAsyncConnection(_dbPathIn, true);
        await _databaseIn.CreateTableAsync<GrievanceTypeData>();
        await _databaseIn.CreateTableAsync<PlripOfficeNameData>();
    }
    public async Task<int> SaveGrievanceTypeAsync(List<GrievanceTypeData> gt)
    {
        await Init();
        // With runInTransaction, a failing row, such as a duplicate Id on the primary key, rolls
        // back the whole list; the result is the count of rows inserted.
        return await _databaseIn.InsertAllAsync(gt, runInTransaction: true);
    }

    public async Task<int> SavePlripOfficeNameAsync(List<PlripOfficeNameData> offices)
    {
        await Init();
        return await _databaseIn.InsertAllAsync(offices, runInTransaction: true);
    }
    public async Task<List<GrievanceTypeData>> GetDistinctGrievanceTypeAsync()
    {
        await Init();
        var items = await _databaseIn.Table<GrievanceTypeData>().ToListAsync();
        // Keeps the first row read for each distinct GrievanceType text, then orders by Id; rows
        // (1,A),(2,B),(3,A) give (1,A),(2,B).
        return items
            .GroupBy(g => g.GrievanceType)
            .Select(a => a.First())
            .OrderBy(gt => gt.Id)
            .ToList();
    }

    public async Task<List<PlripOfficeNameData>> GetDistinctPlripOfficeNameAsync()
    {
        await Init();
        var items = await _databaseIn.Table<PlripOfficeNameData>().ToListAsync();
        // Same first-per-key rule keyed on OfficeCode, but sorted by code, so offices sharing a
        // code collapse to whichever row was read first.
        return items
            .GroupBy(g => g.OfficeCode)
            .Select(a => a.First())
            .OrderBy(office => office.OfficeCode)
            .ToList();
    }

    public async Task<int> DeleteAllGrievanceTypeAsync()
    {
        await Init();
        return await _databaseIn.DeleteAllAsync<GrievanceTypeData>();
    }
    public async Task<int> DeleteAllPlripOfficeNameAsync()
    {
        await Init();
        return await _databaseIn.DeleteAllAsync<PlripOfficeNameData>();
    }

    public async Task ClearAllDataInAsync()
    {
        await Init();
        // The two tables are cleared by separate deletes, not inside one transaction.
        await DeleteAllGrievanceTypeAsync();
        await DeleteAllPlripOfficeNameAsync();
    }
}
