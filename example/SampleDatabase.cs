/*
 * Builds a fresh SQLite file for the example. Any earlier file at the path is deleted, then one
 * batch command creates and fills the organisation, material, unit and requisition tables, and the
 * connection string is returned for the contexts to carry to the query service.
 */
using Microsoft.Data.Sqlite;
using System.IO;

namespace Example
{
    /// <summary>
    /// The account's database as the host would hold it: organisations, materials, units and requisitions.
    /// </summary>
    public static class SampleDatabase
    {
        /// <summary>
        /// Makes the database file anew and returns its connection string.
        /// </summary>
        public static string Create(string path)
        {
            // File.Delete does not throw when the file is missing, so the first run works too.
            File.Delete(path);
            string connectionString = "Data Source=" + path;
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // FMaterialId and FUnitId match the primary keys FMATERIALID and FUNITID
                // case-insensitively, which is how a select item such as FUnitId.FName finds
                // BD_UNIT; organisation 101 has parent 1.
                command.CommandText = @"
CREATE TABLE ORG_Organizations (FORGID INTEGER PRIMARY KEY, FNAME TEXT, FPARENTORGID INTEGER);
INSERT INTO ORG_Organizations VALUES (1, 'Northwind Group', 0), (101, 'Northwind Shanghai', 1), (2, 'Contoso Holdings', 0);
CREATE TABLE BD_MATERIAL (FMATERIALID INTEGER PRIMARY KEY, FNumber TEXT, FNAME TEXT, FSPECIFICATION TEXT);
INSERT INTO BD_MATERIAL VALUES (1, 'M001', 'Hex bolt', 'M8x40'), (2, 'M002', 'Ball bearing', '6204-2RS'), (3, 'M003', 'Copper wire', '2.5mm2');
CREATE TABLE BD_UNIT (FUNITID INTEGER PRIMARY KEY, FNAME TEXT);
INSERT INTO BD_UNIT VALUES (1, 'PCS'), (2, 'M');
CREATE TABLE PUR_Requisition (FID INTEGER, FENTRYID INTEGER, FDocumentStatus TEXT, FMaterialId INTEGER, FMaterialName TEXT,
    FMaterialModel TEXT, FUnitId INTEGER, FReqQty REAL, FArrivalDate TEXT);
INSERT INTO PUR_Requisition VALUES
    (1, 11, 'C', 1, 'Hex bolt', 'M8x40', 1, 500, '2027-01-15'),
    (1, 12, 'C', 2, 'Ball bearing', '6204-2RS', 1, 40, '2027-01-20'),
    (2, 21, 'Z', 3, 'Copper wire', '2.5mm2', 2, 300, '2027-02-01');";
                // One call runs every statement of the batch in order.
                command.ExecuteNonQuery();
            }
            return connectionString;
        }
    }
}
