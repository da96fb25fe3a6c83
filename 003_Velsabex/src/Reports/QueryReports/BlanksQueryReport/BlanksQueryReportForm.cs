/*
 * Shows the main-blanks report and adds readable document labels to each row once the query has
 * run. PreProcessDataAsync collects the distinct income and disposal document references, which
 * are pairs of source name and id. It turns each pair into a label, trying reflection-based
 * service lookups first and simpler names after. It then writes those labels into the rows'
 * DocIncome and DocDispose columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Velsabex.Controls.QueryReport;
using JalriTo;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Blanks;

namespace Velsabex.Reports.QueryReports.BlanksQueryReport;

public class BlanksQueryReportForm : BaseQueryReportForm<BlanksQueryReportModel, BlanksQueryReportParametersModel>
{
    public BlanksQueryReportForm()
    {
        OnCellDoubleClick += OnOnCellDoubleClick;
    }

    private void OnOnCellDoubleClick(BlanksQueryReportModel data, string fieldname)
    {
        
    }

    /// <summary>
    /// Runs over the fetched rows and changes them in place, so the grid sees the labels the method
    /// adds.
    /// </summary>
    protected override async Task PreProcessDataAsync(List<BlanksQueryReportModel> data)
    {
        // GroupBy on the anonymous type merges rows by value, so a document referenced by many
        // blanks is resolved once.
        var inDoc = data.Select(s => new
        {
            IncomeId = s.DocIncomeId,
            IncomeName = s.DocIncomeName
        }).GroupBy(g => g).Select(g => new IdSourceModel()
        {
            Id = g.Key.IncomeId,
            Source = g.Key.IncomeName
        }).ToDictionary(k => k, _ => "");
        
        // Only rows with both a disposal id and source name take part, because rows from unmatched
        // LEFT joins carry nulls here.
        var outDoc = data
            .Where(w => !string.IsNullOrWhiteSpace(w.DocDisposeName) && w.DocDisposeId != null)
            .Select(s => new
            {
                Id = s.DocDisposeId,
                IncomeName = s.DocDisposeName
            })
            .GroupBy(g => g)
            .Select(g => new IdSourceModel()
            {
                Id = g.Key.Id.Value,
                Source = g.Key.IncomeName
            })
            .ToDictionary(k => k, _ => "");

        // TryAdd keeps the first label when an equal key is already present.
        var docRef = new Dictionary<IdSourceModel, string>();
        foreach (var item in inDoc.Concat(outDoc))
        {
            // If the source name maps to no type, the label is "source #id", for example "gl_x
            // #5".
            var tableType = item.Key.Source.TableNameToType();
            if (tableType == null)
            {
                docRef.TryAdd(item.Key, $"{item.Key.Source} #{item.Key.Id}");
                continue;
            }
            // A fetched Name is tried only when the type has a Name property, a CRUD service type
            // exists, and that service has GetAsync.
            if (tableType.IsPropertyExists("Name"))
            {
                var serviceType = tableType.GetCrudServiceType();
                if(serviceType != null)
                {
                    var service = Activator.CreateInstance(serviceType);
                    if(service != null)
                    {
                        var getMethod = serviceType.GetMethod("GetAsync");
                        if (getMethod != null)
                        {
                            // Calls GetAsync(id, null) through reflection, awaits it, and then
                            // reads Result by name, because the result type is not known at
                            // compile time.
                            var getResult = (Task?)getMethod.Invoke(service, [item.Key.Id, null]);
                            if (getResult != null)
                            {
                                await getResult;
                            
                                var res = getResult.GetValue<object?>("Result")?.GetValue<object?>("Name");
                                if (res != null)
                                {
                                    docRef.TryAdd(item.Key, Convert.ToString(res)!);
                                    continue;
                                }
                            }
                            
                        }
                    }
                }
            }

            // The next fallback uses the type's Display name; the last one uses the CLR type name,
            // each followed by " #id".
            var name = tableType.GetCustomAttribute<DisplayAttribute>()?.Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                docRef.TryAdd(item.Key, $"{name} #{item.Key.Id}");
                continue;
            }

            docRef.TryAdd(item.Key, $"{tableType.Name} #{item.Key.Id}");
        }

        foreach (var row in data)
        {
            // FirstOrDefault matches on Id and Source. When nothing matches, the default pair is
            // returned and the label is null.
            var inDocValue = docRef.FirstOrDefault(f => f.Key.Id == row.DocIncomeId && f.Key.Source == row.DocIncomeName);
            row.DocIncome = inDocValue.Value;

            // This is the same guard as in the disposal query, so rows without a disposal document
            // keep DocDispose unset.
            if (row.DocDisposeId is not null && !string.IsNullOrWhiteSpace(row.DocDisposeName))
            {
                var outDocValue = docRef.FirstOrDefault(f => f.Key.Id == row.DocDisposeId && f.Key.Source == row.DocDisposeName);
                row.DocDispose = outDocValue.Value;
            }
        }
    }
}
