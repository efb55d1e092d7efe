/*
 * Backs a page that turns a plain-language request into SQL through an injected AI query service,
 * runs that SQL against the chosen kind of database, and shows, exports or saves what comes back.
 * Every database call goes through CurrentDatabaseProvider, which is looked up again from
 * DatabaseType on each use. Each call also goes through BuildConnectionString, which reads the
 * connection fields as they stand, so an edit applies to the next command with no reconnect step.
 * Commands built at construction drive all the work, and each one reports through StatusMessage
 * and the progress fields. Connection profiles are kept as a JSON file in local app data, while
 * their passwords go to the Windows PasswordVault, keyed by profile name.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Windows.Storage;
using Windows.Security.Credentials;
using Windows.Storage.Pickers;
using WinRT.Interop;
using System.Text.Json;
using Microsoft.UI.Xaml.Media.Imaging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SixLabors.ImageSharp;
using System.Diagnostics;
using WhisperUI.Services;
using WhisperUI.Services.DatabaseProviders;

namespace WhisperUI
{
    /// <summary>
    /// Three groups of state are linked through computed flags: connection settings, generated SQL
    /// and query results. CanGenerateSQL needs a successful connection test and non-blank request
    /// text. CanExecuteSQL needs generated SQL and that same test. Each setter that feeds these
    /// flags raises their change notices by hand, because nothing else would tell the bindings.
    /// </summary>
    [Singleton]
    public class AISQLQueryBuilderPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The AI service. Its ConversationHelper holds the chat context that HasChatHistory and
        /// ChatHistoryCount read, so generation calls may add to it and ClearChatHistory empties
        /// it.
        /// </summary>
        private readonly IAISQLQueryBuilderService sqlQueryBuilderService;

        /// <summary>
        /// Commands are built first so they exist before anything binds to them. LoadProfilesAsync
        /// is started but not awaited, so the constructor returns before the profile file is read
        /// and Profiles fills in later. That method catches its own errors, so discarding its task
        /// loses no exception.
        /// </summary>
        public AISQLQueryBuilderPageViewModel(IAISQLQueryBuilderService sqlQueryBuilderService)
        {
            this.sqlQueryBuilderService = sqlQueryBuilderService;
            InitializeCommands();
            LoadSavedQueries();
            _ = LoadProfilesAsync();
        }

        // Connection Settings
        #region Connection Settings

        private const string ProfilesFileName = "aisqlquerybuilder_profiles.json";
        /// <summary>
        /// Every vault credential this page writes uses this resource name, with the profile name
        /// as the credential's user name. So there is at most one stored password per profile name.
        /// </summary>
        private const string PasswordVaultResourceName = "AISQLQueryBuilder";

        string _serverAddress = "localhost";
        public string ServerAddress
        {
            get => _serverAddress;
            set => Set(nameof(ServerAddress), ref _serverAddress, value);
        }

        string _databaseName = string.Empty;
        public string DatabaseName
        {
            get => _databaseName;
            set => Set(nameof(DatabaseName), ref _databaseName, value);
        }

        /// <summary>
        /// A value of 0 means integrated authentication and 1 means SQL credentials.
        /// BuildConnectionString passes AuthTypeIndex == 0 as its integrated flag, and
        /// ShowSQLCredentials shows the user and password fields only for 1. Any other value counts
        /// as non-integrated but still hides those fields.
        /// </summary>
        int _authTypeIndex = 0;
        public int AuthTypeIndex
        {
            get => _authTypeIndex;
            set
            {
                Set(nameof(AuthTypeIndex), ref _authTypeIndex, value);
                // ShowSQLCredentials is computed from this index and has no setter of its own, so
                // its change must be raised here or the credential fields would not show or hide.
                RaisePropertyChanged(nameof(ShowSQLCredentials));
            }
        }

        public Microsoft.UI.Xaml.Visibility ShowSQLCredentials => AuthTypeIndex == 1 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

        string _username = string.Empty;
        public string Username
        {
            get => _username;
            set => Set(nameof(Username), ref _username, value);
        }

        string _password = string.Empty;
        public string Password
        {
            get => _password;
            set => Set(nameof(Password), ref _password, value);
        }

        /// <summary>
        /// Kept as text and passed unchanged to the provider's BuildConnectionString. An empty
        /// value means no port was typed, and the DatabaseType setter uses that case to fill in the
        /// provider's default.
        /// </summary>
        string _serverPort = string.Empty;
        public string ServerPort
        {
            get => _serverPort;
            set => Set(nameof(ServerPort), ref _serverPort, value);
        }

        /// <summary>
        /// Chooses, through DatabaseProviderFactory, the provider used for every connection test,
        /// schema read, query, non-query and connection string on this page.
        /// </summary>
        private DatabaseType _databaseType = DatabaseType.MSSQL;
        public DatabaseType DatabaseType
        {
            get => _databaseType;
            set
            {
                Set(nameof(DatabaseType), ref _databaseType, value);
                // DatabaseTypeIndex and DefaultPortForDatabaseType are both derived from this
                // field, so their notices are raised here alongside its own.
                RaisePropertyChanged(nameof(DatabaseTypeIndex));
                RaisePropertyChanged(nameof(DefaultPortForDatabaseType));
                // Update port field with default if empty
                if (string.IsNullOrWhiteSpace(ServerPort))
                {
                    // This runs only while the port is blank, so a port the user typed, or one
                    // that came from a profile, survives a change of database kind. The new value
                    // is the new provider's DefaultPort as text.
                    ServerPort = DefaultPortForDatabaseType;
                }
            }
        }

        /// <summary>
        /// Bridges a selector's index to the enum with a plain cast, so the selector's item order
        /// must match the numeric order of the DatabaseType values. An out-of-range index is cast
        /// without a check and reaches DatabaseProviderFactory as it is.
        /// </summary>
        public int DatabaseTypeIndex
        {
            get => (int)_databaseType;
            set => DatabaseType = (DatabaseType)value;
        }

        public string DefaultPortForDatabaseType => DatabaseProviderFactory.GetProvider(DatabaseType).DefaultPort.ToString();

        /// <summary>
        /// Resolved anew on every read, so a method that reads it several times, as
        /// TestConnectionAsync does, gets the provider for whatever DatabaseType holds at that
        /// moment.
        /// </summary>
        private IDatabaseProvider CurrentDatabaseProvider => DatabaseProviderFactory.GetProvider(DatabaseType);

        // Profile Management
        private ObservableCollection<AISQLConnectionProfile> _profiles = new();
        public ObservableCollection<AISQLConnectionProfile> Profiles
        {
            get => _profiles;
            set => Set(nameof(Profiles), ref _profiles, value);
        }

        private AISQLConnectionProfile? _selectedProfile;
        /// <summary>
        /// Selecting a profile copies all its fields into the connection settings through
        /// LoadProfile. Setting the selection to null leaves the current settings in place.
        /// DeleteProfileAsync relies on this when it clears the selection after removing a profile.
        /// </summary>
        public AISQLConnectionProfile? SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                Set(nameof(SelectedProfile), ref _selectedProfile, value);
                if (value != null)
                {
                    LoadProfile(value);
                }
            }
        }

        private string _profileName = string.Empty;
        public string ProfileName
        {
            get => _profileName;
            set => Set(nameof(ProfileName), ref _profileName, value);
        }

        private bool _isConnectionSuccessful = false;
        /// <summary>
        /// Set to true by a connection test that completes and to false by one that throws. It
        /// gates generation and execution through CanGenerateSQL and CanExecuteSQL. Editing the
        /// connection fields afterwards does not reset it.
        /// </summary>
        public bool IsConnectionSuccessful
        {
            get => _isConnectionSuccessful;
            set
            {
                Set(nameof(IsConnectionSuccessful), ref _isConnectionSuccessful, value);
                RaisePropertyChanged(nameof(ConnectionDisplayText));
                RaisePropertyChanged(nameof(CanGenerateSQL));
                RaisePropertyChanged(nameof(CanExecuteSQL));
            }
        }

        /// <summary>
        /// Only the IsConnectionSuccessful setter raises this property's change notice. So the
        /// database and server names shown are the ones read at the last connection test, not any
        /// later edits.
        /// </summary>
        public string ConnectionDisplayText => IsConnectionSuccessful 
            ? $"Connected to {DatabaseName} on {ServerAddress}" 
            : "Not connected - Click Settings to configure";

        #endregion

        // Natural Language Query
        #region Natural Language Query

        string _naturalLanguageQuery = string.Empty;
        public string NaturalLanguageQuery
        {
            get => _naturalLanguageQuery;
            set
            {
                Set(nameof(NaturalLanguageQuery), ref _naturalLanguageQuery, value);
                RaisePropertyChanged(nameof(CanGenerateSQL));
            }
        }

        private int _queryTypeIndex = 0;
        /// <summary>
        /// An index into the six statement kinds of GetQueryTypeFromIndex, where 0 is SELECT. It
        /// reaches the AI service and saved queries as the matching text, not as a number.
        /// </summary>
        public int QueryTypeIndex
        {
            get => _queryTypeIndex;
            set => Set(nameof(QueryTypeIndex), ref _queryTypeIndex, value);
        }

        public bool CanGenerateSQL => !string.IsNullOrWhiteSpace(NaturalLanguageQuery) && IsConnectionSuccessful;

        string _generatedSQL = string.Empty;
        public string GeneratedSQL
        {
            get => _generatedSQL;
            set
            {
                Set(nameof(GeneratedSQL), ref _generatedSQL, value);
                RaisePropertyChanged(nameof(HasGeneratedSQL));
                RaisePropertyChanged(nameof(CanExecuteSQL));
            }
        }

        public bool HasGeneratedSQL => !string.IsNullOrWhiteSpace(GeneratedSQL);

        #endregion

        // Query Results
        #region Query Results

        private ObservableCollection<Dictionary<string, object>> _queryResults = new();
        /// <summary>
        /// Each row maps a column name to the value the provider returned. ColumnHeaders holds the
        /// column order, and the text view, CSV and Excel output walk ColumnHeaders rather than the
        /// dictionary keys, so columns keep the query's order.
        /// </summary>
        public ObservableCollection<Dictionary<string, object>> QueryResults
        {
            get => _queryResults;
            set => Set(nameof(QueryResults), ref _queryResults, value);
        }

        private ObservableCollection<string> _columnHeaders = new();
        public ObservableCollection<string> ColumnHeaders
        {
            get => _columnHeaders;
            set => Set(nameof(ColumnHeaders), ref _columnHeaders, value);
        }

        public bool CanExecuteSQL => HasGeneratedSQL && IsConnectionSuccessful;

        /// <summary>
        /// Adding to or clearing QueryResults does not raise this property's change. Each method
        /// that refills or clears the rows raises HasQueryResults and QueryResultsText itself.
        /// </summary>
        public bool HasQueryResults => QueryResults?.Any() == true;

        /// <summary>
        /// Whether there is conversation history
        /// </summary>
        public bool HasChatHistory => sqlQueryBuilderService.ConversationHelper.MessageCount > 0;

        /// <summary>
        /// Number of messages in conversation history
        /// </summary>
        public int ChatHistoryCount => sqlQueryBuilderService.ConversationHelper.MessageCount;

        /// <summary>
        /// Builds a tab-separated text view: a header line, a rule of 20 dashes per column, then
        /// one line per row. For example, three columns give a 60-dash rule. The view is rebuilt
        /// from scratch on every read, so large result sets are re-joined each time the text is
        /// bound.
        /// </summary>
        public string QueryResultsText
        {
            get
            {
                if (!HasQueryResults) return string.Empty;

                var result = new StringBuilder();
                result.AppendLine(string.Join("\t", ColumnHeaders));
                result.AppendLine(new string('-', ColumnHeaders.Count * 20));

                foreach (var row in QueryResults)
                {
                    var values = ColumnHeaders.Select(h => 
                    {
                        // A row that lacks a header's key gives an empty cell here instead of
                        // throwing, and a null value also becomes empty.
                        if (!row.ContainsKey(h)) return "";
                        return row[h]?.ToString() ?? "";
                    });
                    result.AppendLine(string.Join("\t", values));
                }

                return result.ToString();
            }
        }

        private string _resultsStatus = string.Empty;
        public string ResultsStatus
        {
            get => _resultsStatus;
            set => Set(nameof(ResultsStatus), ref _resultsStatus, value);
        }

        #endregion

        // Execution State
        #region Execution State

        private bool _isExecutingQuery = false;
        public bool IsExecutingQuery
        {
            get => _isExecutingQuery;
            set => Set(nameof(IsExecutingQuery), ref _isExecutingQuery, value);
        }

        private double _progressValue = 0;
        public double ProgressValue
        {
            get => _progressValue;
            set => Set(nameof(ProgressValue), ref _progressValue, value);
        }

        private bool _showProgress = false;
        public bool ShowProgress
        {
            get => _showProgress;
            set => Set(nameof(ShowProgress), ref _showProgress, value);
        }

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set => Set(nameof(StatusMessage), ref _statusMessage, value);
        }

        private string _executionTime = string.Empty;
        public string ExecutionTime
        {
            get => _executionTime;
            set => Set(nameof(ExecutionTime), ref _executionTime, value);
        }

        /// <summary>
        /// An optional indicator that is started and stopped only around SQL generation. Every use
        /// is null-checked, so generation works when nothing has assigned it.
        /// </summary>
        public IRelativeProgressBar? RelativeProgress { get; set; }

        #endregion

        // Commands
        #region Commands

        public ICommand TestConnectionCommand { get; private set; } = null!;
        public ICommand GenerateSQLCommand { get; private set; } = null!;
        public ICommand CopySQLCommand { get; private set; } = null!;
        public ICommand ExecuteSQLCommand { get; private set; } = null!;
        public ICommand ExplainSQLCommand { get; private set; } = null!;
        public ICommand ExportCSVCommand { get; private set; } = null!;
        public ICommand ExportJSONCommand { get; private set; } = null!;
        public ICommand ExportExcelCommand { get; private set; } = null!;
        public ICommand ClearAllCommand { get; private set; } = null!;
        public ICommand SaveQueryCommand { get; private set; } = null!;
        public ICommand LoadQueryCommand { get; private set; } = null!;
        public ICommand SaveProfileCommand { get; private set; } = null!;
        public ICommand DeleteProfileCommand { get; private set; } = null!;
        public ICommand SetQueryTypeCommand { get; private set; } = null!;
        public ICommand ClearChatHistoryCommand { get; private set; } = null!;

        /// <summary>
        /// Each async command wraps its task method in an async lambda, so SimpleCommand fires it
        /// and does not wait. The three export commands share ExportResultsAsync and differ only in
        /// the format key that chooses the picker type and the writer.
        /// </summary>
        private void InitializeCommands()
        {
            TestConnectionCommand = new SimpleCommand(async _ => await TestConnectionAsync());
            GenerateSQLCommand = new SimpleCommand(async _ => await GenerateSQLAsync());
            CopySQLCommand = new SimpleCommand(_ => CopySQLToClipboard());
            ExecuteSQLCommand = new SimpleCommand(async _ => await ExecuteSQLAsync());
            ExplainSQLCommand = new SimpleCommand(async _ => await ExplainSQLAsync());
            ExportCSVCommand = new SimpleCommand(async _ => await ExportResultsAsync("csv"));
            ExportJSONCommand = new SimpleCommand(async _ => await ExportResultsAsync("json"));
            ExportExcelCommand = new SimpleCommand(async _ => await ExportResultsAsync("excel"));
            ClearAllCommand = new SimpleCommand(_ => ClearAll());
            SaveQueryCommand = new SimpleCommand(async _ => await SaveQueryAsync());
            LoadQueryCommand = new SimpleCommand(async _ => await LoadQueryAsync());
            SaveProfileCommand = new SimpleCommand(async _ => await SaveProfileAsync());
            DeleteProfileCommand = new SimpleCommand(async _ => await DeleteProfileAsync());
            SetQueryTypeCommand = new SimpleCommand(p => SetQueryType(p));
            ClearChatHistoryCommand = new SimpleCommand(_ => ClearChatHistory());
        }

        /// <summary>
        /// Accepts the index as a string command parameter, the way a XAML CommandParameter passes
        /// it. A non-string or non-numeric parameter leaves QueryTypeIndex unchanged. A numeric
        /// value outside 0 to 5 is stored and later maps to SELECT.
        /// </summary>
        private void SetQueryType(object? parameter)
        {
            if (parameter is string paramString && int.TryParse(paramString, out int index))
            {
                QueryTypeIndex = index;
            }
        }

        #endregion

        #region Connection Methods

        /// <summary>
        /// Progress steps of 25, 50 and 100 mark building the string, awaiting the provider's test,
        /// and finishing. The finally block hides and zeroes the bar whether or not anything threw.
        /// An exception from building the string or from the test sets IsConnectionSuccessful to
        /// false and shows the exception message; a test that returns false also clears it.
        /// </summary>
        private async Task TestConnectionAsync()
        {
            StatusMessage = $"Testing {CurrentDatabaseProvider.DisplayName} connection...";
            ShowProgress = true;
            ProgressValue = 25;

            try
            {
                var connectionString = BuildConnectionString();
                ProgressValue = 50;

                var success = await CurrentDatabaseProvider.TestConnectionAsync(connectionString);
                ProgressValue = 100;

                IsConnectionSuccessful = success;
                StatusMessage = success
                    ? $"Connected to {CurrentDatabaseProvider.DisplayName}!"
                    : $"Connection to {CurrentDatabaseProvider.DisplayName} failed";
            }
            catch (Exception ex)
            {
                IsConnectionSuccessful = false;
                StatusMessage = $"Connection failed: {ex.Message}";
            }
            finally
            {
                ShowProgress = false;
                ProgressValue = 0;
            }
        }

        #endregion

        #region SQL Generation Methods

        /// <summary>
        /// The schema is fetched first so the AI call can use real table and column names, then the
        /// request text, query kind, schema and database kind are handed on. A schema failure does
        /// not stop generation: GetDatabaseSchemaAsync returns an empty map and writes its error to
        /// StatusMessage, and this method then overwrites that message with its own outcome.
        /// </summary>
        private async Task GenerateSQLAsync()
        {
            if (string.IsNullOrWhiteSpace(NaturalLanguageQuery)) return;

            StatusMessage = "Generating SQL query...";
            ShowProgress = true;
            ProgressValue = 25;
            RelativeProgress?.Start();

            try
            {
                var schema = await GetDatabaseSchemaAsync();
                ProgressValue = 50;

                var queryType = GetQueryTypeFromIndex(QueryTypeIndex);
                GeneratedSQL = await GenerateSQLFromNaturalLanguage(NaturalLanguageQuery, queryType, schema);
                ProgressValue = 100;

                // Update chat history indicator
                RaisePropertyChanged(nameof(HasChatHistory));
                RaisePropertyChanged(nameof(ChatHistoryCount));

                StatusMessage = "SQL query generated successfully!";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to generate SQL: {ex.Message}";
            }
            finally
            {
                ShowProgress = false;
                ProgressValue = 0;
                RelativeProgress?.Stop();
            }
        }

        /// <summary>
        /// Any exception from the AI service is swallowed here and replaced by
        /// GenerateFallbackSQL's output. So GenerateSQLAsync's catch never sees an AI failure, and
        /// the success message is shown together with the fallback text.
        /// </summary>
        private async Task<string> GenerateSQLFromNaturalLanguage(string input, string queryType, Dictionary<string, List<string>> schema)
        {
            try
            {
                return await sqlQueryBuilderService.GenerateSQLAsync(input, queryType, schema, DatabaseType);
            }
            catch (Exception)
            {
                // Fallback to basic SQL generation if AI fails
                return GenerateFallbackSQL(input, queryType, schema);
            }
        }

        /// <summary>
        /// Matches keyword groups by substring in the lowercased request, in a fixed order: read
        /// words, then insert, update and delete words, and the first group that matches wins. Only
        /// the read branch builds runnable SQL, selecting every column from the first key the
        /// schema dictionary enumerates, each part in the current database's identifier quotes.
        /// Every other outcome is SQL comment text. Example: "target rows" contains "get", so it
        /// counts as a read. With SQL Server and a schema whose first key is TABLE:dbo.Orders, it
        /// gives SELECT * FROM [dbo].[Orders].
        /// </summary>
        private string GenerateFallbackSQL(string input, string queryType, Dictionary<string, List<string>> schema)
        {
            var lowerInput = input.ToLower();

            if (lowerInput.Contains("select") || lowerInput.Contains("show") || lowerInput.Contains("get") || lowerInput.Contains("list"))
            {
                if (schema.Any())
                {
                    var firstTable = schema.Keys.FirstOrDefault();
                    if (firstTable != null)
                    {
                        // Keys read "KIND:schema.name": the kind is dropped and each part quoted
                        // for the current database.
                        var (prefix, suffix) = CurrentDatabaseProvider.GetIdentifierQuotes();
                        var name = firstTable.Substring(firstTable.IndexOf(':') + 1);
                        return $"SELECT * FROM {string.Join(".", name.Split('.').Select(part => prefix + part + suffix))}";
                    }
                }
                return $"-- SELECT query\n-- Please specify the table name";
            }
            else if (lowerInput.Contains("insert") || lowerInput.Contains("add") || lowerInput.Contains("create new"))
            {
                return $"-- INSERT query\n-- Please specify the table and columns to insert";
            }
            else if (lowerInput.Contains("update") || lowerInput.Contains("modify") || lowerInput.Contains("change"))
            {
                return $"-- UPDATE query\n-- Please specify the table, columns, and conditions";
            }
            else if (lowerInput.Contains("delete") || lowerInput.Contains("remove"))
            {
                return $"-- DELETE query\n-- Please specify the table and conditions";
            }

            return $"-- Generated SQL query\n-- Based on: {input}";
        }

        /// <summary>
        /// Maps QueryTypeIndex to the text sent to the AI service and stored in saved queries, and
        /// any index outside 0 to 5 becomes SELECT. LoadQueryAsync reverses this with its own array
        /// in the same order, so the two lists must be changed together.
        /// </summary>
        private string GetQueryTypeFromIndex(int index)
        {
            return index switch
            {
                0 => "SELECT",
                1 => "INSERT",
                2 => "UPDATE",
                3 => "DELETE",
                4 => "CREATE TABLE",
                5 => "ALTER TABLE",
                _ => "SELECT"
            };
        }

        /// <summary>
        /// Returns the provider's map from table name to column names. On any error it keeps the
        /// empty map created up front and puts the error text in StatusMessage, so a schema failure
        /// reaches the caller as an empty schema rather than an exception.
        /// </summary>
        private async Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync()
        {
            var schema = new Dictionary<string, List<string>>();

            try
            {
                var connectionString = BuildConnectionString();
                schema = await CurrentDatabaseProvider.GetDatabaseSchemaAsync(connectionString);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error getting schema: {ex.Message}";
            }

            return schema;
        }

        #endregion

        #region SQL Execution Methods

        /// <summary>
        /// Chooses between the row-returning call and the non-query call by whether the SQL, past
        /// leading comments, starts with SELECT or WITH, ignoring case. The stopwatch starts before
        /// the connection string is built and is read in finally, so ExecutionTime covers the whole
        /// attempt, failed ones included.
        /// </summary>
        private async Task ExecuteSQLAsync()
        {
            if (string.IsNullOrWhiteSpace(GeneratedSQL)) return;

            var stopwatch = Stopwatch.StartNew();
            StatusMessage = $"Executing query on {CurrentDatabaseProvider.DisplayName}...";
            ShowProgress = true;
            ProgressValue = 25;
            IsExecutingQuery = true;

            try
            {
                var connectionString = BuildConnectionString();
                ProgressValue = 50;

                // Determine if it's a SELECT query, or one that opens with WITH, after any leading comments
                var statement = System.Text.RegularExpressions.Regex.Replace(GeneratedSQL, @"^(\s*(--[^\r\n]*|/\*.*?\*/))*\s*", "", System.Text.RegularExpressions.RegexOptions.Singleline);
                if (statement.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) || statement.StartsWith("WITH", StringComparison.OrdinalIgnoreCase))
                {
                    // The previous grid is cleared only after this call returns, so a query that
                    // throws leaves the earlier rows and headers on screen.
                    var (columns, rows) = await CurrentDatabaseProvider.ExecuteQueryAsync(connectionString, GeneratedSQL);
                    ProgressValue = 75;

                    // Clear previous results
                    QueryResults.Clear();
                    ColumnHeaders.Clear();

                    // Add columns
                    foreach (var column in columns)
                    {
                        ColumnHeaders.Add(column);
                    }

                    // Add results
                    foreach (var row in rows)
                    {
                        QueryResults.Add(row);
                    }

                    ResultsStatus = $"{QueryResults.Count} rows returned";
                    // The collections were changed in place rather than replaced, so these derived
                    // properties need their notices raised here.
                    RaisePropertyChanged(nameof(QueryResultsText));
                    RaisePropertyChanged(nameof(HasQueryResults));
                }
                else
                {
                    // Execute non-query SQL (INSERT, UPDATE, DELETE, etc.)
                    var rowsAffected = await CurrentDatabaseProvider.ExecuteNonQueryAsync(connectionString, GeneratedSQL);
                    // The non-query path clears the rows but not ColumnHeaders. The headers from
                    // the last SELECT therefore stay until the next SELECT or ClearAll.
                    ResultsStatus = $"{rowsAffected} rows affected";

                    // Clear results for non-select queries
                    QueryResults.Clear();
                    RaisePropertyChanged(nameof(QueryResultsText));
                    RaisePropertyChanged(nameof(HasQueryResults));
                }

                ProgressValue = 100;
                StatusMessage = "Query executed successfully!";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Query execution failed: {ex.Message}";
                // On failure the exception text also fills ResultsStatus, replacing the row count
                // or affected count from the previous run.
                ResultsStatus = ex.Message;
            }
            finally
            {
                stopwatch.Stop();
                ExecutionTime = $"Execution time: {stopwatch.ElapsedMilliseconds}ms";
                ShowProgress = false;
                ProgressValue = 0;
                IsExecutingQuery = false;
            }
        }

        /// <summary>
        /// Builds a text summary from AnalyzeQueryType and EstimateComplexity plus fixed advice
        /// lines. It makes no database or AI call, so it does not depend on a successful connection
        /// test.
        /// </summary>
        private async Task ExplainSQLAsync()
        {
            if (string.IsNullOrWhiteSpace(GeneratedSQL)) return;

            StatusMessage = "Analyzing SQL query...";
            var explanation = new StringBuilder();
            explanation.AppendLine("SQL Query Analysis:");
            explanation.AppendLine();
            explanation.AppendLine($"This query appears to be a: {AnalyzeQueryType(GeneratedSQL)}");
            explanation.AppendLine($"Estimated complexity: {EstimateComplexity(GeneratedSQL)}");
            explanation.AppendLine();
            explanation.AppendLine("Recommendations:");
            explanation.AppendLine("- Consider adding indexes for better performance");
            explanation.AppendLine("- Use parameterized queries to prevent SQL injection");
            explanation.AppendLine("- Test the query on a small dataset first");

            StatusMessage = "Analysis complete - see explanation";
        }

        /// <summary>
        /// Looks only at the leading keyword after trimming and upper-casing, checked in the order
        /// listed. Anything else, including ALTER TABLE and SQL that opens with a comment, is
        /// reported as a generic statement.
        /// </summary>
        private string AnalyzeQueryType(string sql)
        {
            var upperSql = sql.TrimStart().ToUpper();
            if (upperSql.StartsWith("SELECT")) return "SELECT query (data retrieval)";
            if (upperSql.StartsWith("INSERT")) return "INSERT query (data insertion)";
            if (upperSql.StartsWith("UPDATE")) return "UPDATE query (data modification)";
            if (upperSql.StartsWith("DELETE")) return "DELETE query (data deletion)";
            if (upperSql.StartsWith("CREATE TABLE")) return "CREATE TABLE query (table creation)";
            return "SQL statement";
        }

        /// <summary>
        /// Adds weights for keywords found anywhere in the text, case-sensitively, then buckets the
        /// sum: 0 to 2 is Low, 3 to 5 is Medium, and 6 or more is High. The last check looks for
        /// the bare substring IN, which also occurs inside JOIN, so a JOIN adds 4 in all. For
        /// example, a query with JOIN, WHERE and ORDER BY scores 2+2+1+1 = 6, which is High.
        /// </summary>
        private string EstimateComplexity(string sql)
        {
            int score = 0;
            if (sql.Contains("JOIN")) score += 2;
            if (sql.Contains("GROUP BY")) score += 2;
            if (sql.Contains("ORDER BY")) score += 1;
            if (sql.Contains("WHERE")) score += 1;
            if (sql.Contains("HAVING")) score += 1;
            if (sql.Contains("UNION")) score += 2;
            if (sql.Contains("SUBQUERY") || sql.Contains("EXISTS") || sql.Contains("IN")) score += 2;

            return score <= 2 ? "Low" : score <= 5 ? "Medium" : "High";
        }

        /// <summary>
        /// Puts the SQL on the Windows clipboard as a text-only DataPackage. When GeneratedSQL is
        /// blank it does nothing and the status is not changed.
        /// </summary>
        private void CopySQLToClipboard()
        {
            if (string.IsNullOrWhiteSpace(GeneratedSQL)) return;

            var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dataPackage.SetText(GeneratedSQL);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
            StatusMessage = "SQL copied to clipboard!";
        }

        /// <summary>
        /// Gives the picker a single file type and a timestamped name based on the format key, then
        /// writes the picked file with the matching writer. A cancelled picker returns a null file
        /// and leaves StatusMessage as it was. An error from either the picker or the writer
        /// becomes an export-failed message.
        /// </summary>
        private async Task ExportResultsAsync(string format)
        {
            if (!HasQueryResults) return;

            try
            {
                var savePicker = new FileSavePicker();

                switch (format.ToLower())
                {
                    case "csv":
                        savePicker.FileTypeChoices.Add("CSV File", new List<string> { ".csv" });
                        // The name uses local time at second resolution, so two exports in the
                        // same second suggest the same file name.
                        savePicker.SuggestedFileName = $"query_results_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                        break;
                    case "json":
                        savePicker.FileTypeChoices.Add("JSON File", new List<string> { ".json" });
                        savePicker.SuggestedFileName = $"query_results_{DateTime.Now:yyyyMMdd_HHmmss}.json";
                        break;
                    case "excel":
                        savePicker.FileTypeChoices.Add("Excel File", new List<string> { ".xlsx" });
                        savePicker.SuggestedFileName = $"query_results_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";
                        break;
                }

                // In a desktop WinUI app a FileSavePicker must be given a window handle through
                // InitializeWithWindow before PickSaveFileAsync, or the pick call fails.
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(new Microsoft.UI.Xaml.Window());
                WinRT.Interop.InitializeWithWindow.Initialize(savePicker, hwnd);

                var file = await savePicker.PickSaveFileAsync();

                if (file != null)
                {
                    await WriteResultsToFile(file, format);
                    StatusMessage = $"Results exported to {file.Name}";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Export failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Compares the lowercased key the same way ExportResultsAsync does, so both switches must
        /// list the same format keys.
        /// </summary>
        private async Task WriteResultsToFile(StorageFile file, string format)
        {
            switch (format.ToLower())
            {
                case "csv":
                    await WriteCsvFile(file);
                    break;
                case "json":
                    await WriteJsonFile(file);
                    break;
                case "excel":
                    await WriteExcelFile(file);
                    break;
            }
        }

        /// <summary>
        /// Writes through the picked file's path with File.WriteAllTextAsync, which writes UTF-8,
        /// rather than through StorageFile APIs. Header names are joined without quoting. A value
        /// is wrapped in quotes, with its inner quotes doubled, only when it contains a comma, so
        /// a,b is written as "a,b".
        /// </summary>
        private async Task WriteCsvFile(StorageFile file)
        {
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", ColumnHeaders));
            foreach (var row in QueryResults)
            {
                var values = ColumnHeaders.Select(h =>
                {
                    var value = row[h]?.ToString() ?? "";
                    return value.Contains(",") ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
                });
                csv.AppendLine(string.Join(",", values));
            }
            await File.WriteAllTextAsync(file.Path, csv.ToString());
        }

        /// <summary>
        /// Serializes the rows as a JSON array of objects keyed by column name. The key order
        /// follows each dictionary's own enumeration, not ColumnHeaders.
        /// </summary>
        private async Task WriteJsonFile(StorageFile file)
        {
            var json = JsonSerializer.Serialize(QueryResults, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(file.Path, json);
        }

        /// <summary>
        /// Builds the parts a workbook needs: a workbook part, one worksheet part that holds
        /// SheetData, and a Sheets list whose single Sheet points to the worksheet by relationship
        /// id. Every value goes through ToString into an inline string cell, and null becomes
        /// empty. The using declaration disposes the document when the method ends, which writes
        /// the package to disk.
        /// </summary>
        private async Task WriteExcelFile(StorageFile file)
        {
            using var document = SpreadsheetDocument.Create(file.Path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            // Basic Excel writing using OpenXml
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            var sheets = document.WorkbookPart.Workbook.AppendChild(new Sheets());
            // Sheet.Id must be the relationship id of the worksheet part inside the workbook part,
            // and SheetId 1 numbers this as the workbook's only sheet.
            var sheet = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Query Results" };
            sheets.Append(sheet);

            // Add headers
            var headerRow = new Row();
            foreach (var header in ColumnHeaders)
            {
                headerRow.Append(new Cell(new InlineString(new Text(header))) { DataType = CellValues.InlineString });
            }
            sheetData.Append(headerRow);

            // Add data
            foreach (var row in QueryResults)
            {
                var dataRow = new Row();
                foreach (var header in ColumnHeaders)
                {
                    var value = row[header]?.ToString() ?? "";
                    dataRow.Append(new Cell(new InlineString(new Text(value))) { DataType = CellValues.InlineString });
                }
                sheetData.Append(dataRow);
            }

            workbookPart.Workbook.Save();
        }

        /// <summary>
        /// Resets the request, SQL, results and timing, but leaves the connection settings,
        /// profiles and AI chat history alone; ClearChatHistory is the separate reset for the AI
        /// context. Setting GeneratedSQL to empty also turns CanExecuteSQL off through that
        /// property's setter.
        /// </summary>
        private void ClearAll()
        {
            NaturalLanguageQuery = string.Empty;
            GeneratedSQL = string.Empty;
            QueryResults.Clear();
            ColumnHeaders.Clear();
            ResultsStatus = string.Empty;
            StatusMessage = "Cleared all data";
            ExecutionTime = string.Empty;
            RaisePropertyChanged(nameof(QueryResultsText));
            RaisePropertyChanged(nameof(HasQueryResults));
        }

        /// <summary>
        /// The two history properties read the service directly, so their notices are raised only
        /// after the service has cleared its history.
        /// </summary>
        private void ClearChatHistory()
        {
            sqlQueryBuilderService.ConversationHelper.ClearHistory();
            RaisePropertyChanged(nameof(HasChatHistory));
            RaisePropertyChanged(nameof(ChatHistoryCount));
            StatusMessage = "Chat history cleared - AI context reset";
        }

        #endregion

        #region Query Management

        /// <summary>
        /// A read-modify-write of saved_queries.json in local app data: it loads the whole list,
        /// appends the new entry, then replaces the file. A list that fails to load counts as
        /// empty, so an unreadable file is overwritten with just the new entry. Names carry a
        /// timestamp at second resolution, and duplicate names are not checked.
        /// </summary>
        private async Task SaveQueryAsync()
        {
            if (string.IsNullOrWhiteSpace(GeneratedSQL)) return;

            try
            {
                var queryData = new SavedQuery
                {
                    Name = $"Query_{DateTime.Now:yyyyMMdd_HHmmss}",
                    NaturalLanguage = NaturalLanguageQuery,
                    GeneratedSQL = GeneratedSQL,
                    QueryType = GetQueryTypeFromIndex(QueryTypeIndex),
                    SavedAt = DateTime.Now
                };

                var queryDataList = await LoadSavedQueriesData();

                queryDataList.Add(queryData);

                // Save to file
                var json = JsonSerializer.Serialize(queryDataList, new JsonSerializerOptions { WriteIndented = true });
                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync("saved_queries.json", CreationCollisionOption.ReplaceExisting);
                await File.WriteAllTextAsync(file.Path, json);

                StatusMessage = "Query saved successfully!";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to save query: {ex.Message}";
            }
        }

        /// <summary>
        /// Loads the newest saved entry by SavedAt. The stored query-type text is mapped back to an
        /// index through an array in GetQueryTypeFromIndex's order. Text not found there gives -1,
        /// which is then reset to 0, meaning SELECT. Setting NaturalLanguageQuery and GeneratedSQL
        /// through their properties refreshes the can-generate and can-execute flags.
        /// </summary>
        private async Task LoadQueryAsync()
        {
            try
            {
                var queries = await LoadSavedQueriesData();
                if (queries.Any())
                {
                    var latestQuery = queries.OrderByDescending(q => q.SavedAt).First();
                    NaturalLanguageQuery = latestQuery.NaturalLanguage;
                    GeneratedSQL = latestQuery.GeneratedSQL;
                    QueryTypeIndex = Array.IndexOf(new[] { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE TABLE", "ALTER TABLE" }, latestQuery.QueryType);
                    if (QueryTypeIndex < 0) QueryTypeIndex = 0;
                    StatusMessage = "Query loaded successfully!";
                }
                else
                {
                    StatusMessage = "No saved queries found";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to load query: {ex.Message}";
            }
        }

        /// <summary>
        /// Any failure, such as a missing file or invalid JSON, gives an empty list, and a JSON
        /// null also becomes an empty list. So callers never get null or an exception from here.
        /// </summary>
        private async Task<List<SavedQuery>> LoadSavedQueriesData()
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync("saved_queries.json");
                var json = await File.ReadAllTextAsync(file.Path);
                return JsonSerializer.Deserialize<List<SavedQuery>>(json) ?? new List<SavedQuery>();
            }
            catch
            {
                return new List<SavedQuery>();
            }
        }

        /// <summary>
        /// Runs LoadSavedQueriesData on the thread pool from the constructor. SaveQueryAsync and
        /// LoadQueryAsync each read the file again for themselves.
        /// </summary>
        private void LoadSavedQueries()
        {
            _ = Task.Run(async () => await LoadSavedQueriesData());
        }

        #endregion

        #region Connection String Builders

        /// <summary>
        /// Hands all the raw connection fields to the current provider, which decides the format
        /// and quoting. The integrated flag is true only for AuthTypeIndex 0, and Username and
        /// Password are passed even then.
        /// </summary>
        private string BuildConnectionString()
        {
            return CurrentDatabaseProvider.BuildConnectionString(
                ServerAddress,
                ServerPort,
                DatabaseName,
                AuthTypeIndex == 0,
                Username,
                Password);
        }

        #endregion

        #region Profile Saving and Loading

        /// <summary>
        /// Replaces any credential stored for this profile name. PasswordVault.Retrieve throws when
        /// no match exists, so the inner catch covers a first save. A blank password returns before
        /// the vault is touched. All other vault errors are dropped, so the caller carries on
        /// either way.
        /// </summary>
        private void SavePasswordToVault(string profileName, string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return;
            }

            try
            {
                var passwordVault = new PasswordVault();

                // Remove existing credential if any
                try
                {
                    var existingCredential = passwordVault.Retrieve(PasswordVaultResourceName, profileName);
                    if (existingCredential != null)
                    {
                        passwordVault.Remove(existingCredential);
                    }
                }
                catch
                {
                    // No existing credential, which is fine
                }

                // Add new credential
                passwordVault.Add(new PasswordCredential(PasswordVaultResourceName, profileName, password));
            }
            catch (Exception)
            {
                // Ignore vault errors
            }
        }

        /// <summary>
        /// RetrievePassword must be called before Password is read, because Retrieve returns the
        /// credential without its password filled in. A missing credential makes Retrieve throw,
        /// which lands in the catch and gives an empty string.
        /// </summary>
        private string RetrievePasswordFromVault(string profileName)
        {
            try
            {
                var passwordVault = new PasswordVault();
                var credential = passwordVault.Retrieve(PasswordVaultResourceName, profileName);
                if (credential != null)
                {
                    credential.RetrievePassword();
                    return credential.Password;
                }
            }
            catch (Exception)
            {
                // Ignore vault errors
            }

            return string.Empty;
        }

        /// <summary>
        /// A missing credential throws from Retrieve and is ignored, so deleting a profile that
        /// never stored a password still completes.
        /// </summary>
        private void RemovePasswordFromVault(string profileName)
        {
            try
            {
                var passwordVault = new PasswordVault();
                var credential = passwordVault.Retrieve(PasswordVaultResourceName, profileName);
                if (credential != null)
                {
                    passwordVault.Remove(credential);
                }
            }
            catch (Exception)
            {
                // Ignore vault errors
            }
        }

        /// <summary>
        /// TryGetItemAsync returns null for a missing file, so a first run leaves Profiles empty
        /// without an exception. Profiles is cleared only after the JSON parses to a non-null list.
        /// Each profile's password is then replaced with the vault's copy, or with an empty string
        /// when the vault has none. An error part way through leaves Profiles partly filled.
        /// </summary>
        private async Task LoadProfilesAsync()
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.TryGetItemAsync(ProfilesFileName) as StorageFile;
                if (file != null)
                {
                    var json = await File.ReadAllTextAsync(file.Path);
                    var profiles = JsonSerializer.Deserialize<List<AISQLConnectionProfile>>(json);

                    if (profiles != null)
                    {
                        Profiles.Clear();
                        foreach (var profile in profiles)
                        {
                            // Load password from vault, not from file
                            profile.Password = RetrievePasswordFromVault(profile.Name);
                            Profiles.Add(profile);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Snapshots Profiles with ToList and rewrites the whole file each time, replacing the
        /// previous one. Errors are dropped, so callers cannot tell whether the save worked.
        /// </summary>
        private async Task SaveProfilesAsync()
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(ProfilesFileName, CreationCollisionOption.ReplaceExisting);
                var json = JsonSerializer.Serialize(Profiles.ToList(), new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(file.Path, json);
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Profiles are matched by exact, case-sensitive Name. A match is updated in place, and
        /// because it is the same object, the collection raises no change for it; otherwise a new
        /// profile is added. Both helpers catch their own errors, so this method always ends with
        /// the success message.
        /// </summary>
        private async Task SaveProfileAsync()
        {
            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                StatusMessage = "Please enter a profile name";
                return;
            }

            var existingProfile = Profiles.FirstOrDefault(p => p.Name == ProfileName);
            if (existingProfile != null)
            {
                existingProfile.ServerAddress = ServerAddress;
                existingProfile.ServerPort = ServerPort;
                existingProfile.DatabaseName = DatabaseName;
                existingProfile.AuthTypeIndex = AuthTypeIndex;
                existingProfile.Username = Username;
                existingProfile.Password = Password;
                existingProfile.DatabaseType = DatabaseType;
            }
            else
            {
                var newProfile = new AISQLConnectionProfile
                {
                    Name = ProfileName,
                    ServerAddress = ServerAddress,
                    ServerPort = ServerPort,
                    DatabaseName = DatabaseName,
                    AuthTypeIndex = AuthTypeIndex,
                    Username = Username,
                    Password = Password,
                    DatabaseType = DatabaseType
                };

                Profiles.Add(newProfile);
            }

            // Save password to vault
            SavePasswordToVault(ProfileName, Password);
            await SaveProfilesAsync();
            StatusMessage = $"Profile '{ProfileName}' saved successfully";
        }

        private async Task DeleteProfileAsync()
        {
            if (SelectedProfile == null)
            {
                StatusMessage = "Please select a profile to delete";
                return;
            }

            // The name is copied first because the vault entry is keyed by it and SelectedProfile
            // is set to null below. Clearing the selection does not reset the connection fields,
            // because the SelectedProfile setter loads only non-null values.
            var profileNameToDelete = SelectedProfile.Name;
            Profiles.Remove(SelectedProfile);

            // Remove password from vault
            RemovePasswordFromVault(profileNameToDelete);
            await SaveProfilesAsync();
            SelectedProfile = null;
            StatusMessage = "Profile deleted successfully";
        }

        /// <summary>
        /// DatabaseType is set first because its setter may fill a blank port with that kind's
        /// default. The profile's own port then replaces it on the next line, even when the
        /// profile's port is blank. ProfileName is copied last so a following save updates this
        /// same profile. IsConnectionSuccessful is not touched, so the last test result still
        /// stands.
        /// </summary>
        private void LoadProfile(AISQLConnectionProfile profile)
        {
            DatabaseType = profile.DatabaseType;
            ServerAddress = profile.ServerAddress;
            ServerPort = profile.ServerPort;
            DatabaseName = profile.DatabaseName;
            AuthTypeIndex = profile.AuthTypeIndex;
            Username = profile.Username;
            Password = profile.Password;
            ProfileName = profile.Name;
        }

        #endregion
    }
}
