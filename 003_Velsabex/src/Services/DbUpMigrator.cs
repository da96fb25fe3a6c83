/*
 * Applies SQL migration scripts embedded in this assembly to the database named by the local
 * connection string, using DbUp. Scripts are found by manifest resource name under Migrations,
 * ordered by date folder and then by numeric prefix, and named like "yyyyMMdd/NNN_name.sql"; DbUp
 * records those names in dbo.schemaversions and skips scripts already recorded there. Upgrade runs
 * the pending scripts and rethrows DbUp's error on failure, while IsUpgradeRequired builds the
 * same engine only to ask whether any script is still pending.
 */
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Velsabex.Utils;

using DbUp;
using DbUp.Engine;
using DbUp.Engine.Output;
using DbUp.Engine.Transactions;

namespace Velsabex.Services;

public class DbUpMigrator
{
    /// <summary>
    /// DbUp reports the outcome in the returned result, which carries the success flag and the
    /// captured error.
    /// </summary>
    private DatabaseUpgradeResult Execute(string connectionString, IEnumerable<SqlScript> scripts,
        string schema)
    {
        UpgradeEngine upgrader = BuildEngine(connectionString, scripts, schema);

        return upgrader.PerformUpgrade();
    }

    private UpgradeEngine BuildEngine(string connectionString, IEnumerable<SqlScript> scripts, string schema)
    {
        // With a transaction per script, a failing script rolls back alone while earlier scripts
        // in the same run stay committed and journaled; log output goes through DbUpNLogAdapter to
        // Program.Log.
        return DeployChanges.To
             .SqlDatabase(connectionString)
             .WithScripts(scripts)
             .WithTransactionPerScript()
             .JournalToSqlTable(schema, "schemaversions")
             .LogTo(new DbUpNLogAdapter(Program.Log))
             .Build();
    }

    /// <summary>
    /// Выполнить патч БД
    /// </summary>
    public void Upgrade()
    {
        string connectionString = LocalSettings.Instance().ConnectionString;

        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException("Строка подключения не настроена.");
        }

        Assembly asm = typeof(DbUpMigrator).Assembly;
        // ToList forces the lazy iterator here, so every resource is read before the count check,
        // and a missing resource stream throws at this point.
        List<SqlScript> scripts = LoadEmbeddedScripts(asm).ToList();

        if (scripts.Count is > 0)
        {
            Program.Log.Info($"{asm.GetName().Name} DbUp: найдено {scripts.Count} скриптов sql");
        }
        else
        {
            Program.Log.Info("DbUp: скриптов не найдено (Migrations\\yyyyMMdd\\NNN_*.sql).");
            return;
        }

        DatabaseUpgradeResult result = Execute(connectionString, scripts, "dbo");

        if (!result.Successful)
        {
            // Rethrows the exception DbUp captured so the caller sees the failing script's error.
            throw result.Error;
        }
    }

    /// <summary>
    /// Проверить есть ли необходимость обновлять БД
    /// </summary>
    public bool IsUpgradeRequired()
    {
        string connectionString = LocalSettings.Instance().ConnectionString;

        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException("Строка подключения не настроена.");
        }

        Assembly asm = typeof(DbUpMigrator).Assembly;
        List<SqlScript> scripts = LoadEmbeddedScripts(asm).ToList();

        if (scripts.Count == 0)
        {
            return false;
        }

        UpgradeEngine engine = BuildEngine(connectionString, scripts, "dbo");
        // GetScriptsToExecute compares script names against the journal without running anything,
        // so a renamed script would count as pending again.
        var toRun = engine.GetScriptsToExecute();

        return toRun.Any();
    }

    private static IEnumerable<SqlScript> LoadEmbeddedScripts(Assembly asm)
    {
        string root = asm.GetName().Name!;

        // Expects names like "<Assembly>.Migrations._yyyyMMdd.NNN_name.sql"; folder names starting
        // with a digit get a leading underscore in manifest resource names, and the doubled braces
        // produce the literal {8} quantifier.
        var re = new Regex($@"{root}\.Migrations\._(?<date>\d{{8}})\.(?<file>(?<ord>\d+)_.*\.sql)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // выбираем только наши ресурсы, валидируем имя, парсим дату/порядок и сортируем
        var ordered = asm.GetManifestResourceNames()
            .Select(n => new { Name = n, Match = re.Match(n) })
            .Where(x => x.Match.Success)
            .Select(x =>
            {
                string date = x.Match.Groups["date"].Value;               // "yyyyMMdd"
                string file = x.Match.Groups["file"].Value;               // "001_xxx.sql"
                // The prefix is parsed as a number so "10_" sorts after "9_"; dates sort as text,
                // which matches chronological order for fixed-width yyyyMMdd, and the file name
                // breaks ties between equal prefixes.
                int ord = int.Parse(x.Match.Groups["ord"].Value);
                return new { x.Name, date, ord, file };
            })
            .OrderBy(x => x.date, StringComparer.Ordinal)
            .ThenBy(x => x.ord)
            .ThenBy(x => x.file, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Resources are opened one at a time as the caller enumerates, and each stream is disposed
        // at the end of its iteration.
        foreach (var f in ordered)
        {
            using Stream stream = asm.GetManifestResourceStream(f.Name)
                                  ?? throw new InvalidOperationException($"Ресурс не найден: {f.Name}");

            // BOM detection keeps a UTF-8 byte order mark out of the SQL text when present; files
            // without one are read as UTF-8.
            using var reader = new StreamReader(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), detectEncodingFromByteOrderMarks: true);
            string sql = reader.ReadToEnd();

            // This name is what the journal stores, so changing its format would make every script
            // look new.
            string scriptName = $"{f.date}/{f.file}";
            yield return new SqlScript(scriptName, sql);
        }
    }

}
