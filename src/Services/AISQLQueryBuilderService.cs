/*
 * Builds SQL queries and SQL explanations by sending prompts to a chat completion service.
 * GenerateSQLAsync first records the request in a conversation history kept for the life of this
 * instance. It then renders the schema dictionary as SQL-like text, wraps it with dialect rules
 * from a provider chosen by database type, attaches earlier turns, and strips code fences from the
 * reply before adding it back to the history. ExplainSQLAsync sends a one-off analysis prompt and
 * never writes to that history. Both record inputs and errors on an operation started from the
 * custom event and rethrow any failure.
 */
using bosxixi.Toolkit14;
using WhisperUI.Services.DatabaseProviders;

namespace WhisperUI.Services;

public class AISQLQueryBuilderService : IAISQLQueryBuilderService
{
    private readonly ICustomEvent customEvent;
    private readonly IChatbotService chatbotService;
    /// <summary>
    /// One helper per service instance, so every GenerateSQLAsync call on the same instance adds
    /// its user and assistant turns to a single growing history.
    /// </summary>
    private readonly AIConversationHelper conversationHelper;

    public AISQLQueryBuilderService(
        ICustomEvent customEvent,
        IChatbotService chatbotService)
    {
        this.customEvent = customEvent;
        this.chatbotService = chatbotService;
        // The instruction passed here is fixed at construction, so all turns in this history share
        // it.
        this.conversationHelper = new AIConversationHelper(
            "Generate only valid SQL query. No explanations or markdown formatting.");
    }

    /// <summary>
    /// Returns the same helper instance rather than a copy, so callers see, and act on, exactly the
    /// history this service appends to.
    /// </summary>
    public AIConversationHelper ConversationHelper => this.conversationHelper;

    /// <summary>
    /// The schema keys carry a type prefix such as TABLE: or VIEW:, and BuildSchemaDescription
    /// routes each entry by that prefix. An empty response raises InvalidOperationException, and
    /// invalid input raises ArgumentException; both are rethrown after logging.
    /// </summary>
    public async Task<string> GenerateSQLAsync(
        string naturalLanguageQuery,
        string queryType,
        Dictionary<string, List<string>> schema,
        DatabaseType databaseType = DatabaseType.MSSQL)
    {
        using var op = this.customEvent.StartOp("AISQLQueryBuilderService_GenerateSQLAsync");

        try
        {
            // Validation runs before anything is added to the history, so a rejected call leaves
            // the conversation unchanged.
            if (naturalLanguageQuery.IsEmptyItems())
            {
                throw new ArgumentException("Natural language query is required");
            }

            // The provider supplies the display name, dialect, identifier quotes and syntax rules
            // used in both the schema text and the system message.
            var provider = DatabaseProviderFactory.GetProvider(databaseType);

            op!.AddUpdate("query_type", queryType);
            op.AddUpdate("database_type", databaseType.ToString());
            op.AddUpdate("natural_language_query", naturalLanguageQuery);

            // Add user query to conversation history
            this.conversationHelper.AddMessage("user", naturalLanguageQuery);

            // Build schema description
            var schemaDescription = this.BuildSchemaDescription(schema, provider);

            // Build system message with database-specific instructions
            var systemMessage = this.BuildSystemMessage(provider, schemaDescription, queryType);

            // Build the user message
            var userMessage = $"Generate a {queryType} SQL query for: {naturalLanguageQuery}";

            // Build attachments from conversation history
            var attachments = await this.conversationHelper.BuildAttachments(
                currentMessage: null, // Exclude current message from history
                maxMessages: 20);

            // The count is logged before the message is assembled, so the log shows how much
            // history went out with this request.
            op.AddUpdate("attachments_count", attachments.Count.ToString());

            // Build enhanced user message with attachment references if history exists
            var hasHistory = this.conversationHelper.MessageCount > 1;
            // MessageCount includes the user turn added above, so the first call on a fresh helper
            // sees 1 and sends no attachment header, while any later call sees at least 2 and
            // prepends the note about conversation_history.txt.
            var messageBuilder = new System.Text.StringBuilder();

            if (hasHistory)
            {
                messageBuilder.AppendLine("Attached files:");
                messageBuilder.AppendLine("- conversation_history.txt: Previous conversation context");
                messageBuilder.AppendLine();
            }

            messageBuilder.AppendLine(userMessage);

            var messageWithAttachments = messageBuilder.ToString();
            var finalMessage = this.conversationHelper.BuildUserMessageWithInstruction(
                messageWithAttachments,
                null);

            // The logged length covers the whole final message, including the attachment header
            // when present.
            op.AddUpdate("message_length", finalMessage.Length.ToString());

            // Send request with attachments
            var response = await this.chatbotService.SendCompletionAsync(
                finalMessage,
                systemMessage,
                attachments,
                useStoredConversation: true);

            // Only a non-empty reply is cleaned and stored; otherwise control falls through to the
            // InvalidOperationException below, and no assistant turn is recorded for that user
            // turn.
            if (response.IsNotEmptyItems())
            {
                // Clean up the response - remove potential markdown code blocks
                var cleanedSQL = this.CleanSQLResponse(response!);

                op.AddUpdate("sql_generated", cleanedSQL);

                // Add response to history
                this.conversationHelper.AddMessage("assistant", $"Generated SQL:\n{cleanedSQL}");

                return cleanedSQL;
            }

            throw new InvalidOperationException("Empty response from AI service");
        }
        catch (Exception ex)
        {
            // The error is recorded on the same operation before rethrowing; the bare throw keeps
            // the original stack trace for callers.
            op!.AddUpdate("error", ex.Message);
            ex.TrackError();
            throw;
        }
    }

    /// <summary>
    /// Builds the system prompt from the provider's dialect and quotes, the rendered schema and the
    /// requested query type. Rule 8 shows the model the provider's actual quote pair, for example
    /// [identifier] when the provider returns square brackets.
    /// </summary>
    private string BuildSystemMessage(IDatabaseProvider provider, string schemaDescription, string queryType)
    {
        var (prefix, suffix) = provider.GetIdentifierQuotes();
        var syntaxRules = provider.GetSqlSyntaxRules();

        return $"""
        You are an expert SQL query generator for {provider.DisplayName}.
        You will receive a natural language description of what the user wants to query, and you must generate the appropriate SQL query.

        TARGET DATABASE: {provider.DisplayName} ({provider.SqlDialect})

        DATABASE SCHEMA (includes tables, views, stored procedures, and functions with their definitions):
        {schemaDescription}

        {provider.SqlDialect} SYNTAX RULES:
        {syntaxRules}

        GENERAL RULES:
        1. Generate only valid {provider.SqlDialect} for {provider.DisplayName}
        2. Use proper table and column names from the schema provided
        3. The user has requested a {queryType} type query
        4. ALWAYS use fully qualified table names with schema prefix (e.g., schema.table_name) in all queries for maximum database compatibility
        5. Return ONLY the SQL query, no explanations or markdown formatting
        6. Use proper SQL injection prevention patterns
        7. If the request is unclear, generate a reasonable query with comments explaining assumptions
        8. Use {prefix}identifier{suffix} syntax for identifiers with special characters or reserved words
        9. If conversation history is attached, review previous queries and results for context
        10. Pay attention to data types when generating queries (e.g., use proper date formats, string lengths)
        11. Respect NOT NULL constraints and foreign key relationships when generating INSERT/UPDATE queries
        12. For JOINs, use the foreign key relationships shown in the schema
        13. You can SELECT from views just like tables - use them when they provide the needed data
        """;
    }

    /// <summary>
    /// Sends only the SQL text and a fixed analysis prompt; no attachments are passed and the
    /// conversation helper is not updated, so explanations never appear in the SQL generation
    /// history.
    /// </summary>
    public async Task<string> ExplainSQLAsync(
        string sqlQuery,
        DatabaseType databaseType = DatabaseType.MSSQL)
    {
        using var op = this.customEvent.StartOp("AISQLQueryBuilderService_ExplainSQLAsync");

        try
        {
            if (sqlQuery.IsEmptyItems())
            {
                throw new ArgumentException("SQL query is required");
            }

            var provider = DatabaseProviderFactory.GetProvider(databaseType);

            op!.AddUpdate("sql_query", sqlQuery);
            op.AddUpdate("database_type", databaseType.ToString());

            // The double-dollar raw string means only {{...}} is interpolated, so single braces in
            // the prompt would stay literal.
            var systemMessage = $$"""
            You are an expert SQL analyst for {{provider.DisplayName}}. Explain the provided SQL query in clear, simple terms.
            Include:
            1. What the query does
            2. Tables and columns involved
            3. Any conditions or filters
            4. Performance considerations specific to {{provider.DisplayName}}
            5. Potential risks (if any)

            Keep the explanation concise and helpful for developers.
            """;

            var userMessage = $"Explain this {provider.SqlDialect} query:\n\n{sqlQuery}";

            var response = await this.chatbotService.SendCompletionAsync(
                userMessage,
                systemMessage,
                null,
                useStoredConversation: true);

            // A null reply becomes a fixed fallback sentence instead of an exception, unlike
            // GenerateSQLAsync.
            return response ?? "Unable to generate explanation.";
        }
        catch (Exception ex)
        {
            op!.AddUpdate("error", ex.Message);
            ex.TrackError();
            throw;
        }
    }

    /// <summary>
    /// Renders the schema as SQL-like text, grouped as tables, views, procedures, functions, then
    /// unprefixed entries. For example, with bracket quotes, the key TABLE:dbo.Users holding Id int
    /// and Name nvarchar yields CREATE TABLE [dbo].[Users] ( followed by one indented line per
    /// column, each ending in a comma, then );.
    /// </summary>
    private string BuildSchemaDescription(
        Dictionary<string, List<string>>? schema,
        IDatabaseProvider provider)
    {
        // A null or empty dictionary yields a fixed instruction line in place of a schema, so the
        // prompt still has content in that slot.
        if (schema == null || !schema.Any())
        {
            return "No schema information available. Please generate a generic query.";
        }

        var (prefix, suffix) = provider.GetIdentifierQuotes();
        // Each dot-separated part of a name, such as schema and table, gets its own pair of quotes.
        string Quoted(string name) => $"{prefix}{string.Join($"{suffix}.{prefix}", name.Split('.'))}{suffix}";
        var description = new System.Text.StringBuilder();

        // Separate objects by type
        var tables = schema.Where(kvp => kvp.Key.StartsWith("TABLE:")).ToList();
        var views = schema.Where(kvp => kvp.Key.StartsWith("VIEW:")).ToList();
        var procedures = schema.Where(kvp => kvp.Key.StartsWith("PROCEDURE:")).ToList();
        var functions = schema.Where(kvp => kvp.Key.StartsWith("FUNCTION:")).ToList();
        // Keys with none of the four prefixes are kept and rendered like tables below, so plain
        // table names without a prefix still reach the prompt.
        var otherObjects = schema.Where(kvp =>
            !kvp.Key.StartsWith("TABLE:") &&
            !kvp.Key.StartsWith("VIEW:") &&
            !kvp.Key.StartsWith("PROCEDURE:") &&
            !kvp.Key.StartsWith("FUNCTION:")).ToList();

        // Format tables
        if (tables.Any())
        {
            description.AppendLine("-- TABLES --");
            foreach (var table in tables)
            {
                // Only the prefix is removed; the rest of the key is quoted part by part.
                var tableName = table.Key.Substring("TABLE:".Length);
                description.AppendLine($"CREATE TABLE {Quoted(tableName)} (");
                foreach (var column in table.Value)
                {
                    description.AppendLine($"    {column},");
                }
                description.AppendLine(");");
                description.AppendLine();
            }
        }

        // Format views
        if (views.Any())
        {
            description.AppendLine("-- VIEWS --");
            foreach (var view in views)
            {
                // Views are written entirely as SQL comments, so they read as descriptions rather
                // than as DDL.
                var viewName = view.Key.Substring("VIEW:".Length);
                description.AppendLine($"-- View: {Quoted(viewName)}");
                description.AppendLine("-- Columns:");
                foreach (var column in view.Value)
                {
                    description.AppendLine($"--     {column}");
                }
                description.AppendLine();
            }
        }

        // Format stored procedures
        if (procedures.Any())
        {
            description.AppendLine("-- STORED PROCEDURES --");
            foreach (var proc in procedures)
            {
                var procName = proc.Key.Substring("PROCEDURE:".Length);
                description.AppendLine($"-- Stored Procedure: {Quoted(procName)}");
                // Procedures with an empty list get an explicit No parameters line, so the model
                // can tell an empty list from missing data.
                if (proc.Value.Any())
                {
                    description.AppendLine("-- Parameters:");
                    foreach (var param in proc.Value)
                    {
                        description.AppendLine($"--     {param}");
                    }
                }
                else
                {
                    description.AppendLine("-- No parameters");
                }
                description.AppendLine();
            }
        }

        // Format functions
        if (functions.Any())
        {
            description.AppendLine("-- USER-DEFINED FUNCTIONS --");
            foreach (var func in functions)
            {
                var funcName = func.Key.Substring("FUNCTION:".Length);
                description.AppendLine($"-- Function: {Quoted(funcName)}");
                foreach (var detail in func.Value)
                {
                    description.AppendLine($"--     {detail}");
                }
                description.AppendLine();
            }
        }

        // Format other objects (fallback)
        if (otherObjects.Any())
        {
            foreach (var obj in otherObjects)
            {
                // Unlike the prefixed groups, the whole key is used as the name, because there is
                // no prefix to strip.
                description.AppendLine($"CREATE TABLE {prefix}{obj.Key}{suffix} (");
                foreach (var column in obj.Value)
                {
                    description.AppendLine($"    {column},");
                }
                description.AppendLine(");");
                description.AppendLine();
            }
        }

        return description.ToString();
    }

    /// <summary>
    /// Removes one leading fence with an optional sql, pgsql or mysql tag and one trailing fence.
    /// For example, a reply of ```sql, SELECT 1 and ``` on separate lines is trimmed, loses its
    /// first 6 characters, then the last 3, and the final trim leaves SELECT 1.
    /// </summary>
    private string CleanSQLResponse(string response)
    {
        if (string.IsNullOrWhiteSpace(response))
            return response;

        // Remove markdown code blocks
        response = response.Trim();

        // Remove ```sql, ```pgsql, or ```mysql at the beginning
        if (response.StartsWith("```sql", StringComparison.OrdinalIgnoreCase))
        {
            // The counts 6, 8 and 3 are the lengths of the matched markers. The sql tag is tested
            // first; pgsql and mysql do not begin with it, so each prefix reaches its own branch.
            response = response.Substring(6);
        }
        else if (response.StartsWith("```pgsql", StringComparison.OrdinalIgnoreCase))
        {
            response = response.Substring(8);
        }
        else if (response.StartsWith("```mysql", StringComparison.OrdinalIgnoreCase))
        {
            response = response.Substring(8);
        }
        else if (response.StartsWith("```"))
        {
            // An untagged fence loses only its backticks; a language word that follows, if any,
            // stays in the text.
            response = response.Substring(3);
        }

        // Remove ``` at the end
        if (response.EndsWith("```"))
        {
            // Only one trailing fence is removed, and only if it ends the string after the first
            // trim.
            response = response.Substring(0, response.Length - 3);
        }

        // Clean up any remaining whitespace
        response = response.Trim();

        return response;
    }
}
