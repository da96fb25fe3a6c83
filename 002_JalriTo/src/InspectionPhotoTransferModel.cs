/*
 * Stores integer ids linking an inspection, an inspection file, a checklist and a copied file in
 * inspection_photo_transfers.
 */
namespace JalriTo
{
	[Schema.Table("inspection_photo_transfers")]
	public class InspectionPhotoTransferModel : BaseModel
	{
		public int InspectionId
		{
			get;
			set
			{
				// The C# field keyword backs each property; an equal id returns before assignment,
				// so no notification fires.
				if (field == value)
					return;
				field = value;
				OnPropertyChanged(x => x.InspectionId);
			}
		}

		public int InspectionFileId
		{
			get;
			set
			{
				if (field == value)
					return;
				field = value;
				OnPropertyChanged(x => x.InspectionFileId);
			}
		}

		public int ChecklistId
		{
			get;
			set
			{
				if (field == value)
					return;
				field = value;
				OnPropertyChanged(x => x.ChecklistId);
			}
		}

		public int CopyFileId
		{
			get;
			set
			{
				if (field == value)
					return;
				field = value;
				OnPropertyChanged(x => x.CopyFileId);
			}
		}
	}
}
