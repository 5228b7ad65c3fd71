/*
 * Walks through one session against MySQL. A first Mitaro runs schema.sql. A second Mitaro, given
 * a cache set on Book, is initialised and then adds, lists, pages, counts, sums, updates and
 * deletes books, and reads values back from the cache. Add, Update and Delete are each followed by
 * Flush before the results are read again.
 */
using TorvaLin.Sql;
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Repository;

var cs = Environment.GetEnvironmentVariable("TORVALIN_MYSQL")
    ?? "Server=127.0.0.1;Port=3307;Database=torvalin;Uid=torvalin;Pwd=torvalin;AllowLoadLocalInfile=true";

// The schema is applied first, so that Init below reads the Book table.
IMitaro setup = new Mitaro(DataBaseType.MySQL, cs);
setup.Init(out IMitaroContext setupContext, out _);
setupContext.ExecNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

IMitaro mitaro = new Mitaro(DataBaseType.MySQL, cs);
mitaro.SetCache(true);
// The true on the Code selector makes Code the cache key, so the lookups below take a code; Title
// and Price are the values kept. A set with no key makes AddCache throw.
mitaro.AddCache(new CacheSet<Book>(x => x.Code, true).Add(x => x.Title).Add(x => x.Price));
mitaro.Init(out IMitaroContext context, out IMitaroCache cache);

var dune = new Book { Code = "B4", Title = "Dune", Price = 9.90m, Stock = 4 };
context.Add(dune);
// Flush stores the added row and writes the generated key back into dune.Id, which the next line
// prints.
context.Flush();
Console.WriteLine($"added {dune.Title} with id {dune.Id}");

foreach (var book in context.FindList<Book>(x => x.Stock > 0))
    Console.WriteLine($"in stock: {book.Code} {book.Title} {book.Price}");

// Page 1 of size 2, with false ordering Price from high to low. total receives the count of every
// matching book, not just the two on the page.
var page = context.FindList(new List<System.Linq.Expressions.Expression<Func<Book, bool>>> { x => x.Price > 0 },
    new OrderExp<Book>(x => x.Price, false), 1, 2, out int total);
Console.WriteLine($"page 1 of {total} books by price: {string.Join(", ", page.Select(x => x.Title))}");
Console.WriteLine($"count {context.Count<Book>()}, stock {context.Sum<Book>(x => x.Stock)}");

dune.Stock = 10;
context.Update(dune);
context.Delete<Book>(x => x.Stock == 0);
context.Flush();
Console.WriteLine($"after update and delete: {string.Join(", ", context.FindList<Book>().Select(x => $"{x.Code}:{x.Stock}"))}");

// Read from the cache that Init loaded, not from the table.
Console.WriteLine($"cached B1: {cache.GetString<Book>("B1", x => x.Title)} at {cache.GetDecimal<Book>("B1", x => x.Price)}");

public class Book
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    public decimal Price { get; set; }
    public int Stock { get; set; }
}
