/*
 * Serves as both JSON item and SQLite row for a grievance type; server field grievanceType1 lands
 * in column grievance_type, keyed by the server's id.
 */
using SQLite;
using System.Text.Json.Serialization;

namespace RuTIMS_GRM.Data;
        public class GrievanceTypeData
        {
            [JsonPropertyName("id")]
            [PrimaryKey]
            [Column("id")]
            public int Id { get; set; }

            [JsonPropertyName("grievanceType1")]
            [Column("grievance_type")]
            public string GrievanceType { get; set; }
        }
