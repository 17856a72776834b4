// Stand-in for the Firebase Realtime Database server: keeps what is set, by path, in memory, and prints
// each write.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database;

public class FirebaseDatabase
{
    public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
    internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
    public DatabaseReference RootReference => new DatabaseReference(this, "");
}

public class DatabaseReference
{
    private readonly FirebaseDatabase database;
    private readonly string path;

    internal DatabaseReference(FirebaseDatabase database, string path)
    {
        this.database = database;
        this.path = path;
    }

    public DatabaseReference Child(string pathString) => new DatabaseReference(database, path == "" ? pathString : path + "/" + pathString);

    /// <summary>A child under a new key that sorts after the ones before it.</summary>
    public DatabaseReference Push() => Child($"{DateTime.UtcNow.Ticks:x}{database.values.Count:x4}");

    public Task SetValueAsync(object value)
    {
        database.values[path] = value;
        var shown = value is IDictionary<string, object> fields ? "{" + string.Join(", ", fields.Select(it => $"{it.Key}: {it.Value}")) + "}" : value;
        Console.WriteLine($"database: {path} = {shown}");
        return Task.CompletedTask;
    }
}
