/*
 * Static helpers and extension methods for the WinForms client. They cover reflection-based
 * property access and copying, picking a record form constructor from a loose argument list, gzip
 * compression, and Russian text helpers: name declension, initials, month names and
 * transliteration. They also check OGRN and INN registration numbers, produce random offsets,
 * rotate image files with SkiaSharp and convert stored parameter values. The class keeps no
 * fields; every call that needs a Random, a NameCaseLib Ru or a CultureInfo creates its own. The
 * few internal links are short: zero-step RandomDelta calls fall back to the plain range
 * overloads, ValidateInn dispatches on length, and the user-based HasRight overloads end in a set
 * lookup.
 */
using Velsabex.Controls;
using JalriTo;
using Velsabex.Services.Interfaces;
using JalriTo;
using JalriTo.Parameters;
using DevExpress.Data;
using DevExpress.XtraEditors.Controls;
using FgisLibV2.Models.Bi;
using Newtonsoft.Json;
using NameCaseLib;
using NameCaseLib.NCL;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Utils;

public static class Exts
{
    /// <summary>
    /// Returns the application's folder under the roaming ApplicationData folder, creating it on
    /// first use so callers can write files there straight away.
    /// </summary>
    public static string GetAppDataFolder(string appName)
    {
        var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);
        if (!Directory.Exists(appFolder))
            Directory.CreateDirectory(appFolder);
        return appFolder;
    }

    /// <summary>
    /// Folder of the assembly that holds this code, taken from its load location.
    /// </summary>
    public static string GetAppExeFolder()
    {
        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
    }

    /// <summary>
    /// Finds the property by exact, case-sensitive name on the runtime type of target, not on T. A
    /// null target or an unknown name is ignored silently rather than throwing. A value of the
    /// wrong type still throws from PropertyInfo.SetValue.
    /// </summary>
    public static void SetValue<T>(this T target, string propertyName, object? value)
    {
        if (target is null)
            return;
        // FirstOrDefault takes the first public property with that name, so a property hidden with
        // new in a derived class resolves to whichever one reflection lists first.
        var prop = target.GetType().GetProperties().FirstOrDefault(f => f.Name.Equals(propertyName));
        if (prop is null)
            return;
        prop.SetValue(target, value, null);
    }

    /// <summary>
    /// Reads a property the same way SetValue looks it up, by case-sensitive name. It returns null
    /// both for a missing property and for a property whose value is null, so callers cannot tell
    /// the two apart.
    /// </summary>
    public static object? GetValue<T>(this T target, string propertyName)
    {
        if (target is not null)
        {
            var prop = target.GetType().GetProperties().FirstOrDefault(f => f.Name.Equals(propertyName));
            if (prop is not null) return prop.GetValue(target);
        }

        return null;
    }

    public static string NormalizeString(this string str)
    {
        // Lower-cases with the invariant culture and keeps only letters and digits, for loose
        // comparisons; for example "Ab-1 c" becomes "ab1c".
        return new string(Array.FindAll(str.ToLowerInvariant().ToCharArray(), char.IsLetterOrDigit));
    }

    /// <summary>
    /// Runs code on the control's UI thread. From another thread it is queued with BeginInvoke and
    /// this method returns before the code runs, so the caller must not rely on its effects
    /// afterwards.
    /// </summary>
    public static void SafeAction(this Control ctrl, Action code)
    {
        if (ctrl.InvokeRequired)
            ctrl.BeginInvoke(code);
        else
            code.Invoke();
    }

    public static void AddRange<T>(this BindingList<T> list, IEnumerable<T> data)
    {
        if (list is null || data is null) return;

        // Each Add raises its own ListChanged event on the BindingList, so bound controls refresh
        // once per item.
        foreach (var item in data)
            list.Add(item);
    }

    public static void AddRangeParallel<T>(this BindingList<T> list, IEnumerable<T> data)
    {
        if (list is null || data is null) return;

        // BindingList is not thread-safe, so parallel Add calls are serialised by a lock; the final item
        // order also does not follow the source order.
        Parallel.ForEach(data, (t, _) =>
        {
            lock (list)
                list.Add(t);
        });
    }

    public static DateTime Trunc(this DateTime value)
    {
        // Keeps only the date part at midnight; the result's Kind is Unspecified whatever the Kind
        // of the input.
        return new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);
    }

    public static async Task<byte[]> CompressAsync(this byte[] bytes)
    {
        using var outputStream = new MemoryStream();
        // The gzip stream is disposed before ToArray so that it flushes its final block and footer
        // into outputStream; reading the buffer inside the block would give an incomplete archive.
        // Disposing it also closes outputStream, but MemoryStream.ToArray still works on a closed
        // stream.
        await using (var compressionStream = new GZipStream(outputStream, CompressionLevel.Optimal))
            await compressionStream.WriteAsync(bytes);
        return outputStream.ToArray();
    }

    public static async Task<byte[]> DecompressAsync(this byte[] bytes)
    {
        // Reverses CompressAsync. Input that is not gzip data makes the decompression stream
        // throw.
        using var compressStream = new MemoryStream(bytes);
        using var decompressedStream = new MemoryStream();
        await using (var decompressionStream = new GZipStream(compressStream, CompressionMode.Decompress))
            await decompressionStream.CopyToAsync(decompressedStream);
        return decompressedStream.ToArray();
    }


    public static IEnumerable<Type> GetTypesWithCustomAttribute<T>(this Assembly assembly)
        where T : Attribute
    {
        // Passing true also counts attributes inherited from base classes. The query is deferred,
        // so the types are filtered only when the result is enumerated.
        return from type in assembly.GetTypes()
               where type.GetCustomAttributes(typeof(T), true).Length > 0
               select type;
    }

    /// <summary>
    ///     Copies all readable and writable properties from an object.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    /// <param name="copyFrom">The object to copy from.</param>
    /// <param name="copyTo">The object to copy to.</param>
    public static void CopyClass<T>(this T copyFrom, T copyTo)
    {
        if (copyFrom == null || copyTo == null)
            return;
        // Properties come from the runtime type of copyFrom, so copyTo must be that same type or a
        // subclass; otherwise SetValue throws. The copy is shallow, so reference-typed values end
        // up shared by both objects.
        var props = copyFrom.GetType().GetProperties().Where(prop => prop.CanRead && prop.CanWrite);
        foreach (var prop in props)
        {
            var value = prop.GetValue(copyFrom);
            prop.SetValue(copyTo, value);
        }
    }

    /// <summary>
    /// Builds a record form for model T from an argument list of zero to three items by choosing
    /// which of those arguments to pass. Each branch first checks that a constructor of a suitable
    /// arity and shape exists. Activator.CreateInstance then binds to a constructor by the runtime
    /// types of the values passed, and throws if none fits.
    /// </summary>
    public static ABaseRecordForm<T> CreateRecordFormInstance<T>(this Type recordFormType, params object?[]? args)
        where T : BaseModel
    {
        // Only concrete subclasses of ABaseRecordForm<T> for the same T are accepted; the form
        // type itself fails this check.
        if (!recordFormType.IsSubclassOf(typeof(ABaseRecordForm<T>)))
            throw new Exception(
                $"{recordFormType.Name} не является производным от {typeof(ABaseRecordForm<T>)}");

        if (args is not null && args.Length > 3)
            throw new NotImplementedException("Количество параметров для инициализации класса должно быть <= 3");

        var constructors = recordFormType.GetConstructors();

        // Constructors are grouped by parameter count once, and the branches below test against
        // these groups.
        var ctorNoParams = constructors.Where(w => w.GetParameters().Length == 0).ToArray();
        var ctor1Params = constructors.Where(w => w.GetParameters().Length == 1).ToArray();
        var ctor2Params = constructors.Where(w => w.GetParameters().Length == 2).ToArray();
        var ctor3Params = constructors.Where(w => w.GetParameters().Length == 3).ToArray();

        // With no arguments, a parameterless constructor wins. Otherwise a one-parameter
        // constructor taking BaseRecordFormOptions gets fresh default options. If neither exists,
        // control reaches the final generic call.
        if (args is null || args.Length == 0)
        {
            // Нет аргументов.
            // Попробуем найти конструктор без параметров.
            if (ctorNoParams.Any())
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType)!;

            // Попробуем найти конструктор, принимающий BaseRecordFormOptions.
            if (ctor1Params.Any(a => { return a.GetParameters().Any(a2 => { return a2.ParameterType == typeof(BaseRecordFormOptions); }); }))
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, new BaseRecordFormOptions())!;
        }

        // With three arguments the order is: any three-parameter constructor gets all three. Next,
        // a two-parameter constructor whose parameters are not options gets args[0] and args[1].
        // Next, a one-parameter constructor taking T or int gets args[1] alone. Last, a (T or int,
        // options) constructor gets args[1] plus options. So args[1] is treated as the record or
        // its id in the later cases.
        if (args != null && args.Length == 3)
        {
            // Попробуем найти конструктор, с тремя аргументами
            if (ctor3Params.Any())
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args)!;

            // Попробуем вызвать конструктор, передав ему два аргумента
            if (ctor2Params.Select(c => { return new { c, firstParameterType = c.GetParameters().First().ParameterType }; }).Select(a => { return new { a, secondParameterType = a.c.GetParameters().Last().ParameterType }; }).Where(a =>
                a.a.firstParameterType != typeof(BaseRecordFormOptions)
                && a.secondParameterType != typeof(BaseRecordFormOptions)).Select(a =>
                a.a.firstParameterType).Any())
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[0], args[1])!;

            // Попробуем вызвать конструктор, передав ему один аргумент
            if (ctor1Params.Select(c => c.GetParameters().First().ParameterType).Any(parameterType =>
                    parameterType == typeof(T) || parameterType == typeof(int)))
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[1])!;

            // Попробуем вызвать конструктор, передав ему один аргумент + опции
            if (ctor2Params.Select(c => { return new { c, firstParameterType = c.GetParameters().First().ParameterType }; }).Select(a => { return new { a, secondParameterType = a.c.GetParameters().Last().ParameterType }; })
                .Where(a => { return (a.a.firstParameterType == typeof(T) || a.a.firstParameterType == typeof(int)) && a.secondParameterType == typeof(BaseRecordFormOptions); })
                .Select(a => { return a.a.firstParameterType; })
                .Any())
            {
                var options = new BaseRecordFormOptions();
                // args[2] is used as the options only when it is a BaseRecordFormOptions; any
                // other value is replaced by default options.
                if (args[2] is BaseRecordFormOptions)
                    options = args[2] as BaseRecordFormOptions;
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[1], options)!;
            }
        }

        // With two arguments, args[0] is matched either by exact type or, when the parameter is an
        // IBaseCrudService<T>, by implementing that interface. This lets a concrete service class
        // satisfy an interface-typed parameter.
        if (args != null && args.Length == 2)
        {
            // An exact two-parameter match passes both arguments unchanged.
            if (ctor2Params.Any(a =>
                    (a.GetParameters().First().ParameterType == args[0].GetType() ||
                     (typeof(IBaseCrudService<T>).IsAssignableFrom(a.GetParameters().First().ParameterType) &&
                      args[0] is IBaseCrudService<T>)) && a.GetParameters().Last().ParameterType == args[1].GetType()))
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args)!;

            // A three-parameter constructor whose first two parameters match the arguments and
            // whose last one is options gets default options appended.
            if (ctor3Params.Any(a =>
            {
                if (a.GetParameters().First().ParameterType == args[0].GetType() ||
                    (typeof(IBaseCrudService<T>).IsAssignableFrom(a.GetParameters().First().ParameterType) &&
                     args[0] is IBaseCrudService<T>))
                    if (a.GetParameters()[1].ParameterType == args[1].GetType())
                        return a.GetParameters().Last().ParameterType == typeof(BaseRecordFormOptions);

                return false;
            }))
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType,
                    [args[0], args[1], new BaseRecordFormOptions()])!;

            // When args[0] is the record itself or an int id, a constructor taking just that type
            // is tried first.
            if (args[0].GetType() == typeof(T) || args[0] is int)
                if (ctor1Params.Any(a => a.GetParameters()[0].ParameterType == args[0].GetType()))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[0])!;

            // The same lookup is repeated for args[1], so a record or id in the second position is
            // also found. Here a (record, options) constructor is accepted too and gets default
            // options.
            if (args[1].GetType() == typeof(T) || args[1] is int)
            {
                if (ctor1Params.Any(a => a.GetParameters()[0].ParameterType == args[1].GetType()))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[1])!;

                if (ctor2Params.Any(a =>
                        a.GetParameters().First().ParameterType == args[1].GetType() &&
                        a.GetParameters().Last().ParameterType == typeof(BaseRecordFormOptions)))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType,
                        [args[1], new BaseRecordFormOptions()])!;
            }

            // When args[0] is neither a record nor an id and args[1] is options, the code tries a
            // one-parameter constructor for either argument. If neither exists, it falls back to
            // the parameterless constructor, which drops both arguments.
            if (args[0].GetType() != typeof(T) && args[0].GetType() != typeof(int) &&
                args[1].GetType() == typeof(BaseRecordFormOptions))
            {
                if (ctor1Params.Any(a => a.GetParameters()[0].ParameterType == args[0].GetType()))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[0])!;
                if (ctor1Params.Any(a => a.GetParameters()[0].ParameterType == args[1].GetType()))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[1])!;
                if (ctorNoParams.Any())
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType)!;
            }
        }

        // A single argument is first matched against any one-parameter constructor of its exact
        // type.
        if (args is not null && args.Length == 1)
        {
            var argType = args[0].GetType();
            if (ctor1Params.Any(a => a.GetParameters().Any(a2 => a2.ParameterType == argType)))
                return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[0])!;

            // A record or id can also go to a (record or id, options) constructor, with default
            // options added.
            if (argType == typeof(T) || argType == typeof(int))
            {
                if (ctor2Params.Any(a =>
                        a.GetParameters()[0].ParameterType == argType &&
                        a.GetParameters()[1].ParameterType == typeof(BaseRecordFormOptions)))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType,
                        [args[0], new BaseRecordFormOptions()])!;
            }
            else if (argType == typeof(BaseRecordFormOptions))
            {
                // A lone options argument is dropped in favour of a parameterless constructor when
                // one exists; otherwise control reaches the final generic call.
                if (ctorNoParams.Any())
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType)!;
            }
            else
            {
                // Any other single argument, such as a service, is tried in order: parameterless
                // constructor, then an options-only constructor, then a (service, options)
                // constructor.
                if (ctorNoParams.Any())
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType)!;
                if (ctor1Params.Any(a => a.GetParameters().Any(a2 => { return a2.ParameterType == typeof(BaseRecordFormOptions); })))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, new BaseRecordFormOptions())!;
                if (ctor2Params.Any(a =>
                        (a.GetParameters().First().ParameterType == args[0].GetType() ||
                         (typeof(IBaseCrudService<T>).IsAssignableFrom(a.GetParameters().First().ParameterType) &&
                          args[0] is IBaseCrudService<T>)) &&
                        a.GetParameters().Last().ParameterType == typeof(BaseRecordFormOptions)))
                    return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args[0], new BaseRecordFormOptions())!;
            }
        }

        // Fallback for every case no branch handled: the arguments are passed as given and
        // Activator picks a constructor or throws MissingMethodException.
        return (ABaseRecordForm<T>)Activator.CreateInstance(recordFormType, args)!;
    }

    /// <summary>
    /// Shortcut for creating the form with no arguments.
    /// </summary>
    public static ABaseRecordForm<T> CreateRecordFormInstance<T>(this Type recordFormType) where T : BaseModel
    {
        return CreateRecordFormInstance<T>(recordFormType, null);
    }

    public static Type? TableNameToType(this string tableName)
    {
        return TableTypeResolver.TableNameToType(tableName);
    }

    /// <summary>
    /// Возвращает отображаемое имя для коллекции из названия колонки
    /// </summary>
    /// <param name="type">Тип сущности</param>
    /// <param name="columnName">Название колонки</param>
    /// <returns>Название колонки или отображаемое имя из DataAnnotation</returns>
    public static string? ColumnNameToPropertyName(Type type, string columnName)
    {
        if (type == null || string.IsNullOrWhiteSpace(columnName))
            return null;

        var prop = type.GetProperty(columnName);
        // GetProperty is case-sensitive. A missing property, or one without a DisplayAttribute
        // name, falls back to the column name itself.
        return prop?.GetCustomAttribute<DisplayAttribute>()?.Name ?? columnName;
    }

    /// <summary>
    /// Declines a full name into the genitive case (Padeg.Rodit) through NameCaseLib's Ru class. A
    /// blank input gives null instead of reaching the library.
    /// </summary>
    public static string? PersonNameDeclensionRod(this string personName, Gender gender = Gender.Unknow)
    {
        if (string.IsNullOrWhiteSpace(personName))
            return null;
        var nameCaseLib = new Ru();
        return nameCaseLib.QFullName(personName, Padeg.Rodit, gender);
    }

    /// <summary>
    /// Blank names return Gender.Unknow without reaching the library.
    /// </summary>
    public static Gender GetGenderByPersonName(this string personName)
    {
        if (string.IsNullOrWhiteSpace(personName))
            return Gender.Unknow;
        var nameCaseLib = new Ru();
        return nameCaseLib.DetectGender(personName);
    }

    public static string? InitCap(this string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return s;
        // Lower-cases with the current culture and trims before capitalising the first letter; for
        // example "  иВАН " becomes "Иван". Null and whitespace-only input is returned unchanged.
        var str = s.ToLower().Trim();
        return str.Substring(0, 1).ToUpper() + str.Substring(1, str.Length - 1);
    }

    public static string GetShortPersonName(this string name, bool familyFirst = false)
    {
        if (string.IsNullOrWhiteSpace(name))
            return name;

        var result = new List<string>();
        // Splits on spaces and drops empty parts, so repeated spaces do not produce empty
        // initials. The first word is the family name and each later word becomes one capital
        // initial; "Иванов Иван Иванович" gives "И.И. Иванов", or "Иванов И.И." when familyFirst
        // is true.
        var split = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (var i = 1; i < split.Length; i++)
            result.Add(split[i].ToUpper().Substring(0, 1) + ".");
        return familyFirst ? split[0] + " " + string.Join("", result) : string.Join("", result) + " " + split[0];
    }

    /// <summary>
    /// Russian month name for the date. rod selects the genitive form used after a day number, as
    /// in "5 мая"; otherwise the nominative "май" is returned.
    /// </summary>
    public static string MonthName(this DateTime d, bool rod = false)
    {
        string result;
        switch (d.Month)
        {
            case 1:
                result = rod ? "января" : "январь";
                break;
            case 2:
                result = rod ? "февраля" : "февраль";
                break;
            case 3:
                result = rod ? "марта" : "март";
                break;
            case 4:
                result = rod ? "апреля" : "апрель";
                break;
            case 5:
                result = rod ? "мая" : "май";
                break;
            case 6:
                result = rod ? "июня" : "июнь";
                break;
            case 7:
                result = rod ? "июля" : "июль";
                break;
            case 8:
                result = rod ? "августа" : "август";
                break;
            case 9:
                result = rod ? "сентября" : "сентябрь";
                break;
            case 10:
                result = rod ? "октября" : "октябрь";
                break;
            case 11:
                result = rod ? "ноября" : "ноябрь";
                break;
            case 12:
                result = rod ? "декабря" : "декабрь";
                break;
            default:
                // A DateTime's Month is always 1 to 12, so this branch is not reached for any
                // valid date.
                throw new ArgumentOutOfRangeException(nameof(d), "В году 12 месяцев");
        }

        return result;
    }

    #region Метод вычисляет случайное число от -delta до +delta.

    /// <summary>
    /// Метод вычисляет случайное число от -delta до +delta.
    /// </summary>
    /// <param name="delta"></param>
    /// <returns></returns>
    public static int RandomDelta(int delta)
    {
        //запускаем генератор случайных чисел
        var rnd = new Random();
        return rnd.Next(-delta, delta);
    }

    /// <summary>
    ///Метод для вычисления случайного целого числа от -delta до delta, но с шагом step.
    /// </summary>
    /// <param name="delta"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public static int RandomDelta(int delta, int step)
    {
        // Builds the list of allowed values by stepping up from -delta. For delta 4 and step 2 it
        // yields -4, -2, 0, 2, 4.
        if (delta == 0) return 0;

        if (step == 0) return RandomDelta(delta);
        //определим коллекцию в которой будем запоминать все допустимые значения
        var items = new List<int>();
        var top = delta;
        var bottom = -delta;
        while (top >= bottom)
        {
            items.Add(bottom);
            bottom += step;
        }

        var rnd = new Random();
        // Each permitted value in the list has the same chance; Next's upper bound is exclusive,
        // so every index from 0 to Count-1 can be picked.
        var number = rnd.Next(0, items.Count);
        return items[number];
    }

    /// <summary>
    /// Метод вычисляет случайное число от -delta до +delta.
    /// </summary>
    /// <param name="delta"></param>
    /// <returns></returns>
    public static decimal RandomDelta(decimal delta, int fraction = 0)
    {
        //запускаем генератор случайных чисел
        var rnd = new Random();
        var top = Convert.ToDouble(delta);
        var bottom = -Convert.ToDouble(delta);
        // NextDouble falls in [0, 1), so scaling by the width 2*delta and shifting by -delta gives
        // a value from -delta up to but not including delta. That value is then rounded to
        // fraction decimal places with Math.Round's default to-even rule. For delta 2 and a draw
        // of 0.75, this gives 0.75*4-2 = 1.0.
        return Convert.ToDecimal(Math.Round(rnd.NextDouble() * (top - bottom) + bottom, fraction));
    }

    /// <summary>
    /// Метод для вычисления случайного числа от -delta до delta, но с шагом step.
    /// </summary>
    /// <param name="delta"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public static decimal RandomDelta(decimal delta, decimal step, int fraction = 0, bool useNegative = true)
    {
        if (delta == 0) return 0;

        // A zero step falls back to the continuous overload, and fraction is only used on that
        // path.
        if (step == 0) return RandomDelta(delta, fraction);
        //определим коллекцию в которой будем запоминать все допустимые значения
        var items = new List<decimal>();
        // The loop steps before adding, so the list starts one step above the lower bound and ends
        // at delta. For delta 1, step 0.5 and useNegative true it holds -0.5, 0, 0.5 and 1.0. With
        // useNegative false, bottom starts at 0 and the list holds 0.5 and 1.0.
        var top = delta - step;
        var bottom = useNegative ? -delta : 0;
        while (top >= bottom)
        {
            bottom += step;
            items.Add(bottom);
        }

        var rnd = new Random();
        var number = rnd.Next(0, items.Count);
        return items[number];
    }

    #endregion

    #region Атрибут Display

    /// <summary>
    /// Looks up the enum member's field by name and returns its attribute of the given type. It
    /// returns null when the value has no named member, such as an undefined or combined flags
    /// value, or when the attribute is absent. SingleOrDefault throws if the member carries more
    /// than one such attribute.
    /// </summary>
    public static TAttribute? GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
    {
        var enumType = value.GetType();
        var name = Enum.GetName(enumType, value);
        return name != null
            ? enumType.GetField(name)
                  ?.GetCustomAttributes(false)
                  .OfType<TAttribute>()
                  .SingleOrDefault()
              ?? null
            : null;
    }

    #endregion

    public static void RotateImage(this string filename, double angle)
    {
        // The whole file is read into memory first, which lets the same path be overwritten with
        // the result at the end.
        using var stream = new MemoryStream(File.ReadAllBytes(filename));
        using var bmp = SKBitmap.Decode(stream);
        // Считаем угол в радианах
        var radAngle = (Math.PI * angle) / 180;
        // Синус и косинус угла поворота
        var s = (float)Math.Abs(Math.Sin(radAngle));
        // Absolute sine and cosine give the bounding box of the rotated image for any angle. For a
        // 100x50 image turned 90 degrees, s is 1 and c is nearly 0. The new size is then 50x100,
        // because the int casts drop the tiny cosine terms.
        var c = (float)Math.Abs(Math.Cos(radAngle));
        var width = bmp.Width;
        var height = bmp.Height;
        // Размеры нового изображения
        var newWidth = (int)((c * width) + (s * height));
        var newHeight = (int)((c * height) + (s * width));
        // Создаем Bitmap для отрисовки с новыми размерами
        var rotatedBmp = new SKBitmap(newWidth, newHeight);
        // Создаем графический объект для рисования
        using (var skCanvas = new SKCanvas(rotatedBmp))
        {
            // Clear fills the new bitmap with transparent pixels, so the corners that the rotated
            // image does not cover start empty.
            skCanvas.Clear();

            // 2) Устанавливаем в центр
            skCanvas.Translate(newWidth / 2, newHeight / 2);

            // 3) Поворачиваем графический объект на угол в градусах
            skCanvas.RotateDegrees((float)angle);

            // 4)Смещаем  графический объект так, чтобы   повернутое графическое изображение рисовалось по центру 
            //   (если это не сделать,то graphicsObject будет вращаться относительно верхнего левого угла)
            skCanvas.Translate(-width / 2, -height / 2);

            // 5) Отрисовка повернутого изображения на графическом объекте
            skCanvas.DrawBitmap(bmp, new SKPoint(), null);
        }

        // 4.3. Конвертируем Bitmap переменной bmp в объект SKImage-------------
        using var skimg = SKImage.FromBitmap(rotatedBmp);
        // 4.4. Создаем объект SKData из объекта SKImage------------------------
        using var data = skimg.Encode(SKEncodedImageFormat.Jpeg, 100);
        // 4.5. Записываем в выходной файл
        using var fileStream = File.Open(filename, FileMode.Create);
        // The file is always written as JPEG at quality 100, whatever format it had before.
        data.SaveTo(fileStream);
    }

    public static void PdfToExcel(string pdfFilename, string excelFilename)
    {
        // The converter is an external executable expected under the utilities folder next to the
        // program. The paths are passed through ArgumentList, which quotes each one as a separate
        // argument, so spaces in file names are safe to pass.
        string utilityPath = Path.Combine(Program.ExeFolder, "utilities", "pdftoexcel", "PdfToExcelUtil.exe");

        if (!File.Exists(utilityPath))
            throw new Exception("Утилита преобразования pdf в excel не найдена по пути " + utilityPath);

        using var process = new Process()
        {
            StartInfo = new()
            {
                UseShellExecute = false,
                FileName = utilityPath,
                ArgumentList = { pdfFilename, excelFilename },
                CreateNoWindow = true
            }
        };
        process.Start();
        // Blocks the calling thread until the utility exits, so calling this from the UI thread
        // freezes the window meanwhile.
        process.WaitForExit();
    }

    public static bool IsPropertyExists(this Type type, string propertyName)
    {
        // Unlike SetValue and GetValue, the name match here ignores case, so a true result does
        // not guarantee those methods will find the property. A null type gives false.
        return type?.GetProperties().Any(f => f.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)) ?? false;
    }

    public static bool IsBrowsableFalse(this Enum enumValue)
    {
        // Returns true only when the member has a BrowsableAttribute set to false. A member
        // without the attribute counts as browsable, and so does a value whose ToString names no
        // single field.
        var embedded = enumValue.GetType().GetField(enumValue.ToString())?.GetCustomAttribute<BrowsableAttribute>();
        return embedded is { Browsable: false };
    }

    public static void AddOrUpdate(this Dictionary<string, object> d, string key, object value)
    {
        // A null dictionary is ignored; a null key still throws from the dictionary itself.
        if (d is null) return;
        if (d.ContainsKey(key))
            d[key] = value;
        else
            d.Add(key, value);
    }

    private static bool ContainsCyrillic(string text)
    {
        foreach (var ch in text)
            if (IsCyrillic(ch))
                return true;
        return false;
    }

    /// <summary>
    /// Covers the basic Russian alphabet range from А to я plus Ё and ё, which sit outside that
    /// range.
    /// </summary>
    private static bool IsCyrillic(char ch) =>
        ch is >= 'А' and <= 'я' or 'Ё' or 'ё';

    /// <summary>
    /// Replaces each Cyrillic letter that looks like a Latin one with that Latin letter, so text
    /// typed with a mixed keyboard layout compares as Latin. Letters without a lookalike, such as
    /// Д, stay Cyrillic; the code then either throws or, when throwException is false, returns the
    /// original input trimmed.
    /// </summary>
    public static string Transliterate(this string input, bool throwException = true, bool isVin = false)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        (char, char)[] cyrillicToLatinPairs =
        [
            ('А', 'A'), ('а', 'a'),
            ('В', 'B'), ('в', 'b'),
            ('Е', 'E'), ('е', 'e'),
            ('К', 'K'), ('к', 'k'),
            ('М', 'M'), ('м', 'm'),
            ('Н', 'H'), ('н', 'h'),
            ('О', 'O'), ('о', 'o'),
            ('Р', 'P'), ('р', 'p'),
            ('С', 'C'), ('с', 'c'),
            ('Т', 'T'), ('т', 't'),
            ('У', 'Y'), ('у', 'y'),
            ('Х', 'X'), ('х', 'x')
        ];

        var cyrillicToLatin = new Dictionary<char, char>();
        foreach (var (cyrillic, latin) in cyrillicToLatinPairs)
            cyrillicToLatin[cyrillic] = latin;

        // Буффер
        var sb = new StringBuilder(input.Length);

        foreach (var ch in input)
            sb.Append(cyrillicToLatin.TryGetValue(ch, out var latin) ? latin : ch);

        var result = sb.ToString();
        if (isVin)
        {
            result = result.Replace("O", "0").Replace("o", "0");
            result = result.Replace("I", "1").Replace("i", "1");
        }

        if (ContainsCyrillic(result))
        {
            if (throwException)
                throw new Exception($"В строке '{result}' есть русские символы");
            else
                return input.Trim();
        }

        return result;
    }

    /// <summary>
    /// A null string throws here; a string that is not 13 or 15 characters is rejected.
    /// </summary>
    public static bool ValidateOgrn(this string ogrn)
    {
        // Проверяем, что длина ОГРН 13 или 15 цифр
        if (ogrn.Length != 13 && ogrn.Length != 15)
            return false;

        // Проверяем, что ОГРН состоит только из цифр
        if (!long.TryParse(ogrn, out _))
            return false;

        int length = ogrn.Length;

        // The number without its last digit fits in a long even at 14 digits. For the 13-digit
        // "1000000000000", the first 12 digits are 10^11, and 10^11 mod 11 is 10. Then 10 mod 10
        // is 0, which matches the last digit, so the number is valid.
        long ogrnNumber = long.Parse(ogrn[..(length - 1)]);
        int controlDigit = int.Parse(ogrn[^1..]);

        // Вычисляем контрольное число
        int calculatedControlDigit;
        if (length == 13)
        {
            // Для 13-значного ОГРН: контрольное число = (остаток от деления первых 12 цифр ОГРН на 11) % 10
            calculatedControlDigit = (int)((ogrnNumber % 11) % 10);
        }
        else
        {
            // Для 15-значного ОГРН: контрольное число = (остаток от деления первых 14 цифр ОГРН на 13) % 10
            calculatedControlDigit = (int)((ogrnNumber % 13) % 10);
        }

        // Сравниваем полученное контрольное число с последней цифрой ОГРН
        return controlDigit == calculatedControlDigit;
    }

    /// <summary>
    /// A 10-digit INN belongs to a legal entity and a 12-digit one to an individual; any other
    /// length is invalid.
    /// </summary>
    public static bool ValidateInn(this string inn)
    {
        if (inn.Length == 10)
            return ValidateInnForLegalEntity(inn);
        return inn.Length == 12 && ValidateInnForIndividual(inn);
    }

    private static bool ValidateInnForLegalEntity(string inn)
    {
        // Проверяем, что ИНН состоит только из 10 цифр
        if (!long.TryParse(inn, out _))
            return false;

        // Коэффициенты для вычисления контрольной суммы для ЮЛ
        var coefficients = new[] { 2, 4, 10, 3, 5, 9, 4, 6, 8 };

        // Вычисляем контрольную сумму
        var sum = 0;
        // Weighted sum of the first nine digits. For "7700000009", the sum is 7*2+7*4 = 42; 42 mod
        // 11 is 9 and 9 mod 10 is 9, which matches the tenth digit.
        for (var i = 0; i < 9; i++) sum += (inn[i] - '0') * coefficients[i];

        // Вычисляем контрольное значение
        var controlValue = (sum % 11) % 10;

        // Сравниваем с 10-й цифрой ИНН
        return controlValue == inn[9] - '0';
    }

    private static bool ValidateInnForIndividual(string inn)
    {
        if (!long.TryParse(inn, out _))
            return false;

        // Коэффициенты для проверки контрольных цифр
        var coefficients1 = new[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 };
        // The 12-digit number has two check digits. The eleventh is computed from the first ten
        // digits, and the twelfth from the first eleven, including the eleventh check digit
        // itself, with one extra leading weight.
        var coefficients2 = new[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 };

        // Вычисляем контрольную сумму для 11-й цифры
        var sum1 = 0;
        for (var i = 0; i < 10; i++)
            sum1 += (inn[i] - '0') * coefficients1[i];

        // Вычисляем контрольную сумму для 12-й цифры
        var sum2 = 0;
        for (var i = 0; i < 11; i++)
            sum2 += (inn[i] - '0') * coefficients2[i];

        // Вычисляем контрольные значения
        var controlValue1 = (sum1 % 11) % 10;
        var controlValue2 = (sum2 % 11) % 10;

        // Сравниваем с 11-й и 12-й цифрами ИНН
        return controlValue1 == inn[10] - '0' && controlValue2 == inn[11] - '0';
    }

    public static bool IsCommitted(this BaseDocModel payload)
    {
        if (payload == null)
            return false;
        // A document counts as committed once it has a header id; a null document is never
        // committed.
        return payload.HeaderId != null;
    }

    public static object? DeserializeValue(this BaseEntityParameterModel d)
    {
        if (d.Value is null) return null;
        // The stored value is treated as JSON text and deserialized into the type that matches
        // ParameterType. A String parameter must therefore be a quoted JSON string, while a Number
        // is plain JSON text such as 12.5, which becomes 12.5m. A null or blank value returns null
        // without parsing.
        var str = Convert.ToString(d.Value);
        if (string.IsNullOrWhiteSpace(str)) return null;

        try
        {
            return d.ParameterType switch
            {
                ParameterType.String => JsonConvert.DeserializeObject<string>(str),
                ParameterType.Number => JsonConvert.DeserializeObject<decimal?>(str),
                ParameterType.Map => JsonConvert.DeserializeObject<string>(str),
                ParameterType.Sql => JsonConvert.DeserializeObject<string>(str),
                ParameterType.ScriptCsharp => JsonConvert.DeserializeObject<string>(str),
                ParameterType.Date => JsonConvert.DeserializeObject<DateTime?>(str),
                ParameterType.Bool => JsonConvert.DeserializeObject<bool?>(str),
                _ => JsonConvert.DeserializeObject<string>(str)
            };
        }
        catch (Exception e)
        {
            // Any parse error is rethrown with the parameter name and id, keeping the original
            // exception as the inner one.
            throw new Exception(
                $"Не удалось преобразовать значение параметра {d.ParameterName} #{d.ParameterId} из json. Проверьте настройки параметров. \r\n{e.Message}",
                e);
        }
    }

    /// <summary>
    /// Unlike DeserializeValue, this converts the raw value directly with Convert, without JSON
    /// parsing, into the CLR type that matches ParameterType.
    /// </summary>
    public static object? ConvertValue(this BaseEntityParameterModel d)
    {
        try
        {
            return d.ParameterType switch
            {
                ParameterType.String => Convert.ToString(d.Value),
                ParameterType.Number => Convert.ToDecimal(d.Value),
                ParameterType.Map => Convert.ToString(d.Value),
                ParameterType.Sql => Convert.ToString(d.Value),
                ParameterType.ScriptCsharp => Convert.ToString(d.Value),
                ParameterType.Date => Convert.ToDateTime(d.Value),
                ParameterType.Bool => Convert.ToBoolean(d.Value),
                _ => Convert.ToString(d.Value)
            };
        }
        catch (Exception e)
        {
            throw new Exception(
                $"Не удалось преобразовать значение параметра {d.ParameterName} #{d.ParameterId} в json. Проверьте настройки параметров. \r\n{e.Message}",
                e);
        }
    }

    /// <summary>
    /// Генерация имени файла во временной папке
    /// </summary>
    /// <param name="ext">Расширение файла</param>
    /// <returns>Путь к файлу в папке Temp</returns>
    public static string GetTempFilename(string ext)
    {
        // The N format gives 32 hex digits without hyphens. Only a name is generated and no file
        // is created; ext should be given without a leading dot.
        return Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.{ext}");
    }

    public static string? RuInitcap(this string str)
    {
        if (string.IsNullOrWhiteSpace(str)) return str;
        var nonRu = new CultureInfo("ru-RU");
        // The string is lower-cased first because TextInfo.ToTitleCase leaves words that are
        // entirely upper case unchanged. For example, "иВАНОВ иван" becomes "Иванов Иван".
        return nonRu.TextInfo.ToTitleCase(str.ToLower());
    }

    /// <summary>
    /// Fills gaps in org from merge and returns org, which is modified in place; values already set
    /// in org always take precedence.
    /// </summary>
    public static BaseSearchLookUpEditOptions<T> MergeHiddenCrudLeadOrder<T>(this BaseSearchLookUpEditOptions<T> org,
        BaseSearchLookUpEditOptions<T> merge) where T : BaseModel
    {
        if (org == null && merge == null) return null;
        if (org == null) return merge;

        org.CrudService ??= merge.CrudService;
        if (merge.Hidden != null && merge.Hidden.Count > 0)
        {
            org.Hidden ??= new();
            // Hidden entries are merged as a union, skipping those org already has, so repeated
            // merges do not duplicate them.
            foreach (var item in merge.Hidden.Where(h => !org.Hidden.Contains(h)))
                org.Hidden.Add(item);
        }

        if (string.IsNullOrWhiteSpace(org.LeadPropertyName))
            org.LeadPropertyName = merge.LeadPropertyName;

        // A DisplayMember of "Name" is treated like an empty one and is overwritten by a non-blank
        // value from merge.
        if (string.IsNullOrWhiteSpace(org.DisplayMember) || org.DisplayMember == "Name")
            if (!string.IsNullOrWhiteSpace(merge.DisplayMember))
                org.DisplayMember = merge.DisplayMember;

        if (org.ColumnOrder == null || org.ColumnOrder.Count <= 0)
            if (merge.ColumnOrder != null && merge.ColumnOrder.Count > 0)
                org.ColumnOrder = new(merge.ColumnOrder);


        if (merge.Sort != null && merge.Sort.Any())
        {
            org.Sort ??= new();
            // Only sort keys missing from org are added, so org's own direction for a key wins.
            foreach (var item in merge.Sort.Where(s => !org.Sort.ContainsKey(s.Key)))
                org.Sort.Add(item.Key, item.Value);
        }

        return org;
    }
    public static bool HasRight(this HashSet<UserType> list, UserType userType)
    {
        // A null or empty role set grants no rights.
        if (list is null || list.Count == 0) return false;

        return list.Contains(userType);
    }

    public static bool HasRight(this UserModel user, UserType userType)
    {
        if (user is null) return false;

        // Delegates to the set overload, which handles empty roles.
        return user.Roles.HasRight(userType);
    }

    public static bool HasRight(this UserModel user, HashSet<UserType> userTypes)
    {
        if (user is null || user.Roles.Count == 0) return false;

        // True when the user holds at least one of the requested roles.
        return user.Roles.Any(userTypes.Contains);
    }

    public static string? GetDisplayName(this Enum value)
    {
        // Falls back to the enum member's name when there is no DisplayAttribute name.
        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
    }

    public static ConsumerBiType GetConsumerBiType(this FgisDocClaimModel claim)
    {
        ArgumentNullException.ThrowIfNull(claim);

        // A private-person claim always maps to Физ, whatever its OGRN.
        if (claim.ClaimType == ClaimType.Физ)
        {
            return ConsumerBiType.Физ;
        }

        if (claim.ClaimType == ClaimType.НеФгис)
        {
            // For a non-FGIS claim the type comes from the trimmed OGRN length: 15 characters is
            // an individual entrepreneur's number and 13 a legal entity's. Any other length, or
            // another claim type, reaches the exception below.
            if (claim.Ogrn.Trim().Length == 15)
            {
                return ConsumerBiType.ИП;
            }

            if (claim.Ogrn.Trim().Length == 13)
            {
                return ConsumerBiType.ОО;
            }
        }
        throw new ArgumentOutOfRangeException($"Для типа заявки {claim.ClaimType:G} и ОГРН {claim.Ogrn} не удалось определить ФГИС тип заказчика");
    }
}
