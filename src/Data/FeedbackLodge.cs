/*
 * Maps one row of the SQLite table table_feedback_lodge: a grievance with its text, an optional
 * document and photo stored inline as bytes beside their file names, an office code, a GPS fix,
 * optional contact details and a sync flag. GpsDate is a computed view over the stored gps_date
 * text and is not itself a column.
 */
using System.Globalization;
using SQLite;

namespace RuTIMS_GRM.Data;

[Table("table_feedback_lodge")]
public class FeedbackLodge
{
    /// <summary>
    /// AutoIncrement lets SQLite assign Id on insert when the record still holds the default value.
    /// </summary>
    [PrimaryKey, AutoIncrement, Column("id")]
    public int Id { get; set; }

    [Column("uuid")]
    public string? Uuid { get; set; }
    
    [Column("grm_code")]
    public string? GrmCode { get; set; }
    
    [Column("grievanceType")]
    public string? GrievanceType { get; set; }
    
    [Column("description")]
    public string? Description { get; set; }
    
    [Column("document_file_name")]
    public string? DocumentFileName { get; set; }
    
    [Column("document_bytes")]
    public byte[]? DocumentBytes { get; set; }
    
    [Column("photo_file_name")]
    public string? PhotoFileName { get; set; }
    
    [Column("photo_bytes")]
    public byte[]? PhotoBytes { get; set; }

    [Column("office_code")]
    public string? OfficeCode { get; set; }

    [Column("latitude")]
    public double? Latitude { get; set; }

    [Column("longitude")]
    public double? Longitude { get; set; }

    [Column("altitude")]
    public double? Altitude { get; set; }

    [Column("gps_date")]
    public string? GpsDateString { get; set; }

    /// <summary>
    /// Ignore keeps sqlite-net from mapping this typed property, so only GpsDateString reaches the
    /// database and both stay in step through this accessor.
    /// </summary>
    [Ignore]
    public DateTime? GpsDate
    {
        // Null or empty text gives null; otherwise the fixed invariant pattern is tried first,
        // then the text is read as a raw tick count, so "0" yields DateTime.MinValue while a
        // negative number or any other text yields null instead of throwing.
        get => string.IsNullOrEmpty(GpsDateString)
            ? null
            : DateTime.TryParseExact(GpsDateString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? parsed
                : long.TryParse(GpsDateString, out var ticks)
                    ? (ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks ? new DateTime(ticks) : (DateTime?)null)
                    : (DateTime?)null;
        // Writes whole seconds only, in the invariant culture the getter reads, so the fraction is
        // lost on a round trip and Kind comes back Unspecified.
        set => GpsDateString = value?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    [Column("reveal_personal_info")]
    public bool RevealPersonalInfo { get; set; }

    [Column("name")]
    public string? Name { get; set; }
    
    [Column("mobile_number")]
    public string? MobileNumber { get; set; }
    
    [Column("address")]
    public string? Address { get; set; }
    
    [Column("email")]
    public string? Email { get; set; }
    
    [Column("fax_number")]
    public string? FaxNumber { get; set; }
    
    [Column("is_synced")]
    public bool IsSynced { get; set; }
    
}
