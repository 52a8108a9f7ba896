/*
 * Serves as both JSON item and SQLite row for an office; id, code and name keep matching names in
 * JSON and columns, and the server's id is the primary key.
 */
using System.Text.Json.Serialization;
using SQLite;

namespace RuTIMS_GRM.Data;
        public class PlripOfficeNameData
        {
            [JsonPropertyName("id")]
            [PrimaryKey]
            [Column("id")]
            public int Id { get; set; }

            [JsonPropertyName("officeCode")]
            [Column("officeCode")]
            public string OfficeCode { get; set; }

            [JsonPropertyName("officeName")]
            [Column("officeName")]
            public string OfficeName { get; set; }
        }
