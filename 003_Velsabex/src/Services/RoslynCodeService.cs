/*
 * Compiles C# snippets stored as parameter expressions into in-memory assemblies, caches them
 * under a name built from the expression's Id and version, and runs their Execute method with a
 * RoslynEvalModel. LoadAssembliesAsync and LoadAssemblies fill AssembliesCache, reusing a file in
 * the assemblies folder under the data folder when one exists and otherwise compiling and writing
 * one. GetAssembly reads only from that cache, so loading must happen before it is called.
 * ExecuteCode and the two RoslynExecuteCode overloads find the DynamicCode type by name and invoke
 * Execute through reflection.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using JalriTo;
using JalriTo.Interfaces;
using JalriTo.Parameters;
using Dapper;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Scripting;
using System.Data.SqlClient;

namespace Velsabex.Services;

public static class RoslynCodeService
{
    /// <summary>
    /// Keyed by GetAssembyName, shared by both loaders and GetAssembly, and never cleared here, so
    /// an edited parameter is recompiled only when its VersionSeq (or, for document checks, the
    /// expression hash) changes the key.
    /// </summary>
    public static ConcurrentDictionary<string, Assembly> AssembliesCache = new();

    public const string CodeFolderName = "assemblies";

    /// <summary>
    /// Taken only by LoadAssembliesAsync, so concurrent async loads do not compile or write the
    /// same key at the same time.
    /// </summary>
    private static readonly SemaphoreSlim LoadLock = new(1, 1);

    /// <summary>
    /// The payload becomes the body of DynamicCode.Execute, so it may return its own value; the
    /// trailing return "" covers paths that do not. The add text appears only in the error message.
    /// On success the PE image bytes are returned.
    /// </summary>
    public static byte[] CheckAndCompileCode(string payload, string add = "")
    {
        var script = CSharpScript.Create<string>($$"""

                                           using System;
                                           using JalriTo;

                                           public class DynamicCode
                                           {
                                               public object Execute(JalriTo.RoslynEvalModel payload)
                                               {
                                                   {{payload}}

                                                   return "";
                                               }
                                           }

                                           """,
            ScriptOptions.Default.WithReferences(typeof(BaseModel).Assembly),
            typeof(RoslynEvalModel));

        var compilation = script.GetCompilation();

        using var ms = new MemoryStream();
        // Emits to memory with default debug settings and a module name built from the current
        // file time, so each emitted image carries a different name.
        var emitResult = compilation.Emit(ms,
            options: new EmitOptions(
                false,
                default,
                null,
                $"DynCode_{DateTime.Now.ToFileTimeUtc()}"));

        if (emitResult.Success)
        {
            ms.Seek(0, SeekOrigin.Begin);
            return ms.ToArray();
        }

        // On emit failure the diagnostics come from script.Compile(), one message per line; for
        // example, the header reads "Ошибки в коде (Temp #12):".
        var compile = script.Compile();
        var errors = string.Join("\r\n", compile.Select(s => s.GetMessage()).ToList());

        if (!string.IsNullOrWhiteSpace(errors))
            throw new Exception($"Ошибки в коде ({add}):\r\n{errors}");
        if (!emitResult.Success)
            throw new Exception("Неизвестная ошибка при компиляции кода");

        return null;
    }

    public static object RoslynExecuteCode(string filename, RoslynEvalModel payload)
    {
        if (!File.Exists(filename))
            return null;
        // Reads and loads the file on every call, bypassing AssembliesCache; a missing file yields
        // null instead of an exception.
        var assembly = Assembly.Load(File.ReadAllBytes(filename));
        var type = assembly.GetTypes().FirstOrDefault(f=>f.Name =="DynamicCode");
        var instance = Activator.CreateInstance(type);
        // Any exception thrown by the snippet arrives wrapped in TargetInvocationException,
        // because these overloads do not unwrap it as ExecuteCode does.
        return type.InvokeMember("Execute",
            BindingFlags.InvokeMethod, null, instance, [payload]);
    }

    public static object RoslynExecuteCode(byte[] bytes, RoslynEvalModel payload)
    {
        var assembly = Assembly.Load(bytes);
        var type = assembly.GetTypes().FirstOrDefault(f=>f.Name =="DynamicCode");
        var instance = Activator.CreateInstance(type);
        return type.InvokeMember("Execute",
            BindingFlags.InvokeMethod, null, instance, [payload]);
    }

    /// <summary>Имя кэш-файла сборки: динамический код — с Id и версией параметра, код проверки документов — по содержимому, чтобы версии старого и нового алгоритма не цеплялись друг за друга.</summary>
    private static string GetAssembyName(IRoslynExpression code) => code is CheckDocModel
        ? $"chk_{code.Id}_v{code.VersionSeq}_{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code.Expression ?? ""))).Substring(0, 8)}.code"
        : $"dyn_{code.Id}_v{code.VersionSeq}.code";

    /// <summary>
    /// Throws when the key is absent, for example dyn_42_v3.code when LoadAssemblies has not yet
    /// seen parameter 42 at version 3.
    /// </summary>
    public static Assembly GetAssembly(IRoslynExpression code)
    {
        var assemblyName = GetAssembyName(code);
        if (!AssembliesCache.ContainsKey(assemblyName))
            throw new Exception($"Сборка {assemblyName} для «{code.Name}» #{code.Id} не найдена в кэш сборок");

        return AssembliesCache[assemblyName];
    }

    public static async Task LoadAssembliesAsync(List<ParameterModel>? calcParameters = null)
    {
        // Without a list, loads every active parameter whose Source is Expression through
        // ParametersService.
        calcParameters ??= await new ParametersService().GetListAsync(" IsActive = 1 AND Source = @source ", new cq<SourceType>(SourceType.Expression));
        await LoadAssembliesAsync(calcParameters.Cast<IRoslynExpression>());
    }

    public static async Task LoadAssembliesAsync(IEnumerable<IRoslynExpression> codes)
    {
        var calcParameters = codes.ToList();
        var assembliesFolder = Path.Combine(Program.DataFolder, CodeFolderName);

        if (!Directory.Exists(assembliesFolder))
            Directory.CreateDirectory(assembliesFolder);

        await LoadLock.WaitAsync();
        try
        {
            foreach (var calcParameter in calcParameters)
            {
                var assemblyName = GetAssembyName(calcParameter);
                if (!AssembliesCache.ContainsKey(assemblyName))
                {
                    // An existing file is loaded as is, without recompiling, so its content is
                    // taken to match the key's Id and version.
                    var fname = Path.Combine(assembliesFolder, assemblyName);
                    Assembly assembly;
                    if (File.Exists(fname))
                    {
                        assembly = Assembly.Load(await File.ReadAllBytesAsync(fname));
                        AssembliesCache.TryAdd(assemblyName, assembly);
                        continue;
                    }

                    // A compile error propagates out of the loop; entries added before it stay
                    // cached, and the finally block still releases the lock.
                    var bytes = CheckAndCompileCode(calcParameter.Expression, $"{calcParameter.Name} #{calcParameter.Id}");
                    assembly = Assembly.Load(bytes);
                    AssembliesCache.TryAdd(assemblyName, assembly);
                    // The cache entry is added before the file is written, so a failed write still
                    // leaves the assembly usable in this process.
                    await File.WriteAllBytesAsync(fname, bytes);
                }
            }
        }
        finally
        {
            LoadLock.Release();
        }
    }

    /// <summary>
    /// Logs and swallows any failure so the caller continues; problems then surface later as
    /// GetAssembly exceptions for the keys that were not loaded.
    /// </summary>
    public static async Task PreloadAsync()
    {
        try
        {
            await LoadAssembliesAsync();
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }

    public static void Preload()
    {
        try
        {
            LoadAssemblies();
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }

    /// <summary>
    /// Synchronous counterpart of the async loader: it queries parameters_vw directly through
    /// Dapper with the same filter and does not take LoadLock.
    /// </summary>
    public static void LoadAssemblies(List<ParameterModel>? calcParameters = null)
    {
        if (calcParameters is null)
        {
            using var conn = new SqlConnection(Program.LocalSettings.ConnectionString);
            calcParameters = conn.Query<ParameterModel>("select * from parameters_vw where  IsActive = 1 AND Source = @source ", new cq<SourceType>(SourceType.Expression)).ToList();
        }
            
        var assembliesFolder = Path.Combine(Program.DataFolder, CodeFolderName);

        if (!Directory.Exists(assembliesFolder))
            Directory.CreateDirectory(assembliesFolder);

        foreach (var calcParameter in calcParameters)
        {
            var assemblyName = GetAssembyName(calcParameter);
            if (!AssembliesCache.ContainsKey(assemblyName))
            {
                var fname = Path.Combine(assembliesFolder, assemblyName);
                Assembly assembly;
                if (File.Exists(fname))
                {
                    assembly = Assembly.Load(File.ReadAllBytes(fname));
                    AssembliesCache.TryAdd(assemblyName, assembly);
                    continue;
                }

                var bytes = CheckAndCompileCode(calcParameter.Expression, $"{calcParameter.Name} #{calcParameter.Id}");
                assembly = Assembly.Load(bytes);
                AssembliesCache.TryAdd(assemblyName, assembly);
                File.WriteAllBytes(fname, bytes);
            }
        }
    }

    public static object? ExecuteCode(Assembly assembly, RoslynEvalModel payload)
    {
        // 1. Находим класс
        var type = assembly.GetTypes().FirstOrDefault(f => f.Name == "DynamicCode");
        if (type == null)
            throw new InvalidOperationException("Тип DynamicCode не найден в сборке.");

        // 2. Создаём экземпляр
        var instance = Activator.CreateInstance(type);
        if (instance == null)
            throw new InvalidOperationException("Не удалось создать экземпляр DynamicCode.");

        // 3. Выполняем метод Execute
        try
        {
            // Execute returns whatever the snippet returns, or an empty string when it falls
            // through to the wrapper's default return.
            return type.InvokeMember("Execute",
                BindingFlags.InvokeMethod, null, instance, [payload]);
        }
        catch (TargetInvocationException tie)
        {
            // Желательно вернуть реальную причину ошибки из динамического кода
            var inner = tie.InnerException ?? tie;
            
            Program.Log.Error(inner);
            
            // These three types are rethrown as they are, so callers can catch warning,
            // empty-value and document-check outcomes by type. Every other failure becomes a
            // generic Exception carrying the inner message and stack trace, with the original kept
            // as InnerException.
            if(inner is ParametersWarningException or ParametersEmptyException or DocCheckException)
                throw inner;
            
            throw new Exception($"Ошибка выполнения динамического кода {inner.Message}\r\n{inner.StackTrace}", inner);
        }
    }
}
