/*
 * Checks the SQL query builder against a real PostgreSQL server. PostgresCluster starts a private
 * cluster once for the test class, and each test reaches it through the view model or the
 * PostgreSQL provider. The view-model tests run the commands in order (test connection, generate
 * SQL from a question through the chat service, execute), each time waiting for the running status
 * prefix to clear. Generation reads the global chat URL, so the class joins the AIToolsStandIn
 * collection and calls standIn.Use before each view model. Schema tests call the provider
 * directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Npgsql;
using WhisperUI.Services;
using WhisperUI.Services.DatabaseProviders;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>
/// A PostgreSQL cluster of Debian's postgresql package, made in a temporary folder (initdb, as the
/// postgres user when run as root) and served on 127.0.0.1 at a free port, with a database "shop":
/// customers(id, name, city) and orders(id, customer_id → customers, amount).
/// </summary>
public sealed class PostgresCluster : IAsyncLifetime
{
    /// <summary>
    /// Written to the pw file for initdb and used as ConnectionString's default, so server and
    /// clients agree on it.
    /// </summary>
    public const string Password = "secret-pw";
    /// <summary>
    /// A per-instance temp folder holding the data directory, the socket, the server log and the
    /// password file; DisposeAsync removes it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "pg-tests-" + Guid.NewGuid().ToString("N"));
    string bin = "";
    public int Port { get; private set; }

    public async Task InitializeAsync()
    {
        // Picks the highest numbered version folder under /usr/lib/postgresql. Every folder name
        // there must parse as an integer, or int.Parse throws and the fixture fails.
        bin = Directory.GetDirectories("/usr/lib/postgresql").OrderBy(d => int.Parse(Path.GetFileName(d))).Last() + "/bin/";
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "pw"), Password);
        // initdb will not run as root, so the tools run as postgres through AsPostgres, and that
        // user must own the folder first.
        if (Environment.UserName == "root") Run("chown", "-R", "postgres:postgres", dir);
        AsPostgres(bin + "initdb", "-D", dir + "/data", "-U", "postgres", "--pwfile=" + dir + "/pw",
            "--auth-host=scram-sha-256", "--auth-local=trust", "-E", "UTF8");
        // Binding port 0 lets the OS pick a free port, which is read and then released for the
        // server to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // -w waits until the server accepts connections; -k puts the socket in the temp folder,
        // and listen_addresses keeps TCP on loopback.
        AsPostgres(bin + "pg_ctl", "-D", dir + "/data", "-l", dir + "/log", "-w", "start",
            "-o", $"-p {Port} -k {dir} -c listen_addresses=127.0.0.1");

        // Connects to the built-in postgres database first, since shop does not exist until this
        // command creates it.
        await using (var admin = new NpgsqlConnection(ConnectionString("postgres")))
        {
            await admin.OpenAsync();
            await new NpgsqlCommand("CREATE DATABASE shop", admin).ExecuteNonQueryAsync();
        }
        await using var shop = new NpgsqlConnection(ConnectionString("shop"));
        await shop.OpenAsync();
        // Three customers with ids 1, 2 and 3, and four orders, two of them for customer 1; the
        // counts asserted in the tests come from these rows.
        await new NpgsqlCommand(@"
            CREATE TABLE customers (id serial PRIMARY KEY, name varchar(50) NOT NULL, city text);
            CREATE TABLE orders (id serial PRIMARY KEY, customer_id integer NOT NULL REFERENCES customers(id), amount numeric(10,2));
            INSERT INTO customers (name, city) VALUES ('Ada', 'London'), ('Linus', 'Helsinki'), ('Grace', 'New York');
            INSERT INTO orders (customer_id, amount) VALUES (1, 10.50), (1, 20.00), (2, 5.25), (3, 99.99);", shop).ExecuteNonQueryAsync();
    }

    public Task DisposeAsync()
    {
        // Immediate mode skips a clean shutdown, which is enough because the folder is deleted
        // next.
        AsPostgres(bin + "pg_ctl", "-D", dir + "/data", "-m", "immediate", "-w", "stop");
        Directory.Delete(dir, true);
        return Task.CompletedTask;
    }

    public string ConnectionString(string database, string password = Password) =>
        $"Host=127.0.0.1;Port={Port};Database={database};Username=postgres;Password={password}";

    void AsPostgres(string tool, params string[] args)
    {
        // runuser runs the tool as postgres; the tool and its arguments follow "--".
        if (Environment.UserName == "root") Run("runuser", new[] { "-u", "postgres", "--", tool }.Concat(args).ToArray());
        else Run(tool, args);
    }

    static void Run(string tool, params string[] args)
    {
        var start = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = Process.Start(start)!;
        // Output is read asynchronously while error is read to its end, so neither pipe can fill
        // up and stall the process. Both texts go into the exception when the exit code is not
        // zero.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException($"{tool} failed: {error}{output.Result}");
    }
}

/// <summary>
/// Same collection as the organizer tests, so both share one AIToolsStandIn and never run in
/// parallel; the cluster comes in as a class fixture.
/// </summary>
[Collection(nameof(AIToolsStandIn))]
public class AISQLQueryBuilderTests(AIToolsStandIn standIn, PostgresCluster pg) : IClassFixture<PostgresCluster>
{
    /// <summary>
    /// Calls standIn.Use on every construction, which also undoes a chat URL that an earlier test
    /// left changed.
    /// </summary>
    AISQLQueryBuilderPageViewModel NewViewModel(string password = PostgresCluster.Password)
    {
        standIn.Use();
        return new AISQLQueryBuilderPageViewModel(IOC.Container.GetInstance<IAISQLQueryBuilderService>())
        {
            DatabaseType = DatabaseType.PostgreSQL,
            ServerAddress = "127.0.0.1",
            ServerPort = pg.Port.ToString(),
            DatabaseName = "shop",
            AuthTypeIndex = 1,
            Username = "postgres",
            Password = password
        };
    }

    /// <summary>
    /// Executes the command, then waits until StatusMessage leaves the runningStatus prefix shown
    /// while the command works.
    /// </summary>
    static void Run(AISQLQueryBuilderPageViewModel vm, System.Windows.Input.ICommand command, string runningStatus)
    {
        command.Execute(null);
        AIToolsStandIn.WaitFor(() => !vm.StatusMessage.StartsWith(runningStatus));
    }

    /// <summary>
    /// Fails the test with the status text as its message when the connection is not made.
    /// </summary>
    static AISQLQueryBuilderPageViewModel Connected(AISQLQueryBuilderPageViewModel vm)
    {
        Run(vm, vm.TestConnectionCommand, "Testing");
        Assert.True(vm.IsConnectionSuccessful, vm.StatusMessage);
        return vm;
    }

    [Fact]
    public void QuestionOverATableReturnsItsRows()
    {
        var vm = Connected(NewViewModel());
        Assert.Equal("Connected to PostgreSQL!", vm.StatusMessage);

        vm.NaturalLanguageQuery = "name and city of customers ordered by name";
        Run(vm, vm.GenerateSQLCommand, "Generating");
        Assert.Equal("SQL query generated successfully!", vm.StatusMessage);
        Assert.Equal("SELECT name, city FROM public.customers ORDER BY name;", vm.GeneratedSQL);

        Run(vm, vm.ExecuteSQLCommand, "Executing");
        Assert.Equal("Query executed successfully!", vm.StatusMessage);
        Assert.Equal("3 rows returned", vm.ResultsStatus);
        Assert.Equal(new[] { "name", "city" }, vm.ColumnHeaders);
        Assert.Equal(new[] { "Ada", "Grace", "Linus" }, vm.QueryResults.Select(r => r["name"]));
        // Text results are a tab-separated header, a line of 40 dashes, then one tab-separated
        // line per row; CRLF is normalized so the check holds on any OS.
        Assert.Equal("name\tcity\n" + new string('-', 40) + "\nAda\tLondon\nGrace\tNew York\nLinus\tHelsinki\n",
            vm.QueryResultsText.Replace("\r\n", "\n"));
    }

    [Fact]
    public void CountWithAConditionIsAnsweredFromTheDatabase()
    {
        var vm = Connected(NewViewModel());
        vm.NaturalLanguageQuery = "count of orders where customer_id is 1";
        Run(vm, vm.GenerateSQLCommand, "Generating");
        Assert.Equal("SELECT COUNT(*) AS count FROM public.orders WHERE customer_id = 1;", vm.GeneratedSQL);

        Run(vm, vm.ExecuteSQLCommand, "Executing");
        // PostgreSQL returns COUNT as bigint, hence the long 2.
        Assert.Equal(2L, Assert.Single(vm.QueryResults)["count"]);

        // A query past a leading comment, or one that opens with WITH, returns its rows too.
        vm.GeneratedSQL = "-- orders of the first customer\rWITH firsts AS (SELECT amount FROM orders WHERE customer_id = 1) SELECT COUNT(*) AS count FROM firsts";
        // The comment ends with a lone \r and the statement opens with WITH, yet it is still run
        // as a query that returns rows.
        Run(vm, vm.ExecuteSQLCommand, "Executing");
        Assert.Equal("1 rows returned", vm.ResultsStatus);
        Assert.Equal(2L, Assert.Single(vm.QueryResults)["count"]);
    }

    [Fact]
    public void NonQuerySqlReportsTheRowsItChanged()
    {
        var vm = Connected(NewViewModel());
        // Sets each amount to itself, so two rows count as affected while the data other tests
        // read stays the same.
        vm.GeneratedSQL = "UPDATE orders SET amount = amount WHERE customer_id = 1";
        Run(vm, vm.ExecuteSQLCommand, "Executing");
        Assert.Equal("2 rows affected", vm.ResultsStatus);
        // A statement that is not a query reports its affected rows and leaves no result grid.
        Assert.False(vm.HasQueryResults);
    }

    [Fact]
    public async Task GeneratedSqlComesOutOfItsFence()
    {
        // The schema read from the live database is what the service sends along with the
        // question.
        var schema = await new PostgreSQLDatabaseProvider().GetDatabaseSchemaAsync(pg.ConnectionString("shop"));
        standIn.Use();
        var sql = await IOC.Container.GetInstance<IAISQLQueryBuilderService>()
            .GenerateSQLAsync("first 2 customers", "SELECT", schema, DatabaseType.PostgreSQL);
        // Expects the bare statement, with no fence text around it.
        Assert.Equal("SELECT * FROM public.customers LIMIT 2;", sql);
    }

    [Fact]
    public async Task SchemaListsColumnsWithTheirKeys()
    {
        var schema = await new PostgreSQLDatabaseProvider().GetDatabaseSchemaAsync(pg.ConnectionString("shop"));

        // Keys are "TABLE:" plus the schema-qualified name. Each value lists the columns in table
        // order with upper-case type, key, nullability, default and foreign-key target.
        Assert.Equal(new[] { "TABLE:public.customers", "TABLE:public.orders" }, schema.Keys.Order());
        Assert.Equal(new[]
        {
            "id INTEGER PRIMARY KEY NOT NULL DEFAULT nextval('orders_id_seq'::regclass)",
            "customer_id INTEGER NOT NULL [FK -> public.customers.id]",
            "amount NUMERIC(10,2)"
        }, schema["TABLE:public.orders"]);
        // varchar(50) is reported under its full type name, with the length.
        Assert.Equal("name CHARACTER VARYING(50) NOT NULL", schema["TABLE:public.customers"][1]);
    }

    [Fact]
    public async Task EachColumnOfAMultiColumnForeignKeyNamesItsOwnTarget()
    {
        // A database of its own for this test, so shop's tables stay as the other tests expect.
        await using (var admin = new NpgsqlConnection(pg.ConnectionString("postgres")))
        {
            await admin.OpenAsync();
            await new NpgsqlCommand("CREATE DATABASE depot", admin).ExecuteNonQueryAsync();
        }
        await using (var depot = new NpgsqlConnection(pg.ConnectionString("depot")))
        {
            await depot.OpenAsync();
            await new NpgsqlCommand(@"
                CREATE TABLE bins (aisle integer, shelf integer, PRIMARY KEY (aisle, shelf));
                CREATE TABLE parcels (id integer PRIMARY KEY, aisle integer, shelf integer, FOREIGN KEY (aisle, shelf) REFERENCES bins (aisle, shelf));", depot).ExecuteNonQueryAsync();
        }

        var schema = await new PostgreSQLDatabaseProvider().GetDatabaseSchemaAsync(pg.ConnectionString("depot"));

        // Skip(1) passes over id; each column of the two-column key points to its own matching
        // column in bins.
        Assert.Equal(new[] { "aisle INTEGER [FK -> public.bins.aisle]", "shelf INTEGER [FK -> public.bins.shelf]" }, schema["TABLE:public.parcels"].Skip(1));
    }

    [Fact]
    public void WrongPasswordFailsTheConnection()
    {
        var vm = NewViewModel(password: "wrong");
        Run(vm, vm.TestConnectionCommand, "Testing");
        Assert.False(vm.IsConnectionSuccessful);
        // A failed connection keeps SQL generation unavailable.
        Assert.False(vm.CanGenerateSQL);
        Assert.StartsWith("Connection failed:", vm.StatusMessage);
        Assert.Contains("password authentication failed", vm.StatusMessage);
    }

    [Fact]
    public void UnreachableChatServiceGivesTheFallbackQueryOfTheFirstTable()
    {
        var vm = Connected(NewViewModel());
        // A local port where the test expects no chat service; it stays set until the next
        // NewViewModel calls standIn.Use.
        AppGlobalSettings.ChatbotServiceUrl = "http://127.0.0.1:9";
        vm.NaturalLanguageQuery = "show everything";
        Run(vm, vm.GenerateSQLCommand, "Generating");
        // With no chat answer, generation selects all columns of the first table, with quoted
        // identifiers and no semicolon, and that query still returns the three customers.
        Assert.Equal("SELECT * FROM \"public\".\"customers\"", vm.GeneratedSQL);

        Run(vm, vm.ExecuteSQLCommand, "Executing");
        Assert.Equal("3 rows returned", vm.ResultsStatus);
    }
}
