/*
 * Grid-cell search lookup for claim documents, built on the shared search lookup base with the
 * claim CRUD service and a long list of hidden columns.
 */
using Velsabex.Controls;
using Velsabex.LookUps;
using Velsabex.Utils;
using JalriTo.Documents;
using DevExpress.XtraGrid.Views.Grid;

namespace Velsabex.RepositoryLookups;

public class DocClaimsRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<DocClaimModel>
{
    /// <summary>
    /// The hidden list removes ids, audit and lock fields, status, laboratory, broker, client,
    /// vehicle, blank and checklist references, counts and comments from the dropdown. Claim
    /// columns not named here are left visible. Because the list uses nameof, renaming a property
    /// keeps it compiling, but a new DocClaimModel property is not hidden unless it is added here.
    /// Unlike the checklist editor, no ColumnOrder is given.
    /// </summary>
    public DocClaimsRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<DocClaimModel>
        {
            CrudService = UiExts.GetCrudService<DocClaimModel>(),
            Hidden =
            [
                nameof(DocClaimModel.Id),
                nameof(DocClaimModel.CreatedBy),
                nameof(DocClaimModel.Created),
                nameof(DocClaimModel.OptimisticLockField),
                nameof(DocClaimModel.HeaderId),
                nameof(DocClaimModel.GlIcon),
                nameof(DocClaimModel.StatusId),
                nameof(DocClaimModel.StatusName),
                nameof(DocClaimModel.LaboratoryId),
                nameof(DocClaimModel.LaboratoryName),
                nameof(DocClaimModel.ClaimType),
                nameof(DocClaimModel.Checked),
                nameof(DocClaimModel.BrokerId),
                nameof(DocClaimModel.BrokerName),
                nameof(DocClaimModel.Client),
                nameof(DocClaimModel.ClientDocument),
                nameof(DocClaimModel.ClientAddress),
                nameof(DocClaimModel.Ogrn),
                nameof(DocClaimModel.BrandId),
                nameof(DocClaimModel.BrandName),
                nameof(DocClaimModel.ModelId),
                nameof(DocClaimModel.ModelName),
                nameof(DocClaimModel.FrameId),
                nameof(DocClaimModel.FrameName),
                nameof(DocClaimModel.EngineId),
                nameof(DocClaimModel.EngineName),
                nameof(DocClaimModel.CategoryId),
                nameof(DocClaimModel.CategoryCode),
                nameof(DocClaimModel.ReleaseYear),
                nameof(DocClaimModel.EngineCapacity),
                nameof(DocClaimModel.Power),
                nameof(DocClaimModel.EquipedWeight),
                nameof(DocClaimModel.MaxWeight),
                nameof(DocClaimModel.GlonassId),
                nameof(DocClaimModel.GlonassModel),
                nameof(DocClaimModel.BackSeatsCnt),
                nameof(DocClaimModel.BlankNoId),
                nameof(DocClaimModel.BlankAddNoId),
                nameof(DocClaimModel.BlankAdd2NoId),
                nameof(DocClaimModel.CheckListId),
                nameof(DocClaimModel.CheckListName),
                nameof(DocClaimModel.CreatedIndex),
                nameof(DocClaimModel.Name),
                nameof(DocClaimModel.Comments),
                nameof(DocClaimModel.CheckListComments),
                nameof(DocClaimModel.DriveType),
                nameof(DocClaimModel.SeatsQty),
                nameof(DocClaimModel.Color),
            ]
        })
    {

    }
}
