/*
 * Entity classes and the DDL the tests share. Each Tables array drops, recreates and fills one
 * table, so every test that passes it to Db.Open starts from the same rows.
 */
namespace TorvaLin.Sql.Tests
{
    public class Ticket
    {
        public int Id { get; set; }
        public string Tenant { get; set; }
        public int Rank { get; set; }
    }

    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Stock { get; set; }
        public decimal Price { get; set; }
        public DateTime Created { get; set; }
    }

    internal static class Tables
    {
        /// <summary>
        /// Tenant t1 has three rows (ranks 3, 1, 3) and t2 has one (rank 3); the ranks sum to 10,
        /// which the aggregate and filter tests rely on.
        /// </summary>
        public static readonly string[] Ticket =
        {
            "DROP TABLE IF EXISTS Ticket",
            "CREATE TABLE Ticket (Id int AUTO_INCREMENT PRIMARY KEY, Tenant varchar(10) NOT NULL, `Rank` int NOT NULL)",
            "INSERT INTO Ticket (Tenant, `Rank`) VALUES ('t1', 3), ('t1', 1), ('t2', 3), ('t1', 3)",
        };

        /// <summary>
        /// Only ink has zero stock, so stock above zero finds pen and pad, and the stocks sum to 5
        /// + 0 + 9 = 14.
        /// </summary>
        public static readonly string[] Product =
        {
            "DROP TABLE IF EXISTS Product",
            "CREATE TABLE Product (Id int AUTO_INCREMENT PRIMARY KEY, Name varchar(20) NOT NULL, Stock int NOT NULL, Price decimal(10,2) NOT NULL, Created datetime NOT NULL)",
            "INSERT INTO Product (Name, Stock, Price, Created) VALUES ('pen', 5, 1.50, '2026-01-02 00:00:00'), ('ink', 0, 7.25, '2026-01-03 00:00:00'), ('pad', 9, 3.00, '2026-01-04 12:30:00')",
        };
    }
}
