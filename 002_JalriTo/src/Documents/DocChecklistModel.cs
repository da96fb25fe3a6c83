/*
 * Holds one vehicle checklist document mapped to the doc_checklists table. It records the lane,
 * vehicle identity, inspection choices, tire markings, measurements with "not applicable" flags,
 * equipment options and signatories. Each stored value sits in a private backing field behind a
 * property whose setter returns early on an equal value, and otherwise assigns the field and then
 * calls DoPropertyChanged with the matching __Property member. Every key ending in Id pairs with a
 * read-only Name property declared database-computed and tied to that key by RefSource. FrontTires
 * and RearTires have no storage: TireSize rebuilds them on each read, so the six tire setters each
 * raise a second notification for the summary.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Laboratory;
using JalriTo.Vehicle;
using JalriTo.Mobile;
using JalriTo.Interfaces;

namespace JalriTo.Documents
{
		/// <summary>
		/// Чек-листы
		/// </summary>
		[Display(Name = "Чек-листы")]
		[Table("doc_checklists")]
		[MenuPath("DocMenu", 999, false, null)]
		[UseView]
		[Policy(nameof(LaboratoryLaneId), "LaboratoryLanePolicy")]
		public class DocChecklistModel : BaseDocModel, ICreatedIndexModel, ICommentsModel
		{
			/// <summary>
			/// Backing store for Dc. The property over it is read-only, hidden in the property
			/// panel and declared database-computed. No code in this class derives the value, so it
			/// holds only what the setter was last given.
			/// </summary>
			private bool _Dc;
			/// <summary>
			/// ДЗ
			/// </summary>
			[Display(Name = "ДЗ")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			public bool Dc
			{ 
				get
				{
					return _Dc;
				}
				set
				{
					// An equal value returns before assignment, so setting the current value again
					// raises no notification. Every setter in this class opens with the same early
					// exit.
					if( _Dc == value)
						return;

					_Dc = value;
					// The field is written before DoPropertyChanged runs, so a listener that reads
					// Dc during the notification already sees the new value. Every setter in this
					// class keeps this assign-then-notify order.
					DoPropertyChanged( __Property.Dc );
				}
			}

			/// <summary>
			/// DateTime is a struct, so a new document holds DateTime.MinValue here rather than
			/// null. [Required] therefore never fails on this property, because a non-nullable
			/// value is never null.
			/// </summary>
			private DateTime _Dated;
		    /// <summary>
		    /// Дата
		    /// </summary>
		    [Display(Name = "Дата", GroupName = "{Tabs}/Основные/<RowA->", Order = 0)]
		    [Required]
		    [DefaultValueName( "Now" )]
			public DateTime Dated
			{ 
				get
				{
					return _Dated;
				}
				set
				{
					// DateTime.Equals compares only Ticks and ignores Kind. Assigning the same
					// instant with a different Kind, for example Utc over Local with equal ticks,
					// returns here and the field keeps its old Kind.
					if( DateTime.Equals( _Dated, value))
						return;

					_Dated = value;
					// Dated raises only its own notification; no other property in this class is
					// computed from it.
					DoPropertyChanged( __Property.Dated );
				}
			}

			/// <summary>
			/// Lane key. The class-level Policy attribute names this property through nameof, so a
			/// rename keeps that reference in step at compile time. Its Source attribute shows
			/// LaboratoryLaneModel.DisplayName in the lookup, while LaboratoryLaneName below is
			/// bound to the different member LaboratoryLaneModel.Name.
			/// </summary>
			private int _LaboratoryLaneId;
			/// <summary>
			/// Линия #
			/// </summary>
			[Display(Name = "Линия #", GroupName = "{Tabs}/Основные/<RowA->", Order = 1)]
			[Required]
			[Source( typeof(LaboratoryLaneModel), nameof(LaboratoryLaneModel.Id), nameof(LaboratoryLaneModel.DisplayName) )]
			[ColumnInvisible(true)]
			[DefaultValueName( nameof(LaboratoryLaneId) )]
			[MobileField]
			public int LaboratoryLaneId
			{ 
				get
				{
					return _LaboratoryLaneId;
				}
				set
				{
					// A plain int starts at 0, so a fresh document reads 0 until a lane is chosen.
					// Assigning 0 to a fresh instance raises nothing, and [Required] accepts 0
					// because an int is never null.
					if( _LaboratoryLaneId == value)
						return;

					_LaboratoryLaneId = value;
					// This notifies only LaboratoryLaneId. LaboratoryLaneName is not refreshed or
					// notified here when the key changes.
					DoPropertyChanged( __Property.LaboratoryLaneId );
				}
			}

			/// <summary>
			/// Denormalized lane text: read-only, hidden in the property panel and declared
			/// database-computed. RefSource links it to LaboratoryLaneId and
			/// LaboratoryLaneModel.Name, so edits go through the key, not this text.
			/// </summary>
			private string _LaboratoryLaneName;
			/// <summary>
			/// Линия
			/// </summary>
			[Display(Name = "Линия")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(LaboratoryLaneId), nameof(LaboratoryLaneModel.Name))]
			public string LaboratoryLaneName
			{ 
				get
				{
					return _LaboratoryLaneName;
				}
				set
				{
					// Ordinal comparison matches char by char, case-sensitive and without culture
					// rules. Null and an empty string are unequal, so switching between null and
					// "" counts as a change and is notified.
					if( string.Equals(_LaboratoryLaneName, value, StringComparison.Ordinal) )
						    return;

					_LaboratoryLaneName = value;
					DoPropertyChanged( __Property.LaboratoryLaneName );
				}
			}

			/// <summary>
			/// Vehicle identifier, limited to 50 characters and required by its annotations. The
			/// setter stores any length and null, because StringLength and Required are checked
			/// only when the object is validated, not on assignment.
			/// </summary>
			private string _Vin;
			/// <summary>
			/// VIN
			/// </summary>
			[Display(Name = "VIN", GroupName = "{Tabs}/Основные/<RowB->", Order = 2)]
			[StringLength(50)]
			[Required]
			[MobileField]
			public string Vin
			{ 
				get
				{
					return _Vin;
				}
				set
				{
					// Because the comparison is ordinal, entering "abc123" over "ABC123" is
					// treated as a new value: it is stored and notified, not ignored.
					if( string.Equals(_Vin, value, StringComparison.Ordinal) )
						    return;

					_Vin = value;
					DoPropertyChanged( __Property.Vin );
				}
			}

			/// <summary>
			/// Brand key, looked up in VehicleBrandModel by Id with Name as the shown text. As a
			/// non-nullable int it defaults to 0, which [Required] accepts. BrandName is the
			/// companion text bound to this key.
			/// </summary>
			private int _BrandId;
			/// <summary>
			/// Марка #
			/// </summary>
			[Display(Name = "Марка #", GroupName = "{Tabs}/Основные/<RowC->", Order = 4)]
			[Source( typeof(VehicleBrandModel), nameof(VehicleBrandModel.Id), nameof(VehicleBrandModel.Name) )]
			[ColumnInvisible(true)]
			[Required]
			[MobileField]
			public int BrandId
			{ 
				get
				{
					return _BrandId;
				}
				set
				{
					if( _BrandId == value)
						return;

					_BrandId = value;
					// Only BrandId is notified. ModelId is not reset here, so a model chosen for
					// the previous brand stays in place until it is set again.
					DoPropertyChanged( __Property.BrandId );
				}
			}

			/// <summary>
			/// Computed brand text bound by RefSource to BrandId and VehicleBrandModel.Name. It is
			/// read-only and hidden in the property panel, so edits go through BrandId.
			/// </summary>
			private string _BrandName;
			/// <summary>
			/// Марка
			/// </summary>
			[Display(Name = "Марка")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(BrandId), nameof(VehicleBrandModel.Name))]
			public string BrandName
			{ 
				get
				{
					return _BrandName;
				}
				set
				{
					if( string.Equals(_BrandName, value, StringComparison.Ordinal) )
						    return;

					_BrandName = value;
					DoPropertyChanged( __Property.BrandName );
				}
			}

			/// <summary>
			/// Model key from VehicleModelModel with Name as the lookup text. Unlike BrandId it has
			/// no MobileField attribute, although it shares the main tab's &lt;RowC-&gt; with the
			/// brand at the next Order (5 after 4).
			/// </summary>
			private int _ModelId;
			/// <summary>
			/// Модель #
			/// </summary>
			[Display(Name = "Модель #", GroupName = "{Tabs}/Основные/<RowC->", Order = 5)]
			[Source( typeof(VehicleModelModel), nameof(VehicleModelModel.Id), nameof(VehicleModelModel.Name) )]
			[ColumnInvisible(true)]
			[Required]
			public int ModelId
			{ 
				get
				{
					return _ModelId;
				}
				set
				{
					if( _ModelId == value)
						return;

					_ModelId = value;
					DoPropertyChanged( __Property.ModelId );
				}
			}

			/// <summary>
			/// Computed model text bound to ModelId through RefSource. It is read-only, so it
			/// changes only by assignment to this setter.
			/// </summary>
			private string _ModelName;
			/// <summary>
			/// Модель
			/// </summary>
			[Display(Name = "Модель")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(ModelId), nameof(VehicleModelModel.Name))]
			public string ModelName
			{ 
				get
				{
					return _ModelName;
				}
				set
				{
					if( string.Equals(_ModelName, value, StringComparison.Ordinal) )
						    return;

					_ModelName = value;
					DoPropertyChanged( __Property.ModelName );
				}
			}

			/// <summary>
			/// Body key typed int? yet marked [Required]. Null can be held while the document is
			/// being filled in, but DataAnnotations validation rejects it. By contrast, BrandId's
			/// default 0 passes Required.
			/// </summary>
			private int? _FrameId;
			/// <summary>
			/// Кузов #
			/// </summary>
			[Display(Name = "Кузов #", GroupName = "{Tabs}/Основные/<RowD->", Order = 6)]
			[Source( typeof(VehicleFrameModel), nameof(VehicleFrameModel.Id), nameof(VehicleFrameModel.Name) )]
			[ColumnInvisible(true)]
			[Required]
			public int? FrameId
			{ 
				get
				{
					return _FrameId;
				}
				set
				{
					// Lifted int? equality treats two nulls as equal, and null against any number
					// as unequal. Clearing an already-empty key raises nothing, while going from 5
					// to null raises one notification.
					if( _FrameId == value)
						return;

					_FrameId = value;
					DoPropertyChanged( __Property.FrameId );
				}
			}

			/// <summary>
			/// Computed body text bound to FrameId and VehicleFrameModel.Name. It stays null
			/// whenever nothing has assigned it.
			/// </summary>
			private string _FrameName;
			/// <summary>
			/// Кузов
			/// </summary>
			[Display(Name = "Кузов")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(FrameId), nameof(VehicleFrameModel.Name))]
			public string FrameName
			{ 
				get
				{
					return _FrameName;
				}
				set
				{
					if( string.Equals(_FrameName, value, StringComparison.Ordinal) )
						    return;

					_FrameName = value;
					DoPropertyChanged( __Property.FrameName );
				}
			}

			/// <summary>
			/// Drive type is a nullable enum, so a new document can start with no choice selected.
			/// [Required] then rejects the null when the model is validated. It shares
			/// &lt;RowE-&gt; with TransmissionType, Order 8 before 9.
			/// </summary>
			private DriveType? _DriveType;
		    /// <summary>
		    /// Тип привода
		    /// </summary>
		    [Display(Name = "Тип привода", GroupName = "{Tabs}/Основные/<RowE->", Order = 8)]
		    [Required]
		    [MobileField]
		    public DriveType? DriveType
			{ 
				get
				{
					return _DriveType;
				}
				set
				{
					// Nullable enum equality is by underlying value, and null equals only null.
					// Reselecting the same option therefore raises nothing.
					if(_DriveType == value)
						return;

					_DriveType = value;
					DoPropertyChanged( __Property.DriveType );
				}
			}

			/// <summary>
			/// Gearbox type follows the same nullable-but-required pattern as DriveType: null is
			/// storable, and validation reports it.
			/// </summary>
			private TransmissionType? _TransmissionType;
		    /// <summary>
		    /// Тип КПП
		    /// </summary>
		    [Display(Name = "Тип КПП", GroupName = "{Tabs}/Основные/<RowE->", Order = 9)]
		    [Required]
		    [MobileField]
		    public TransmissionType? TransmissionType
			{ 
				get
				{
					return _TransmissionType;
				}
				set
				{
					if(_TransmissionType == value)
						return;

					_TransmissionType = value;
					DoPropertyChanged( __Property.TransmissionType );
				}
			}

			/// <summary>
			/// Engine type sits in the inspection tab's engine group at Order 220, not on the main
			/// tab. It has no Required attribute, so null passes validation.
			/// </summary>
			private EngineType? _EngineType;
			/// <summary>
			/// Тип двигателя
			/// </summary>
			[Display(Name = "Тип двигателя", GroupName = "{Tabs}/Осмотр/Двигатель/<RowD->", Order = 220)]
			[MobileField]
			public EngineType? EngineType
			{ 
				get
				{
					return _EngineType;
				}
				set
				{
					if(_EngineType == value)
						return;

					_EngineType = value;
					DoPropertyChanged( __Property.EngineType );
				}
			}

			/// <summary>
			/// Optional engine key in the main tab's &lt;RowD-&gt; next to FrameId (Order 7 after
			/// 6). It has neither Required nor MobileField, so null is a valid state here.
			/// </summary>
			private int? _EngineId;
			/// <summary>
			/// Двигатель #
			/// </summary>
			[Display(Name = "Двигатель #", GroupName = "{Tabs}/Основные/<RowD->", Order = 7)]
			[ColumnInvisible(true)]
			[Source( typeof(VehicleEngineModel), nameof(VehicleEngineModel.Id), nameof(VehicleEngineModel.Name) )]
			public int? EngineId
			{ 
				get
				{
					return _EngineId;
				}
				set
				{
					if( _EngineId == value)
						return;

					_EngineId = value;
					DoPropertyChanged( __Property.EngineId );
				}
			}

			/// <summary>
			/// Computed engine text bound to EngineId and VehicleEngineModel.Name. It is distinct
			/// from EngineModel further down, which is free text typed by the user.
			/// </summary>
			private string _EngineName;
			/// <summary>
			/// Двигатель
			/// </summary>
			[Display(Name = "Двигатель")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(EngineId), nameof(VehicleEngineModel.Name))]
			public string EngineName
			{ 
				get
				{
					return _EngineName;
				}
				set
				{
					if( string.Equals(_EngineName, value, StringComparison.Ordinal) )
						    return;

					_EngineName = value;
					DoPropertyChanged( __Property.EngineName );
				}
			}

			/// <summary>
			/// Date index value: hidden from browsing by Browsable(false), read-only and declared
			/// database-computed. Its display format dd.MM.yyyy shows only the date part, so two
			/// values on the same day with different times look identical.
			/// </summary>
			private DateTime? _CreatedIndex;
			/// <summary>
			/// Дата (индекс)
			/// </summary>
			[Display(Name = "Дата (индекс)")]
			[ReadOnly(true)]
			[Browsable( false )]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[DisplayFormat(DataFormatString="dd.MM.yyyy")]
			public DateTime? CreatedIndex
			{ 
				get
				{
					return _CreatedIndex;
				}
				set
				{
					// Nullable DateTime equality compares Ticks when both sides have a value, with
					// the same Kind-blind behaviour as Dated. Null equals only null.
					if(_CreatedIndex == value)
						return;

					_CreatedIndex = value;
					DoPropertyChanged( __Property.CreatedIndex );
				}
			}

			/// <summary>
			/// Document name, declared database-computed and hidden both as a column and in the
			/// property panel. No code here builds it from other fields, so it holds whatever was
			/// last assigned.
			/// </summary>
			private string _Name;
			/// <summary>
			/// Наименование
			/// </summary>
			[Display(Name = "Наименование")]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[ReadOnly(true)]
			[ColumnInvisible(true)]
			[PropertyInvisible(true)]
			public string Name
			{ 
				get
				{
					return _Name;
				}
				set
				{
					if( string.Equals(_Name, value, StringComparison.Ordinal) )
						    return;

					_Name = value;
					DoPropertyChanged( __Property.Name );
				}
			}

			/// <summary>
			/// Free-text remark capped at 500 characters by StringLength. It sits on the main tab
			/// with no row marker or Order, and the setter stores the value exactly as given,
			/// including null.
			/// </summary>
			private string _Comments;
			/// <summary>
			/// Комментарий
			/// </summary>
			[Display(Name = "Комментарий", GroupName = "{Tabs}/Основные" )]
			[StringLength(500)]
			public string Comments
			{ 
				get
				{
					return _Comments;
				}
				set
				{
					if( string.Equals(_Comments, value, StringComparison.Ordinal) )
						    return;

					_Comments = value;
					DoPropertyChanged( __Property.Comments );
				}
			}

			/// <summary>
			/// The three signatory keys, BossId, ExpertId and TraineeId, all look up StaffModel by
			/// Id and show Name. All are optional int? values with no Order, and each has its own
			/// computed Name companion.
			/// </summary>
			private int? _BossId;
			/// <summary>
			/// Руководитель #
			/// </summary>
			[Display(Name = "Руководитель #", GroupName = "{Tabs}/Подписанты")]
			[Source( typeof(StaffModel), nameof(StaffModel.Id), nameof(StaffModel.Name) )]
			[ColumnInvisible(true)]
			public int? BossId
			{ 
				get
				{
					return _BossId;
				}
				set
				{
					if( _BossId == value)
						return;

					_BossId = value;
					DoPropertyChanged( __Property.BossId );
				}
			}

			/// <summary>
			/// Computed name for BossId via RefSource to StaffModel.Name. It is not updated when
			/// BossId changes in this class.
			/// </summary>
			private string _BossName;
			/// <summary>
			/// Руководитель
			/// </summary>
			[Display(Name = "Руководитель")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(BossId), nameof(StaffModel.Name))]
			public string BossName
			{ 
				get
				{
					return _BossName;
				}
				set
				{
					if( string.Equals(_BossName, value, StringComparison.Ordinal) )
						    return;

					_BossName = value;
					DoPropertyChanged( __Property.BossName );
				}
			}

			/// <summary>
			/// Expert key with the same StaffModel lookup as BossId. Nothing here stops one person
			/// from being chosen for more than one signatory role.
			/// </summary>
			private int? _ExpertId;
			/// <summary>
			/// Эксперт #
			/// </summary>
			[Display(Name = "Эксперт #", GroupName = "{Tabs}/Подписанты")]
			[Source( typeof(StaffModel), nameof(StaffModel.Id), nameof(StaffModel.Name) )]
			[ColumnInvisible(true)]
			public int? ExpertId
			{ 
				get
				{
					return _ExpertId;
				}
				set
				{
					if( _ExpertId == value)
						return;

					_ExpertId = value;
					DoPropertyChanged( __Property.ExpertId );
				}
			}

			/// <summary>
			/// Computed expert name bound to ExpertId.
			/// </summary>
			private string _ExpertName;
			/// <summary>
			/// Эксперт
			/// </summary>
			[Display(Name = "Эксперт")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(ExpertId), nameof(StaffModel.Name))]
			public string ExpertName
			{ 
				get
				{
					return _ExpertName;
				}
				set
				{
					if( string.Equals(_ExpertName, value, StringComparison.Ordinal) )
						    return;

					_ExpertName = value;
					DoPropertyChanged( __Property.ExpertName );
				}
			}

			/// <summary>
			/// Trainee key, optional like the other two signatories; null means no trainee is
			/// recorded.
			/// </summary>
			private int? _TraineeId;
			/// <summary>
			/// Стажер #
			/// </summary>
			[Display(Name = "Стажер #", GroupName = "{Tabs}/Подписанты")]
			[Source( typeof(StaffModel), nameof(StaffModel.Id), nameof(StaffModel.Name) )]
			[ColumnInvisible(true)]
			public int? TraineeId
			{ 
				get
				{
					return _TraineeId;
				}
				set
				{
					if( _TraineeId == value)
						return;

					_TraineeId = value;
					DoPropertyChanged( __Property.TraineeId );
				}
			}

			/// <summary>
			/// Computed trainee name bound to TraineeId and StaffModel.Name.
			/// </summary>
			private string _TraineeName;
			/// <summary>
			/// Стажер
			/// </summary>
			[Display(Name = "Стажер")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(TraineeId), nameof(StaffModel.Name))]
			public string TraineeName
			{ 
				get
				{
					return _TraineeName;
				}
				set
				{
					if( string.Equals(_TraineeName, value, StringComparison.Ordinal) )
						    return;

					_TraineeName = value;
					DoPropertyChanged( __Property.TraineeName );
				}
			}
			/// <summary>
			/// Optional broker key in &lt;RowB-&gt; after Vin (Order 3 after 2). Its lookup shows
			/// BrokerModel.CustomerName, whereas BrokerName below is bound to BrokerModel.Name, so
			/// the list text and the companion name come from different members.
			/// </summary>
			private int? _BrokerId;
			/// <summary>
			/// Брокер #
			/// </summary>
			[Display(Name = "Брокер #", GroupName = "{Tabs}/Основные/<RowB->", Order = 3)]
			[Source( typeof(BrokerModel), nameof(BrokerModel.Id), nameof(BrokerModel.CustomerName) )]
			[ColumnInvisible(true)]
			[MobileField]
			public int? BrokerId
			{ 
				get
				{
					return _BrokerId;
				}
				set
				{
					if( _BrokerId == value)
						return;

					_BrokerId = value;
					DoPropertyChanged( __Property.BrokerId );
				}
			}

			/// <summary>
			/// Computed broker text via RefSource to BrokerId and BrokerModel.Name. It is read-only
			/// and hidden in the property panel.
			/// </summary>
			private string _BrokerName;
			/// <summary>
			/// Брокер
			/// </summary>
			[Display(Name = "Брокер")]
			[ReadOnly(true)]
			[PropertyInvisible(true)]
			[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
			[RefSource(nameof(BrokerId), nameof(BrokerModel.Name))]
			public string BrokerName
			{ 
				get
				{
					return _BrokerName;
				}
				set
				{
					if( string.Equals(_BrokerName, value, StringComparison.Ordinal) )
						    return;

					_BrokerName = value;
					DoPropertyChanged( __Property.BrokerName );
				}
			}

			/// <summary>
			/// The engine inspection choices are CylinderArrangement (212), EnginePlacement (213),
			/// EngineTurbo (211) and MufflersCount (214). Display Order, not declaration sequence,
			/// ranks them, so EngineTurbo comes first although it is declared third.
			/// </summary>
			private CylinderArrangement? _CylinderArrangement;
		    /// <summary>
		    /// Расположение цилиндров
		    /// </summary>
		    [Display(Name = "Расположение цилиндров", ShortName = "Цилиндры", GroupName = "{Tabs}/Осмотр/Двигатель/<RowA->", Order = 212)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public CylinderArrangement? CylinderArrangement
			{ 
				get
				{
					return _CylinderArrangement;
				}
				set
				{
					if(_CylinderArrangement == value)
						return;

					_CylinderArrangement = value;
					DoPropertyChanged( __Property.CylinderArrangement );
				}
			}

			/// <summary>
			/// Engine placement shares &lt;RowB-&gt; with MufflersCount, Order 213 before 214. Null
			/// means no placement has been recorded.
			/// </summary>
			private EnginePlacement? _EnginePlacement;
		    /// <summary>
		    /// Расположение двигателя
		    /// </summary>
		    [Display(Name = "Расположение двигателя", ShortName = "Расположение", GroupName = "{Tabs}/Осмотр/Двигатель/<RowB->", Order = 213)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public EnginePlacement? EnginePlacement
			{ 
				get
				{
					return _EnginePlacement;
				}
				set
				{
					if(_EnginePlacement == value)
						return;

					_EnginePlacement = value;
					DoPropertyChanged( __Property.EnginePlacement );
				}
			}

			/// <summary>
			/// Turbo choice at Order 211, the lowest in the engine group. It shares &lt;RowA-&gt;
			/// with CylinderArrangement.
			/// </summary>
			private EngineTurbo? _EngineTurbo;
		    /// <summary>
		    /// Турбина ДВС
		    /// </summary>
		    [Display(Name = "Турбина ДВС", ShortName = "Турбина", GroupName = "{Tabs}/Осмотр/Двигатель/<RowA->", Order = 211)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public EngineTurbo? EngineTurbo
			{ 
				get
				{
					return _EngineTurbo;
				}
				set
				{
					if(_EngineTurbo == value)
						return;

					_EngineTurbo = value;
					DoPropertyChanged( __Property.EngineTurbo );
				}
			}

			/// <summary>
			/// Parking brake and service brake make up the transmission-and-brakes group, Orders
			/// 222 and 223. Both are nullable enums without Required, so they may stay empty.
			/// </summary>
			private ParkingBrake? _ParkingBrake;
		    /// <summary>
		    /// Стояночный тормоз
		    /// </summary>
		    [Display(Name = "Стояночный тормоз", GroupName = "{Tabs}/Осмотр/Трансмиссия и тормоза/<RowB->", Order = 222)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public ParkingBrake? ParkingBrake
			{ 
				get
				{
					return _ParkingBrake;
				}
				set
				{
					if(_ParkingBrake == value)
						return;

					_ParkingBrake = value;
					DoPropertyChanged( __Property.ParkingBrake );
				}
			}

			/// <summary>
			/// Service brake system, stored the same way as ParkingBrake.
			/// </summary>
			private BrakeSystem? _BrakeSystem;
		    /// <summary>
		    /// Рабочая тормозная система
		    /// </summary>
		    [Display(Name = "Рабочая тормозная система", GroupName = "{Tabs}/Осмотр/Трансмиссия и тормоза/<RowB->", Order = 223)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public BrakeSystem? BrakeSystem
			{ 
				get
				{
					return _BrakeSystem;
				}
				set
				{
					if(_BrakeSystem == value)
						return;

					_BrakeSystem = value;
					DoPropertyChanged( __Property.BrakeSystem );
				}
			}

			/// <summary>
			/// A nullable enum rather than an integer, so only the members of MufflersCount can be
			/// stored. Null means the count was not recorded.
			/// </summary>
			private MufflersCount? _MufflersCount;
		    /// <summary>
		    /// Количество глушителей
		    /// </summary>
		    [Display(Name = "Количество глушителей", ShortName = "Глушители", GroupName = "{Tabs}/Осмотр/Двигатель/<RowB->", Order = 214)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public MufflersCount? MufflersCount
			{ 
				get
				{
					return _MufflersCount;
				}
				set
				{
					if(_MufflersCount == value)
						return;

					_MufflersCount = value;
					DoPropertyChanged( __Property.MufflersCount );
				}
			}

			/// <summary>
			/// Headlight type in the body-and-optics group, Order 231, after BodyColor at 230 in
			/// the same row.
			/// </summary>
			private HeadlightsType? _HeadlightsType;
		    /// <summary>
		    /// Тип фар
		    /// </summary>
		    [Display(Name = "Тип фар", GroupName = "{Tabs}/Осмотр/Кузов и оптика/<RowA->", Order = 231)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public HeadlightsType? HeadlightsType
			{ 
				get
				{
					return _HeadlightsType;
				}
				set
				{
					if(_HeadlightsType == value)
						return;

					_HeadlightsType = value;
					DoPropertyChanged( __Property.HeadlightsType );
				}
			}

			/// <summary>
			/// Front tire width, one of the three parts that TireSize joins into FrontTires. It
			/// shares &lt;RowA-&gt; with RearTireWidth, Order 240 then 241, and the heights and
			/// radii alternate the same way up to 245.
			/// </summary>
			private int? _FrontTireWidth;
		    /// <summary>
		    /// Маркировка колес (перед., ширина)
		    /// </summary>
		    [Display(Name = "Маркировка колес (перед., ширина)", ShortName = "Ширина, перед.", GroupName = "{Tabs}/Оснащение/Шины/<RowA->", Order = 240)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public int? FrontTireWidth
			{ 
				get
				{
					return _FrontTireWidth;
				}
				set
				{
					if( _FrontTireWidth == value)
						return;

					_FrontTireWidth = value;
					// FrontTires has no field or setter, so this extra notification is its only
					// change signal. It is raised after the field update, so a listener reading
					// FrontTires gets the rebuilt text, for example "205/55R16" once width 205
					// joins height 55 and radius "16".
					DoPropertyChanged( __Property.FrontTires );
					DoPropertyChanged( __Property.FrontTireWidth );
				}
			}

			private int? _FrontTireHeight;
		    /// <summary>
		    /// Маркировка колес (перед., профиль)
		    /// </summary>
		    [Display(Name = "Маркировка колес (перед., профиль)", ShortName = "Профиль, перед.", GroupName = "{Tabs}/Оснащение/Шины/<RowB->", Order = 242)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public int? FrontTireHeight
			{ 
				get
				{
					return _FrontTireHeight;
				}
				set
				{
					if( _FrontTireHeight == value)
						return;

					_FrontTireHeight = value;
					// Setting the height to null makes FrontTires read as an empty string, and
					// this notification tells listeners that the summary has gone blank.
					DoPropertyChanged( __Property.FrontTires );
					DoPropertyChanged( __Property.FrontTireHeight );
				}
			}

			/// <summary>
			/// The radius is free text of at most 20 characters rather than a number, so it may
			/// already carry a letter prefix. TireSize adds "R" only when the trimmed text starts
			/// with a digit, so "16" and "R16" both end as "...R16".
			/// </summary>
			private string _FrontTireRadius;
		    /// <summary>
		    /// Маркировка колес (перед., радиус)
		    /// </summary>
		    [Display(Name = "Маркировка колес (перед., радиус)", ShortName = "Радиус, перед.", GroupName = "{Tabs}/Оснащение/Шины/<RowC->", Order = 244)]
		    [StringLength(20)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public string FrontTireRadius
			{ 
				get
				{
					return _FrontTireRadius;
				}
				set
				{
					if( string.Equals(_FrontTireRadius, value, StringComparison.Ordinal) )
						    return;

					_FrontTireRadius = value;
					// As with width and height, both the summary and the part are notified,
					// summary first.
					DoPropertyChanged( __Property.FrontTires );
					DoPropertyChanged( __Property.FrontTireRadius );
				}
			}
			/// <summary>
			/// Rear counterpart of FrontTireWidth; it feeds RearTires instead of FrontTires.
			/// </summary>
			private int? _RearTireWidth;
		    /// <summary>
		    /// Маркировка колес (задн., ширина)
		    /// </summary>
		    [Display(Name = "Маркировка колес (задн., ширина)", ShortName = "Ширина, задн.", GroupName = "{Tabs}/Оснащение/Шины/<RowA->", Order = 241)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public int? RearTireWidth
			{ 
				get
				{
					return _RearTireWidth;
				}
				set
				{
					if( _RearTireWidth == value)
						return;

					_RearTireWidth = value;
					// The rear parts notify RearTires, never FrontTires, so the front and rear
					// summaries update independently.
					DoPropertyChanged( __Property.RearTires );
					DoPropertyChanged( __Property.RearTireWidth );
				}
			}

			/// <summary>
			/// Rear tire profile (aspect) value, Order 243, between the front profile at 242 and
			/// the front radius at 244.
			/// </summary>
			private int? _RearTireHeight;
		    /// <summary>
		    /// Маркировка колес (задн., профиль)
		    /// </summary>
		    [Display(Name = "Маркировка колес (задн., профиль)", ShortName = "Профиль, задн.", GroupName = "{Tabs}/Оснащение/Шины/<RowB->", Order = 243)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public int? RearTireHeight
			{ 
				get
				{
					return _RearTireHeight;
				}
				set
				{
					if( _RearTireHeight == value)
						return;

					_RearTireHeight = value;
					DoPropertyChanged( __Property.RearTires );
					DoPropertyChanged( __Property.RearTireHeight );
				}
			}

			/// <summary>
			/// Rear radius text, trimmed and possibly prefixed with "R" by TireSize when RearTires
			/// is read.
			/// </summary>
			private string _RearTireRadius;
		    /// <summary>
		    /// Маркировка колес (задн., радиус)
		    /// </summary>
		    [Display(Name = "Маркировка колес (задн., радиус)", ShortName = "Радиус, задн.", GroupName = "{Tabs}/Оснащение/Шины/<RowC->", Order = 245)]
		    [StringLength(20)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public string RearTireRadius
			{ 
				get
				{
					return _RearTireRadius;
				}
				set
				{
					if( string.Equals(_RearTireRadius, value, StringComparison.Ordinal) )
						    return;

					_RearTireRadius = value;
					// A change to any rear part raises RearTires before RearTireRadius, matching
					// the order used by the front setters.
					DoPropertyChanged( __Property.RearTires );
					DoPropertyChanged( __Property.RearTireRadius );
				}
			}
			/// <summary>
			/// Builds the front marking from the current fields on every call, with nothing cached.
			/// FrontTires delegates here, so the method and the property always return the same
			/// string.
			/// </summary>
			public string FrontTireSize()
			{
				return TireSize(FrontTireWidth, FrontTireHeight, FrontTireRadius);
			}

			/// <summary>
			/// Rear equivalent of FrontTireSize. RearTires reads through it.
			/// </summary>
			public string RearTireSize()
			{
				return TireSize(RearTireWidth, RearTireHeight, RearTireRadius);
			}
		/// <summary>
		/// Шины перед.
		/// </summary>
		[Display(Name = "Шины перед.")]
		[ReadOnly(true)]
		[PropertyInvisible(true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		public string FrontTires => FrontTireSize();
		/// <summary>
		/// Шины задн.
		/// </summary>
		[Display(Name = "Шины задн.")]
		[ReadOnly(true)]
		[PropertyInvisible(true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		public string RearTires => RearTireSize();

			/// <summary>
			/// Returns an empty string unless width and height both have values and radius holds a
			/// non-whitespace character. Trace: 205, 55 and " 16 " trims to "16", gains "R" and
			/// gives "205/55R16"; 225, 45 and "R17" keeps its prefix and gives "225/45R17".
			/// </summary>
			private static string TireSize(int? width, int? height, string radius)
			{
				// One missing part blanks the whole result instead of producing a partial marking
				// such as "205/55". This guard also makes value[0] below valid, because trimming a
				// non-blank string leaves at least one character.
				if(!width.HasValue || !height.HasValue || string.IsNullOrWhiteSpace(radius))
					return "";
				string value = radius.Trim();
				// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0–9. Text
				// starting with a letter, such as "ZR17", is left as is and gives "245/40ZR17" for
				// width 245 and height 40.
				if(char.IsDigit(value[0]))
					value = "R" + value;
				// Width and height are joined by "/" and the radius text is appended directly,
				// with no space between them.
				return width.Value + "/" + height.Value + value;
			}
			/// <summary>
			/// Body colour as free text capped at 100 characters. Any spelling is accepted, and
			/// values differing only in case count as different.
			/// </summary>
			private string _BodyColor;
			/// <summary>
			/// Цвет кузова
			/// </summary>
			[Display(Name = "Цвет кузова", GroupName = "{Tabs}/Осмотр/Кузов и оптика/<RowA->", Order = 230)]
			[StringLength(100)]
			[ColumnInvisible(true)]
			[MobileField]
			public string BodyColor
			{ 
				get
				{
					return _BodyColor;
				}
				set
				{
					if( string.Equals(_BodyColor, value, StringComparison.Ordinal) )
						    return;

					_BodyColor = value;
					DoPropertyChanged( __Property.BodyColor );
				}
			}

			/// <summary>
			/// Odometer reading in km as int?. No Range attribute bounds it, so any int, including
			/// negative numbers, passes annotation validation.
			/// </summary>
			private int? _Mileage;
			/// <summary>
			/// Пробег, км
			/// </summary>
			[Display(Name = "Пробег, км", GroupName = "{Tabs}/Основные/<RowF->", Order = 10)]
			[ColumnInvisible(true)]
			[MobileField]
			public int? Mileage
			{ 
				get
				{
					return _Mileage;
				}
				set
				{
					if( _Mileage == value)
						return;

					_Mileage = value;
					DoPropertyChanged( __Property.Mileage );
				}
			}

			/// <summary>
			/// Front pressure in kPa as decimal?, limited to 0–1000 by Range only when the object
			/// is validated. The setter stores a value such as 1200 unchanged.
			/// </summary>
			private decimal? _TirePressureFront;
		    /// <summary>
		    /// Давление в шинах, кПа (перед.)
		    /// </summary>
		    [Display(Name = "Давление в шинах, кПа (перед.)", ShortName = "Давление, перед.", GroupName = "{Tabs}/Оснащение/Шины/<RowD->", Order = 246)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [Range(0, 1000)]
		    public decimal? TirePressureFront
			{ 
				get
				{
					return _TirePressureFront;
				}
				set
				{
					// Decimal equality is by numeric value, so assigning 220.00 over 220.0 returns
					// here and the field keeps its earlier scale.
					if(_TirePressureFront == value)
						return;

					_TirePressureFront = value;
					DoPropertyChanged( __Property.TirePressureFront );
				}
			}

			/// <summary>
			/// Rear pressure, with the same 0–1000 Range and storage rules as TirePressureFront.
			/// </summary>
			private decimal? _TirePressureRear;
		    /// <summary>
		    /// Давление в шинах, кПа (задн.)
		    /// </summary>
		    [Display(Name = "Давление в шинах, кПа (задн.)", ShortName = "Давление, задн.", GroupName = "{Tabs}/Оснащение/Шины/<RowD->", Order = 247)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [Range(0, 1000)]
		    public decimal? TirePressureRear
			{ 
				get
				{
					return _TirePressureRear;
				}
				set
				{
					if(_TirePressureRear == value)
						return;

					_TirePressureRear = value;
					DoPropertyChanged( __Property.TirePressureRear );
				}
			}

			/// <summary>
			/// Engine model text up to 200 characters, followed by EngineModelNotApplicable at
			/// Order 216 in the same &lt;RowC-&gt;. The text and the flag are separate fields, and
			/// neither setter clears or changes the other.
			/// </summary>
			private string _EngineModel;
			/// <summary>
			/// Модель и номер ДВС (модель)
			/// </summary>
			[Display(Name = "Модель и номер ДВС (модель)", ShortName = "Модель", GroupName = "{Tabs}/Осмотр/Двигатель/<RowC->", Order = 215)]
			[StringLength(200)]
			[ColumnInvisible(true)]
			[MobileField]
			public string EngineModel
			{ 
				get
				{
					return _EngineModel;
				}
				set
				{
					if( string.Equals(_EngineModel, value, StringComparison.Ordinal) )
						    return;

					_EngineModel = value;
					DoPropertyChanged( __Property.EngineModel );
				}
			}

			/// <summary>
			/// The flag for EngineModel is a plain bool; false is both its default and its unticked
			/// state.
			/// </summary>
			private bool _EngineModelNotApplicable;
			/// <summary>
			/// не применяется
			/// </summary>
			[Display(Name = "не применяется", GroupName = "{Tabs}/Осмотр/Двигатель/<RowC->", Order = 216)]
			[ColumnInvisible(true)]
			[MobileField]
			public bool EngineModelNotApplicable
			{ 
				get
				{
					return _EngineModelNotApplicable;
				}
				set
				{
					if( _EngineModelNotApplicable == value)
						return;

					_EngineModelNotApplicable = value;
					DoPropertyChanged( __Property.EngineModelNotApplicable );
				}
			}

			/// <summary>
			/// Engine number text up to 200 characters, paired with EngineNumberNotApplicable at
			/// Order 218 in the same row.
			/// </summary>
			private string _EngineNumber;
			/// <summary>
			/// Модель и номер ДВС (номер)
			/// </summary>
			[Display(Name = "Модель и номер ДВС (номер)", ShortName = "Номер", GroupName = "{Tabs}/Осмотр/Двигатель/<RowC->", Order = 217)]
			[StringLength(200)]
			[ColumnInvisible(true)]
			[MobileField]
			public string EngineNumber
			{ 
				get
				{
					return _EngineNumber;
				}
				set
				{
					if( string.Equals(_EngineNumber, value, StringComparison.Ordinal) )
						    return;

					_EngineNumber = value;
					DoPropertyChanged( __Property.EngineNumber );
				}
			}

			/// <summary>
			/// The flag for EngineNumber follows the same independent-field rule as
			/// EngineModelNotApplicable.
			/// </summary>
			private bool _EngineNumberNotApplicable;
			/// <summary>
			/// не применяется
			/// </summary>
			[Display(Name = "не применяется", GroupName = "{Tabs}/Осмотр/Двигатель/<RowC->", Order = 218)]
			[ColumnInvisible(true)]
			[MobileField]
			public bool EngineNumberNotApplicable
			{ 
				get
				{
					return _EngineNumberNotApplicable;
				}
				set
				{
					if( _EngineNumberNotApplicable == value)
						return;

					_EngineNumberNotApplicable = value;
					DoPropertyChanged( __Property.EngineNumberNotApplicable );
				}
			}

			/// <summary>
			/// Records only whether an engine photo was taken, not the photo itself, at Order 219
			/// in &lt;RowD-&gt; before EngineType at 220.
			/// </summary>
			private bool _EnginePhotoTaken;
			/// <summary>
			/// Фото ДВС
			/// </summary>
			[Display(Name = "Фото ДВС", ShortName = "Фото", GroupName = "{Tabs}/Осмотр/Двигатель/<RowD->", Order = 219)]
			[ColumnInvisible(true)]
			[MobileField]
			public bool EnginePhotoTaken
			{ 
				get
				{
					return _EnginePhotoTaken;
				}
				set
				{
					if( _EnginePhotoTaken == value)
						return;

					_EnginePhotoTaken = value;
					DoPropertyChanged( __Property.EnginePhotoTaken );
				}
			}

			/// <summary>
			/// Hidden in the property panel but marked MobileField. No other property in this class
			/// reads it or changes it when it is set.
			/// </summary>
			private bool _ExtraParams;
			/// <summary>
			/// Доп. замеры
			/// </summary>
			[Display(Name = "Доп. замеры")]
			[PropertyInvisible(true)]
			[MobileField]
			public bool ExtraParams
			{ 
				get
				{
					return _ExtraParams;
				}
				set
				{
					if( _ExtraParams == value)
						return;

					_ExtraParams = value;
					DoPropertyChanged( __Property.ExtraParams );
				}
			}

			/// <summary>
			/// Measurement block: each value is a decimal? bounded 0–5000 by Range, and each
			/// carries a MeasureNorm with its own Min and/or Max. Range is what validation checks
			/// on entry; the setters check neither, so 250 is stored here even though the norm Min
			/// is 300.
			/// </summary>
			private decimal? _FrontPlateLower;
		    /// <summary>
		    /// Высота от ОП передний гос.знак (низ)
		    /// </summary>
		    [Display(Name = "Высота от ОП передний гос.знак (низ)", GroupName = "{Tabs}/Замеры/<RowA->", Order = 310)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 300)]
		    [Range(0, 5000)]
		    public decimal? FrontPlateLower
			{ 
				get
				{
					return _FrontPlateLower;
				}
				set
				{
					// Decimal equality ignores scale, so 300 and 300.0 count as the same
					// measurement and raise no second notification.
					if(_FrontPlateLower == value)
						return;

					_FrontPlateLower = value;
					DoPropertyChanged( __Property.FrontPlateLower );
				}
			}

			/// <summary>
			/// The upper edge has only MeasureNorm Max 1200, while the lower edge has only Min 300,
			/// so each bound belongs to a different field of the pair.
			/// </summary>
			private decimal? _FrontPlateUpper;
		    /// <summary>
		    /// Высота от ОП передний гос.знак (верх)
		    /// </summary>
		    [Display(Name = "Высота от ОП передний гос.знак (верх)", GroupName = "{Tabs}/Замеры/<RowA->", Order = 312)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Max = 1200)]
		    [Range(0, 5000)]
		    public decimal? FrontPlateUpper
			{ 
				get
				{
					return _FrontPlateUpper;
				}
				set
				{
					if(_FrontPlateUpper == value)
						return;

					_FrontPlateUpper = value;
					DoPropertyChanged( __Property.FrontPlateUpper );
				}
			}

			/// <summary>
			/// Rear plate lower edge, the same norm as the front one: Min 300 only.
			/// </summary>
			private decimal? _RearPlateLower;
		    /// <summary>
		    /// Высота от ОП задний гос.знак (низ)
		    /// </summary>
		    [Display(Name = "Высота от ОП задний гос.знак (низ)", GroupName = "{Tabs}/Замеры/<RowB->", Order = 314)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 300)]
		    [Range(0, 5000)]
		    public decimal? RearPlateLower
			{ 
				get
				{
					return _RearPlateLower;
				}
				set
				{
					if(_RearPlateLower == value)
						return;

					_RearPlateLower = value;
					DoPropertyChanged( __Property.RearPlateLower );
				}
			}

			/// <summary>
			/// Rear plate upper edge with Max 1200 only, ending &lt;RowB-&gt; before its flag at
			/// Order 317.
			/// </summary>
			private decimal? _RearPlateUpper;
		    /// <summary>
		    /// Высота от ОП задний гос.знак (верх)
		    /// </summary>
		    [Display(Name = "Высота от ОП задний гос.знак (верх)", GroupName = "{Tabs}/Замеры/<RowB->", Order = 316)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Max = 1200)]
		    [Range(0, 5000)]
		    public decimal? RearPlateUpper
			{ 
				get
				{
					return _RearPlateUpper;
				}
				set
				{
					if(_RearPlateUpper == value)
						return;

					_RearPlateUpper = value;
					DoPropertyChanged( __Property.RearPlateUpper );
				}
			}

			/// <summary>
			/// Low-beam lower edge, with MeasureNorm 500 and 1200 matching the "500-1200 мм" in its
			/// label. The upper edge below carries the identical norm.
			/// </summary>
			private decimal? _LowBeamLower;
		    /// <summary>
		    /// Фары ближнего света (500-1200 мм) (низ)
		    /// </summary>
		    [Display(Name = "Фары ближнего света (500-1200 мм) (низ)", GroupName = "{Tabs}/Замеры/<RowC->", Order = 318)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 500, Max = 1200)]
		    [Range(0, 5000)]
		    public decimal? LowBeamLower
			{ 
				get
				{
					return _LowBeamLower;
				}
				set
				{
					if(_LowBeamLower == value)
						return;

					_LowBeamLower = value;
					DoPropertyChanged( __Property.LowBeamLower );
				}
			}

			/// <summary>
			/// Low-beam upper edge at Order 320; its flag follows at 321.
			/// </summary>
			private decimal? _LowBeamUpper;
		    /// <summary>
		    /// Фары ближнего света (500-1200 мм) (верх)
		    /// </summary>
		    [Display(Name = "Фары ближнего света (500-1200 мм) (верх)", GroupName = "{Tabs}/Замеры/<RowC->", Order = 320)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 500, Max = 1200)]
		    [Range(0, 5000)]
		    public decimal? LowBeamUpper
			{ 
				get
				{
					return _LowBeamUpper;
				}
				set
				{
					if(_LowBeamUpper == value)
						return;

					_LowBeamUpper = value;
					DoPropertyChanged( __Property.LowBeamUpper );
				}
			}

			/// <summary>
			/// Distance from the overall-width edge, so its norm has only Max 400. The FogFront*
			/// pair holds this distance, while the FrontFog* pair further down holds the 250–800 mm
			/// range named in its label.
			/// </summary>
			private decimal? _FogFrontLower;
		    /// <summary>
		    /// Расстояние от края габаритной ширины передние ПТФ (низ)
		    /// </summary>
		    [Display(Name = "Расстояние от края габаритной ширины передние ПТФ (низ)", GroupName = "{Tabs}/Замеры/<RowD->", Order = 322)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Max = 400)]
		    [Range(0, 5000)]
		    public decimal? FogFrontLower
			{ 
				get
				{
					return _FogFrontLower;
				}
				set
				{
					if(_FogFrontLower == value)
						return;

					_FogFrontLower = value;
					DoPropertyChanged( __Property.FogFrontLower );
				}
			}

			/// <summary>
			/// Upper counterpart of FogFrontLower with the same Max 400.
			/// </summary>
			private decimal? _FogFrontUpper;
		    /// <summary>
		    /// Расстояние от края габаритной ширины передние ПТФ (верх)
		    /// </summary>
		    [Display(Name = "Расстояние от края габаритной ширины передние ПТФ (верх)", GroupName = "{Tabs}/Замеры/<RowD->", Order = 324)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Max = 400)]
		    [Range(0, 5000)]
		    public decimal? FogFrontUpper
			{ 
				get
				{
					return _FogFrontUpper;
				}
				set
				{
					if(_FogFrontUpper == value)
						return;

					_FogFrontUpper = value;
					DoPropertyChanged( __Property.FogFrontUpper );
				}
			}

			/// <summary>
			/// Front fog lamp value with MeasureNorm Min 250 and Max 800, the range printed in the
			/// label.
			/// </summary>
			private decimal? _FrontFogLower;
		    /// <summary>
		    /// Передние ПТФ (250-800 мм) (низ)
		    /// </summary>
		    [Display(Name = "Передние ПТФ (250-800 мм) (низ)", GroupName = "{Tabs}/Замеры/<RowE->", Order = 326)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 250, Max = 800)]
		    [Range(0, 5000)]
		    public decimal? FrontFogLower
			{ 
				get
				{
					return _FrontFogLower;
				}
				set
				{
					if(_FrontFogLower == value)
						return;

					_FrontFogLower = value;
					DoPropertyChanged( __Property.FrontFogLower );
				}
			}

			/// <summary>
			/// Front fog upper value at Order 328, the same 250–800 norm.
			/// </summary>
			private decimal? _FrontFogUpper;
		    /// <summary>
		    /// Передние ПТФ (250-800 мм) (верх)
		    /// </summary>
		    [Display(Name = "Передние ПТФ (250-800 мм) (верх)", GroupName = "{Tabs}/Замеры/<RowE->", Order = 328)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 250, Max = 800)]
		    [Range(0, 5000)]
		    public decimal? FrontFogUpper
			{ 
				get
				{
					return _FrontFogUpper;
				}
				set
				{
					if(_FrontFogUpper == value)
						return;

					_FrontFogUpper = value;
					DoPropertyChanged( __Property.FrontFogUpper );
				}
			}

			/// <summary>
			/// A single distance rather than a lower/upper pair, with Max 400 and one NotApplicable
			/// flag at Order 331.
			/// </summary>
			private decimal? _StopSignalWidthDistance;
		    /// <summary>
		    /// Расстояние от края габаритной ширины сиг.торм.
		    /// </summary>
		    [Display(Name = "Расстояние от края габаритной ширины сиг.торм.", GroupName = "{Tabs}/Замеры/<RowF->", Order = 330)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Max = 400)]
		    [Range(0, 5000)]
		    public decimal? StopSignalWidthDistance
			{ 
				get
				{
					return _StopSignalWidthDistance;
				}
				set
				{
					if(_StopSignalWidthDistance == value)
						return;

					_StopSignalWidthDistance = value;
					DoPropertyChanged( __Property.StopSignalWidthDistance );
				}
			}

			/// <summary>
			/// Brake-light lower value with norm 350–1500, matching its label.
			/// </summary>
			private decimal? _StopLower;
		    /// <summary>
		    /// Сигналы торможения (350-1500 мм) (низ)
		    /// </summary>
		    [Display(Name = "Сигналы торможения (350-1500 мм) (низ)", GroupName = "{Tabs}/Замеры/<RowG->", Order = 332)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 350, Max = 1500)]
		    [Range(0, 5000)]
		    public decimal? StopLower
			{ 
				get
				{
					return _StopLower;
				}
				set
				{
					if(_StopLower == value)
						return;

					_StopLower = value;
					DoPropertyChanged( __Property.StopLower );
				}
			}

			/// <summary>
			/// Brake-light upper value at Order 334, the same norm as StopLower.
			/// </summary>
			private decimal? _StopUpper;
		    /// <summary>
		    /// Сигналы торможения (350-1500 мм) (верх)
		    /// </summary>
		    [Display(Name = "Сигналы торможения (350-1500 мм) (верх)", GroupName = "{Tabs}/Замеры/<RowG->", Order = 334)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 350, Max = 1500)]
		    [Range(0, 5000)]
		    public decimal? StopUpper
			{ 
				get
				{
					return _StopUpper;
				}
				set
				{
					if(_StopUpper == value)
						return;

					_StopUpper = value;
					DoPropertyChanged( __Property.StopUpper );
				}
			}

			/// <summary>
			/// Additional brake light with only MeasureNorm Min 850, matching the "не менее 850 мм"
			/// in its label. It has no Max, so only the 0–5000 Range caps it.
			/// </summary>
			private decimal? _ExtraStop;
		    /// <summary>
		    /// Доп. сигнал торможения от ОП (не менее 850 мм)
		    /// </summary>
		    [Display(Name = "Доп. сигнал торможения от ОП (не менее 850 мм)", GroupName = "{Tabs}/Замеры/<RowH->", Order = 336)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 850)]
		    [Range(0, 5000)]
		    public decimal? ExtraStop
			{ 
				get
				{
					return _ExtraStop;
				}
				set
				{
					if(_ExtraStop == value)
						return;

					_ExtraStop = value;
					DoPropertyChanged( __Property.ExtraStop );
				}
			}

			/// <summary>
			/// A count stored as decimal? with the measurements' 0–5000 Range but no MeasureNorm. A
			/// fractional value such as 1.5 can be stored and passes that Range.
			/// </summary>
			private decimal? _RearFogCount;
		    /// <summary>
		    /// Количество задних ПТФ
		    /// </summary>
		    [Display(Name = "Количество задних ПТФ", GroupName = "{Tabs}/Замеры/<RowH->", Order = 338)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [Range(0, 5000)]
		    public decimal? RearFogCount
			{ 
				get
				{
					return _RearFogCount;
				}
				set
				{
					if(_RearFogCount == value)
						return;

					_RearFogCount = value;
					DoPropertyChanged( __Property.RearFogCount );
				}
			}

			/// <summary>
			/// Rear fog lamp lower value with norm 250–1000.
			/// </summary>
			private decimal? _RearFogLower;
		    /// <summary>
		    /// Задние ПТФ (250-1000 мм) (низ)
		    /// </summary>
		    [Display(Name = "Задние ПТФ (250-1000 мм) (низ)", GroupName = "{Tabs}/Замеры/<RowI->", Order = 340)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 250, Max = 1000)]
		    [Range(0, 5000)]
		    public decimal? RearFogLower
			{ 
				get
				{
					return _RearFogLower;
				}
				set
				{
					if(_RearFogLower == value)
						return;

					_RearFogLower = value;
					DoPropertyChanged( __Property.RearFogLower );
				}
			}

			/// <summary>
			/// Rear fog lamp upper value at Order 342, the last measurement before its flag at 343.
			/// </summary>
			private decimal? _RearFogUpper;
		    /// <summary>
		    /// Задние ПТФ (250-1000 мм) (верх)
		    /// </summary>
		    [Display(Name = "Задние ПТФ (250-1000 мм) (верх)", GroupName = "{Tabs}/Замеры/<RowI->", Order = 342)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    [MeasureNorm(Min = 250, Max = 1000)]
		    [Range(0, 5000)]
		    public decimal? RearFogUpper
			{ 
				get
				{
					return _RearFogUpper;
				}
				set
				{
					if(_RearFogUpper == value)
						return;

					_RearFogUpper = value;
					DoPropertyChanged( __Property.RearFogUpper );
				}
			}
			/// <summary>
			/// The equipment options are plain bools that default to false, so an unticked option
			/// and an option that was never recorded look the same.
			/// </summary>
			private bool _OptFrontFog;
		    /// <summary>
		    /// Передний ПТФ
		    /// </summary>
		    [Display(Name = "Передний ПТФ", GroupName = "{Tabs}/Оснащение/Опции/<RowA->", Order = 260)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptFrontFog
			{ 
				get
				{
					return _OptFrontFog;
				}
				set
				{
					if(_OptFrontFog == value)
						return;

					_OptFrontFog = value;
					DoPropertyChanged( __Property.OptFrontFog );
				}
			}

			/// <summary>
			/// Rear fog lamp option, independent of RearFogCount: ticking it sets no count, and the
			/// count does not change this flag.
			/// </summary>
			private bool _OptRearFog;
		    /// <summary>
		    /// Задний ПТФ
		    /// </summary>
		    [Display(Name = "Задний ПТФ", GroupName = "{Tabs}/Оснащение/Опции/<RowA->", Order = 261)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptRearFog
			{ 
				get
				{
					return _OptRearFog;
				}
				set
				{
					if(_OptRearFog == value)
						return;

					_OptRearFog = value;
					DoPropertyChanged( __Property.OptRearFog );
				}
			}

			/// <summary>
			/// Daytime running lights option, Order 262 in &lt;RowA-&gt;.
			/// </summary>
			private bool _OptDrl;
		    /// <summary>
		    /// Дневные ходовые огни
		    /// </summary>
		    [Display(Name = "Дневные ходовые огни", GroupName = "{Tabs}/Оснащение/Опции/<RowA->", Order = 262)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptDrl
			{ 
				get
				{
					return _OptDrl;
				}
				set
				{
					if(_OptDrl == value)
						return;

					_OptDrl = value;
					DoPropertyChanged( __Property.OptDrl );
				}
			}

			/// <summary>
			/// Headlight washer option, the last of the first four options in &lt;RowA-&gt;.
			/// </summary>
			private bool _OptHeadlightWasher;
		    /// <summary>
		    /// Фароочистка
		    /// </summary>
		    [Display(Name = "Фароочистка", GroupName = "{Tabs}/Оснащение/Опции/<RowA->", Order = 263)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptHeadlightWasher
			{ 
				get
				{
					return _OptHeadlightWasher;
				}
				set
				{
					if(_OptHeadlightWasher == value)
						return;

					_OptHeadlightWasher = value;
					DoPropertyChanged( __Property.OptHeadlightWasher );
				}
			}

			/// <summary>
			/// The first option in &lt;RowB-&gt;, Order 264.
			/// </summary>
			private bool _OptWindDeflectors;
		    /// <summary>
		    /// Ветровики
		    /// </summary>
		    [Display(Name = "Ветровики", GroupName = "{Tabs}/Оснащение/Опции/<RowB->", Order = 264)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptWindDeflectors
			{ 
				get
				{
					return _OptWindDeflectors;
				}
				set
				{
					if(_OptWindDeflectors == value)
						return;

					_OptWindDeflectors = value;
					DoPropertyChanged( __Property.OptWindDeflectors );
				}
			}

			/// <summary>
			/// Running boards option, Order 265.
			/// </summary>
			private bool _OptRunningBoards;
		    /// <summary>
		    /// Подножки
		    /// </summary>
		    [Display(Name = "Подножки", GroupName = "{Tabs}/Оснащение/Опции/<RowB->", Order = 265)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptRunningBoards
			{ 
				get
				{
					return _OptRunningBoards;
				}
				set
				{
					if(_OptRunningBoards == value)
						return;

					_OptRunningBoards = value;
					DoPropertyChanged( __Property.OptRunningBoards );
				}
			}

			/// <summary>
			/// Sun strip option, Order 266.
			/// </summary>
			private bool _OptSunStrip;
		    /// <summary>
		    /// Светозащитная полоса
		    /// </summary>
		    [Display(Name = "Светозащитная полоса", GroupName = "{Tabs}/Оснащение/Опции/<RowB->", Order = 266)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool OptSunStrip
			{ 
				get
				{
					return _OptSunStrip;
				}
				set
				{
					if(_OptSunStrip == value)
						return;

					_OptSunStrip = value;
					DoPropertyChanged( __Property.OptSunStrip );
				}
			}

			/// <summary>
			/// OptTowbar, OptWinch and OptG carry no MobileField attribute, unlike the other
			/// options in this group.
			/// </summary>
			private bool _OptTowbar;
		    /// <summary>
		    /// Фаркоп
		    /// </summary>
		    [Display(Name = "Фаркоп", GroupName = "{Tabs}/Оснащение/Опции/<RowB->", Order = 267)]
		    [ColumnInvisible(true)]
		    public bool OptTowbar
			{ 
				get
				{
					return _OptTowbar;
				}
				set
				{
					if(_OptTowbar == value)
						return;

					_OptTowbar = value;
					DoPropertyChanged( __Property.OptTowbar );
				}
			}

			/// <summary>
			/// Winch option, Order 268 in &lt;RowB-&gt;.
			/// </summary>
			private bool _OptWinch;
		    /// <summary>
		    /// Лебёдка
		    /// </summary>
		    [Display(Name = "Лебёдка", GroupName = "{Tabs}/Оснащение/Опции/<RowB->", Order = 268)]
		    [ColumnInvisible(true)]
		    public bool OptWinch
			{ 
				get
				{
					return _OptWinch;
				}
				set
				{
					if(_OptWinch == value)
						return;

					_OptWinch = value;
					DoPropertyChanged( __Property.OptWinch );
				}
			}

			/// <summary>
			/// Order 269 ranks this option last, although its GroupName puts it in &lt;RowA-&gt;
			/// with the first four options rather than in &lt;RowB-&gt;.
			/// </summary>
			private bool _OptG;
		    /// <summary>
		    /// ТС повышенной проходимости
		    /// </summary>
		    [Display(Name = "ТС повышенной проходимости", GroupName = "{Tabs}/Оснащение/Опции/<RowA->", Order = 269)]
		    [ColumnInvisible(true)]
		    public bool OptG
			{ 
				get
				{
					return _OptG;
				}
				set
				{
					if(_OptG == value)
						return;

					_OptG = value;
					DoPropertyChanged( __Property.OptG );
				}
			}
			/// <summary>
			/// Each measurement flag takes the Order just after its measurement (310 then 311) and
			/// the same row, so a new measurement needs two consecutive Order values. Setting a
			/// flag here neither clears nor ignores the paired value.
			/// </summary>
			private bool _FrontPlateLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowA->", Order = 311)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FrontPlateLowerNotApplicable
			{ 
				get
				{
					return _FrontPlateLowerNotApplicable;
				}
				set
				{
					if( _FrontPlateLowerNotApplicable == value)
						return;

					_FrontPlateLowerNotApplicable = value;
					DoPropertyChanged( __Property.FrontPlateLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for FrontPlateUpper at Order 313.
			/// </summary>
			private bool _FrontPlateUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowA->", Order = 313)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FrontPlateUpperNotApplicable
			{ 
				get
				{
					return _FrontPlateUpperNotApplicable;
				}
				set
				{
					if( _FrontPlateUpperNotApplicable == value)
						return;

					_FrontPlateUpperNotApplicable = value;
					DoPropertyChanged( __Property.FrontPlateUpperNotApplicable );
				}
			}

			/// <summary>
			/// Flag for RearPlateLower at Order 315.
			/// </summary>
			private bool _RearPlateLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowB->", Order = 315)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool RearPlateLowerNotApplicable
			{ 
				get
				{
					return _RearPlateLowerNotApplicable;
				}
				set
				{
					if( _RearPlateLowerNotApplicable == value)
						return;

					_RearPlateLowerNotApplicable = value;
					DoPropertyChanged( __Property.RearPlateLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for RearPlateUpper at Order 317.
			/// </summary>
			private bool _RearPlateUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowB->", Order = 317)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool RearPlateUpperNotApplicable
			{ 
				get
				{
					return _RearPlateUpperNotApplicable;
				}
				set
				{
					if( _RearPlateUpperNotApplicable == value)
						return;

					_RearPlateUpperNotApplicable = value;
					DoPropertyChanged( __Property.RearPlateUpperNotApplicable );
				}
			}

			/// <summary>
			/// Flag for LowBeamLower at Order 319.
			/// </summary>
			private bool _LowBeamLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowC->", Order = 319)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool LowBeamLowerNotApplicable
			{ 
				get
				{
					return _LowBeamLowerNotApplicable;
				}
				set
				{
					if( _LowBeamLowerNotApplicable == value)
						return;

					_LowBeamLowerNotApplicable = value;
					DoPropertyChanged( __Property.LowBeamLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for LowBeamUpper at Order 321.
			/// </summary>
			private bool _LowBeamUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowC->", Order = 321)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool LowBeamUpperNotApplicable
			{ 
				get
				{
					return _LowBeamUpperNotApplicable;
				}
				set
				{
					if( _LowBeamUpperNotApplicable == value)
						return;

					_LowBeamUpperNotApplicable = value;
					DoPropertyChanged( __Property.LowBeamUpperNotApplicable );
				}
			}

			/// <summary>
			/// Flag for the width-edge distance FogFrontLower at Order 323, not for FrontFogLower.
			/// </summary>
			private bool _FogFrontLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowD->", Order = 323)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FogFrontLowerNotApplicable
			{ 
				get
				{
					return _FogFrontLowerNotApplicable;
				}
				set
				{
					if( _FogFrontLowerNotApplicable == value)
						return;

					_FogFrontLowerNotApplicable = value;
					DoPropertyChanged( __Property.FogFrontLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for FogFrontUpper at Order 325.
			/// </summary>
			private bool _FogFrontUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowD->", Order = 325)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FogFrontUpperNotApplicable
			{ 
				get
				{
					return _FogFrontUpperNotApplicable;
				}
				set
				{
					if( _FogFrontUpperNotApplicable == value)
						return;

					_FogFrontUpperNotApplicable = value;
					DoPropertyChanged( __Property.FogFrontUpperNotApplicable );
				}
			}

			/// <summary>
			/// Flag for FrontFogLower at Order 327; its name differs from
			/// FogFrontLowerNotApplicable only in word order.
			/// </summary>
			private bool _FrontFogLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowE->", Order = 327)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FrontFogLowerNotApplicable
			{ 
				get
				{
					return _FrontFogLowerNotApplicable;
				}
				set
				{
					if( _FrontFogLowerNotApplicable == value)
						return;

					_FrontFogLowerNotApplicable = value;
					DoPropertyChanged( __Property.FrontFogLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for FrontFogUpper at Order 329.
			/// </summary>
			private bool _FrontFogUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowE->", Order = 329)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool FrontFogUpperNotApplicable
			{ 
				get
				{
					return _FrontFogUpperNotApplicable;
				}
				set
				{
					if( _FrontFogUpperNotApplicable == value)
						return;

					_FrontFogUpperNotApplicable = value;
					DoPropertyChanged( __Property.FrontFogUpperNotApplicable );
				}
			}

			/// <summary>
			/// Single flag for the single brake-light width distance, Order 331.
			/// </summary>
			private bool _StopSignalWidthDistanceNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowF->", Order = 331)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool StopSignalWidthDistanceNotApplicable
			{ 
				get
				{
					return _StopSignalWidthDistanceNotApplicable;
				}
				set
				{
					if( _StopSignalWidthDistanceNotApplicable == value)
						return;

					_StopSignalWidthDistanceNotApplicable = value;
					DoPropertyChanged( __Property.StopSignalWidthDistanceNotApplicable );
				}
			}

			/// <summary>
			/// Flag for StopLower at Order 333.
			/// </summary>
			private bool _StopLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowG->", Order = 333)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool StopLowerNotApplicable
			{ 
				get
				{
					return _StopLowerNotApplicable;
				}
				set
				{
					if( _StopLowerNotApplicable == value)
						return;

					_StopLowerNotApplicable = value;
					DoPropertyChanged( __Property.StopLowerNotApplicable );
				}
			}

			/// <summary>
			/// Flag for StopUpper at Order 335.
			/// </summary>
			private bool _StopUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowG->", Order = 335)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool StopUpperNotApplicable
			{ 
				get
				{
					return _StopUpperNotApplicable;
				}
				set
				{
					if( _StopUpperNotApplicable == value)
						return;

					_StopUpperNotApplicable = value;
					DoPropertyChanged( __Property.StopUpperNotApplicable );
				}
			}

			/// <summary>
			/// Flag for ExtraStop at Order 337.
			/// </summary>
			private bool _ExtraStopNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowH->", Order = 337)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool ExtraStopNotApplicable
			{ 
				get
				{
					return _ExtraStopNotApplicable;
				}
				set
				{
					if( _ExtraStopNotApplicable == value)
						return;

					_ExtraStopNotApplicable = value;
					DoPropertyChanged( __Property.ExtraStopNotApplicable );
				}
			}

			/// <summary>
			/// Flag for the count rather than a height, at Order 339 after the count's 338.
			/// </summary>
			private bool _RearFogCountNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowH->", Order = 339)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool RearFogCountNotApplicable
			{ 
				get
				{
					return _RearFogCountNotApplicable;
				}
				set
				{
					if( _RearFogCountNotApplicable == value)
						return;

					_RearFogCountNotApplicable = value;
					DoPropertyChanged( __Property.RearFogCountNotApplicable );
				}
			}

			/// <summary>
			/// Flag for RearFogLower at Order 341.
			/// </summary>
			private bool _RearFogLowerNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowI->", Order = 341)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool RearFogLowerNotApplicable
			{ 
				get
				{
					return _RearFogLowerNotApplicable;
				}
				set
				{
					if( _RearFogLowerNotApplicable == value)
						return;

					_RearFogLowerNotApplicable = value;
					DoPropertyChanged( __Property.RearFogLowerNotApplicable );
				}
			}

			/// <summary>
			/// Order 343 ends the measurement sequence that starts at 310 with FrontPlateLower.
			/// </summary>
			private bool _RearFogUpperNotApplicable;
		    /// <summary>
		    /// не применяется
		    /// </summary>
		    [Display(Name = "не применяется", GroupName = "{Tabs}/Замеры/<RowI->", Order = 343)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public bool RearFogUpperNotApplicable
			{ 
				get
				{
					return _RearFogUpperNotApplicable;
				}
				set
				{
					if( _RearFogUpperNotApplicable == value)
						return;

					_RearFogUpperNotApplicable = value;
					DoPropertyChanged( __Property.RearFogUpperNotApplicable );
				}
			}
			/// <summary>
			/// Seat layout as free text capped at 50 characters. SeatsCount sits next to it at
			/// Order 251.
			/// </summary>
			private string _SeatsScheme;
		    /// <summary>
		    /// Схема мест
		    /// </summary>
		    [Display(Name = "Схема мест", GroupName = "{Tabs}/Оснащение/Посадочные места/<RowA->", Order = 250)]
		    [StringLength(50)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public string SeatsScheme
			{ 
				get
				{
					return _SeatsScheme;
				}
				set
				{
					if( string.Equals(_SeatsScheme, value, StringComparison.Ordinal) )
						    return;

					_SeatsScheme = value;
					DoPropertyChanged( __Property.SeatsScheme );
				}
			}

			/// <summary>
			/// Counted seats as int? with no Range. Nothing in this class checks the count against
			/// SeatsScheme, so the two can disagree.
			/// </summary>
			private int? _SeatsCount;
		    /// <summary>
		    /// Мест насчитано
		    /// </summary>
		    [Display(Name = "Мест насчитано", GroupName = "{Tabs}/Оснащение/Посадочные места/<RowA->", Order = 251)]
		    [ColumnInvisible(true)]
		    [MobileField]
		    public int? SeatsCount
			{ 
				get
				{
					return _SeatsCount;
				}
				set
				{
					if( _SeatsCount == value)
						return;

					_SeatsCount = value;
					DoPropertyChanged( __Property.SeatsCount );
				}
			}
	}
}
