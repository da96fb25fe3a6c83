/*
 * Decides which vehicle references a document prints, and checks whether the claim and the
 * checklist VINs match.
 */
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Vehicle;

namespace Velsabex.Services;

/// <summary>
/// Авто, которое напечатается в документе: ссылки чек-листа с добором из записи кузова,
/// а если кузов в чек-листе не указан — ссылки заявки.
/// </summary>
public sealed record DocumentVehicle(int? BrandId, int? ModelId, int? FrameId, int? EngineId, int? CategoryId)
{
    /// <summary>
    /// With no checklist or no positive checklist FrameId, every field comes from the claim.
    /// Otherwise the brand comes only from the checklist, and the model and engine come from the
    /// checklist or else from the frame. The category always comes from the frame, and a value that
    /// is zero or missing becomes null.
    /// </summary>
    public static DocumentVehicle Of(DocClaimModel claim, DocChecklistModel checklist, VehicleFrameModel frame) =>
        (checklist?.FrameId ?? 0) <= 0
            ? new DocumentVehicle(claim?.BrandId, claim?.ModelId, claim?.FrameId, claim?.EngineId, claim?.CategoryId)
            : new DocumentVehicle(
                checklist.BrandId > 0 ? checklist.BrandId : null,
                checklist.ModelId > 0 ? checklist.ModelId : frame?.ModelId is > 0 ? frame.ModelId : null,
                checklist.FrameId,
                checklist.EngineId is > 0 ? checklist.EngineId : frame?.EngineId is > 0 ? frame.EngineId : null,
                frame?.CategoryId is > 0 ? frame.CategoryId : null);

    public static async Task<DocumentVehicle> LoadAsync(DocClaimModel claim, DocChecklistModel checklist)
    {
        // The frame is loaded only when the checklist names a positive frame. Otherwise Of ignores
        // the frame and falls back to the claim.
        var frame = checklist?.FrameId is > 0
            ? await UiExts.GetCrudService<VehicleFrameModel>().GetAsync(checklist.FrameId!.Value)
            : null;
        return Of(claim, checklist, frame);
    }

    /// <summary>
    /// Предупреждение о расхождении VIN заявки и чек-листа.
    /// null, если сверяться нечем или VIN сошлись.
    /// </summary>
    public static string VinMismatchWarning(DocClaimModel claim, DocChecklistModel checklist)
    {
        var claimVin = VinMatch.Key(claim?.Vin);
        var listVin = VinMatch.Key(checklist?.Vin);
        // A missing or empty normalized key on either side means there is nothing to compare, so
        // no warning is given.
        if (string.IsNullOrEmpty(claimVin) || string.IsNullOrEmpty(listVin))
        {
            return null;
        }

        if (VinMatch.SameCar(claimVin, listVin))
        {
            return null;
        }

        // The message quotes the raw VINs, trimmed, rather than the normalized keys that were
        // compared.
        return $"VIN заявки «{claim.Vin.Trim()}» не совпадает с VIN чек-листа «{checklist.Vin.Trim()}»: " +
               "машина печатается по чек-листу, а год выпуска, объём, мощность и массы — из заявки";
    }
}
