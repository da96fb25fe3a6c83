using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalriTo;
using Dapper;
using System.Data.SqlClient;

namespace Velsabex.Controls
{
	/// <summary>
	/// Поле выбора записи модели в виде древовидного выпадающего списка
	/// (узлы дерева заполняются в <see cref="GetNodesAsync"/>).
	/// Отдельные столбцы под наименование и код, отдельная строка поиска.
	/// </summary>
	/// <typeparam name="T">Модель записи.</typeparam>
	public abstract class BaseTreeLookUpEdit<T> : TreeListLookUpEdit, IAsyncLoadControl where T : BaseModel
	{
		/// <summary>
		/// Вложенный запрос-объединение ГОСТов и их пунктов для дерева.
		/// </summary>
		private const string GostsAndClausesSql = @"
SELECT 'g' + CAST(g.Id AS varchar(12)) AS [Key], CAST(NULL AS varchar(13)) AS ParentKey,
       0 AS Kind, g.Code AS [Name], g.IsActive, g.Sort
  FROM dbo.gosts g
UNION ALL
SELECT 'c' + CAST(c.Id AS varchar(12)), 'g' + CAST(c.GostId AS varchar(12)),
       1, c.Code, CAST(1 AS bit), c.Sort
  FROM dbo.gost_clauses c;";

		#region Свойства
		/// <summary>
		/// Опции контрола.
		/// </summary>
		public BaseSearchLookUpEditOptions<T> Options { get; }
		/// <summary>
		/// Признак того, что загрузка данных поля выполнена.
		/// </summary>
		public bool IsDataLoaded { get; private set; }
		#endregion

		#region События
		/// <summary>
		/// Успешное завершение загрузки данных.
		/// </summary>
		public event EventHandler DataLoaded;
		#endregion

		/// <summary>
		/// Кнопка перехода к карточке выбранной записи.
		/// </summary>
		private readonly EditorButton _openRecordButton;
		/// <summary>
		/// Кнопка создания новой записи с выбором её в поле.
		/// </summary>
		private readonly EditorButton _addRecordButton;
		/// <summary>
		/// Текст, который переносится в строку поиска после открытия списка.
		/// </summary>
		private string _pendingFindText;
		/// <summary>
		/// Дерево разворачивается фильтром, по закрытию его необходимо
		/// свернуть (пользователь раскрытие не выполнял).
		/// </summary>
		private bool _expandedBySearch;
		/// <summary>
		/// Список закрывается клавишей §Tab§: на узле-группе он закрывается
		/// без выбора записи, а не раскрывает узел.
		/// </summary>
		private bool _closingByTab;

		/// <param name="options">Опции контрола.</param>
		/// <param name="codeCaption">
		/// Заголовок столбца шифра.
		/// </param>
		protected BaseTreeLookUpEdit(BaseSearchLookUpEditOptions<T> options, string codeCaption)
		{
			Options = options ?? new BaseSearchLookUpEditOptions<T>();
			if (Options.CrudService == null)
				Options.CrudService = UiExts.GetCrudService<T>();
			
			var treeList = Properties.TreeList;
			ConfigureTree(treeList, codeCaption);

			// В качестве данных выбирается не узел целиком, а его значение Value.
			Properties.ValueMember = "Value";
			Properties.DisplayMember = "DisplayText";
			// An empty list is set up front so the editor has a typed source before the first load
			// finishes.
			Properties.DataSource = new List<PickerTreeNode>();
			Properties.NullText = Options.NullText ?? string.Empty;
			Properties.TextEditStyle = TextEditStyles.HideTextEditor;
			Properties.AutoExpandAllNodes = false;
			// BestFit is turned off so that column widths come from ConfigureTree and not from the
			// data.
			Properties.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.None;
			Properties.PopupSizeable = true;
			Properties.PopupFormSize = new Size(
				UiExts.ZoomToHeight(900, 1100, 1300),
				UiExts.ZoomToHeight(500, 600, 720));
			_openRecordButton = AddGlyphButton("Открыть карточку", "images/actions/open_16x16.png");
			_addRecordButton = AddGlyphButton("Создать запись", "images/actions/add_16x16.png");
			ButtonClick += OnButtonClick;
			// При открытии списка раскрывается единственный корневой узел
			// ГОСТ – иначе список видится пустым.
			QueryPopUp += (_, _) => ExpandSingleRoot();
			// После открытия списка отложенный текст переносится в строку поиска.
			Popup += (_, _) =>
			{
				// Deferred until the popup form is laid out; the find panel is not ready inside
				// the Popup event itself.
				if (_pendingFindText != null) BeginInvoke(new Action(FocusFindPanel));
			};
			// По закрытию – поиск сбрасывается, дерево сворачивается только
			// если его раскрыл сам поиск.
			Closed += (_, _) => ResetSearch();
			
			HandleCreated += OnHandleCreated;
		}

		#region Методы
		/// <summary>
		/// Загрузка ГОСТов и их пунктов в узлы дерева – для контролов,
		/// у которых в записях присутствуют ссылки на ГОСТ и пункт.
		/// </summary>
		protected static async Task<List<PickerTreeNode>> LoadGostsAndClausesAsync(SqlConnection db)
			=> (await db.QueryAsync<PickerTreeNode>(GostsAndClausesSql, commandTimeout: 120)).ToList();
		/// <summary>
		/// Загрузка записей из БД и узлов дерева в контрол.
		/// </summary>
		/// <param name="db">Подключение к БД.</param>
		/// <param name="records">Загруженные записи модели.</param>
		/// <returns>Узлы дерева.</returns>
		protected abstract Task<List<PickerTreeNode>> GetNodesAsync(SqlConnection db, List<T> records);
		/// <summary>
		/// Загрузка данных в контрол.
		/// </summary>
		public async Task LoadDataAsync()
		{
			try
			{
				var records = await Options.CrudService.GetListAsync(Options.QueryConditions, Options.QueryParameters,
					null, null, true);
				await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
				var nodes = PickerTree.Arrange(await GetNodesAsync(db, records));

				// The load is awaited, so the control may have been disposed meanwhile; touching
				// Properties after that would fail.
				if (IsDisposed || Disposing) return;
				
				// If the popup was open before the data source was replaced and got closed by it,
				// it is reopened and the typed search text is carried over through
				// _pendingFindText.
				var watch = IsPopupOpen;
				var findText = CurrentFindText(Properties.TreeList);
				// Replacing DataSource rebuilds the tree nodes, which may close the popup and
				// clear the find panel, so the popup state and search text are captured first.
				Properties.DataSource = nodes;
				this.Refresh();
				if (watch && !IsPopupOpen)
				{
					_pendingFindText = string.IsNullOrEmpty(findText) ? null : findText;
					this.ShowPopup();
				}
			}
			catch (Exception e)
			{
				Program.Log.Error(e);
				if (!IsDisposed && !Disposing)
					XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Set in finally so waiters on DataLoaded are released even when loading failed
				// and the list stays as it was.
				IsDataLoaded = true;
				DataLoaded?.Invoke(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Закрытие выпадающей панели.
		/// </summary>
		protected override void ClosePopup(PopupCloseMode closeMode)
		{
			var treeList = Properties.TreeList;
			// Выбор узла-группы (ГОСТ, группа) не закрывает список, а раскрывает этот узел.
			if (IsPopupOpen && closeMode == PopupCloseMode.Normal
			                && treeList?.FocusedNode is { } focusedNode
			                && treeList.GetDataRecordByNode(focusedNode) is PickerTreeNode node
			                && node.Value == null)
			{
				// Tab must leave the editor, so on a group node the popup is cancelled with no
				// value rather than kept open to expand the node.
				if (_closingByTab)
				{
					base.ClosePopup(PopupCloseMode.Cancel);
				}
				else
				{
					// Group nodes carry a null Value and cannot be selected, so Enter or a click
					// expands them and the popup stays open.
					focusedNode.Expanded = true;
				}
				return;
			}
			base.ClosePopup(closeMode);
		}
		/// <summary>
		/// Закрытие списка клавишей §Tab§.
		/// </summary>
		protected override void ProcessPopupTabKey(KeyEventArgs e)
		{
			// The flag is reset in finally so a later normal close is never treated as a Tab
			// close, even if the base call throws.
			_closingByTab = true;
			try { base.ProcessPopupTabKey(e); }
			finally { _closingByTab = false; }
		}
		/// <summary>
		/// Печатаемый символ переносится в строку поиска выпадающей панели;
		/// закрытый список при этом открывается.
		/// </summary>
		protected override void ProcessAutoSearchChar(KeyPressEventArgs e)
		{
			// Marked handled in every branch so the base editor never runs its own auto-search on
			// the hidden text box.
			e.Handled = true;
			if (Properties.ReadOnly || char.IsControl(e.KeyChar)) return;

			if (this.IsPopupOpen)
			{
				// These keys are left to the tree, where they expand and collapse nodes, instead
				// of being typed into the search line.
				if (e.KeyChar is '*' or '+' or '-') return;
				// Keys arriving before the find panel has taken the text are appended to the
				// pending text, so fast typing of "ab" yields "ab" rather than "b".
				_pendingFindText = (_pendingFindText ?? CurrentFindText(Properties.TreeList)) + e.KeyChar;
				FocusFindPanel();
			}
			else
			{
				_pendingFindText = e.KeyChar.ToString();
				this.ShowPopup();
				// ShowPopup may not open the list, for example when it is cancelled; the pending
				// text is dropped so it does not show up on a later open.
				if (!this.IsPopupOpen) _pendingFindText = null;
			}
		}
		#region Панели инструментов контрола

		/// <summary>
		/// Создание кнопки панели инструментов с произвольной иконкой.
		/// </summary>
		/// <param name="toolTip">Подсказка кнопки.</param>
		/// <param name="image">Ресурс иконки.</param>
		private EditorButton AddGlyphButton(string toolTip, string image)
		{
			var button = new EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph)
			{
				ToolTip = toolTip,
			};
			button.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(image);
			Properties.Buttons.Add(button);
			return button;
		}
		#endregion
		#endregion

		#region Дерево и строка поиска
		/// <summary>
		/// Настройка дерева: значки узлов, столбцы наименования и кода
		/// (остальные – служебные), в строке поиска ищутся оба.
		/// </summary>
		private void ConfigureTree(TreeList tree, string codeCaption)
		{
			TreeListColumn AddColumn(string field, string caption, int width, bool visible)
			{
				var column = new TreeListColumn
				{
					FieldName = field,
					Caption = caption,
					Name = "col" + field,
					Width = width,
					Visible = visible,
				};
				column.OptionsColumn.AllowEdit = false;
				column.OptionsColumn.AllowSort = false;
				tree.Columns.Add(column);
				return column;
			}

			tree.OptionsBehavior.AutoPopulateColumns = false;
			tree.OptionsBehavior.PopulateServiceColumns = false;
			tree.OptionsBehavior.Editable = false;
			// Key and ParentKey are strings such as "g12" and "c7", so ГОСТ and clause ids taken
			// from separate tables cannot clash in one tree.
			tree.KeyFieldName = "Key";
			tree.ParentFieldName = "ParentKey";
			tree.OptionsBehavior.AllowExpandOnDblClick = false;
			tree.OptionsView.ShowIndicator = false;
			tree.OptionsView.ShowHorzLines = false;
			tree.OptionsView.ShowVertLines = false;
			tree.OptionsView.AutoWidth = true;
			tree.OptionsFind.AllowFindPanel = true;
			tree.OptionsFind.AlwaysVisible = true;
			tree.OptionsFind.ShowCloseButton = false;
			tree.OptionsFind.FindDelay = 300;
			tree.OptionsFind.FindNullPrompt = $"Наименование или {codeCaption.ToLowerInvariant()}";
			tree.OptionsFind.FindFilterColumns = "Name;Code";
			tree.OptionsFilter.FilterMode = DevExpress.XtraTreeList.FilterMode.Extended;
			tree.OptionsFilter.ExpandNodesOnFiltering = true;

			tree.SelectImageList = PickerTree.NodeImages;
			tree.GetSelectImage += TreeOnGetSelectImage;
			tree.NodeCellStyle += TreeOnNodeCellStyle;
			tree.ColumnFilterChanged += TreeOnColumnFilterChanged;
			tree.GotFocus += TreeOnGotFocus;

			AddColumn("Name", "Наименование", 700, true);
			AddColumn("Code", codeCaption, UiExts.ZoomToHeight(160, 200, 240), true)
				.OptionsColumn.FixedWidth = true;
			// служебные – для сопоставления значения и узла
			AddColumn("DisplayText", "Подпись", 0, false);
			AddColumn("Value", "Номер", 0, false);
			AddColumn("Key", "Key", 0, false);
			AddColumn("ParentKey", "ParentKey", 0, false);
		}
		/// <summary>
		/// Открытие панели поиска и перенос отложенного текста в строку поиска.
		/// </summary>
		private void FocusFindPanel()
		{
			if (!this.IsPopupOpen) return;
			var tree = Properties.TreeList;
			tree.ShowFindPanel();
			if (_pendingFindText == null) return;
			
			// Applying the filter directly skips the 300 ms FindDelay, so the first typed
			// character filters at once.
			tree.ApplyFindFilter(_pendingFindText); // сразу, без ожидания FindDelay
			_pendingFindText = null;
			PutCaretToEnd(tree);
			// Repeated after the message queue drains because the editor can reset the caret to
			// the start once it gets focus.
			BeginInvoke(() => PutCaretToEnd(tree));
		}
		/// <summary>
		/// Перенос курсора в конец строки поиска.
		/// </summary>
		private static void PutCaretToEnd(TreeList tree)
		{
			if (FindTextEdit(tree) is { } textBox)
				textBox.Select(textBox.Text.Length, 0);
		}
		/// <summary>
		/// Встроенное поле ввода панели поиска (§DevExpress.XtraEditors.TextEdit§).
		/// </summary>
		private static TextEdit FindTextEdit(Control root)
		{
			foreach (Control child in root.Controls)
			{
				if (child is TextEdit textEdit) return textEdit;
				if (FindTextEdit(child) is { } found) return found;
			}
			return null;
		}
		/// <summary>
		/// Текст панели поиска дерева (из встроенного поля ввода).
		/// </summary>
		private static string CurrentFindText(TreeList tree)
			=> FindTextEdit(tree)?.Text ?? tree.FindFilterText ?? string.Empty;
		/// <summary>
		/// Получение деревом фокуса с клавиатуры: фильтр приводится к тексту строки поиска,
		/// фокус переносится на первый подходящий лист.
		/// </summary>
		private void TreeOnGotFocus(object sender, EventArgs e)
		{
			// Фокус от щелчка мыши не обрабатывается.
			if (MouseButtons != MouseButtons.None || sender is not TreeList tree) return;

			var already = CurrentFindText(tree);
			// Applies the filter at once when the typed text has not yet reached FindFilterText
			// because of FindDelay.
			if (already != (tree.FindFilterText ?? string.Empty)) tree.ApplyFindFilter(already);
			if (string.IsNullOrEmpty(already)) return;

			// Ищется первый видимый подходящий лист, иначе – первый видимый лист.
			var node = tree.GetDataRecordByNode(tree.FocusedNode) as PickerTreeNode;
			if (node is { Value: not null }) return; // в фокусе уже лист
			
			// When no visible leaf matches, for example when only a group name matched, the first
			// visible leaf is taken so Enter still picks a record.
			var match = FirstVisibleLeaf(tree, tree.Nodes, n => Matches(n, already))
			            ?? FirstVisibleLeaf(tree, tree.Nodes, _ => true);
			if (match != null) tree.FocusedNode = match;
		}
		/// <summary>
		/// Совпадение текста с наименованием или шифром узла.
		/// </summary>
		private static bool Matches(PickerTreeNode node, string text)
			=> (node.Name?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false)
			   || (node.Code?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false);
		/// <summary>
		/// Первый визуальный подходящий/произвольный лист дерева.
		/// </summary>
		private static TreeListNode FirstVisibleLeaf(TreeList tree, TreeListNodes nodes, Func<PickerTreeNode, bool> accept)
		{
			foreach (TreeListNode child in nodes)
			{
				if (!child.Visible) continue;
				if (tree.GetDataRecordByNode(child) is not PickerTreeNode node) continue;
				if (node.Value != null)
				{
					if (accept(node)) return child;
					continue;
				}
				// Only expanded groups are searched, so leaves the user cannot see are never
				// focused.
				if (child.Expanded && FirstVisibleLeaf(tree, child.Nodes, accept) is { } found)
					return found;
			}
			return null;
		}
		/// <summary>
		/// Отметка о раскрытии дерева текстовым фильтром – при закрытии
		/// списка дерево сворачивается обратно.
		/// </summary>
		private void TreeOnColumnFilterChanged(object sender, EventArgs e)
		{
			// Set only for a non-empty search; an expansion the user made by hand is left alone
			// when the popup closes.
			if (sender is TreeList { FindFilterText: { Length: > 0 } })
				_expandedBySearch = true;
		}

		private void ResetSearch()
		{
			var treeList = Properties.TreeList;
			if (treeList == null) return;
			
			_pendingFindText = null;
			var findTextEdit = FindTextEdit(treeList);
			// The box is cleared as well as the filter, otherwise CurrentFindText would bring the
			// old text back on the next open.
			if (findTextEdit != null && !string.IsNullOrEmpty(findTextEdit.Text))
				findTextEdit.Text = string.Empty;
			if (!string.IsNullOrEmpty(treeList.FindFilterText))
				treeList.ApplyFindFilter(string.Empty);
			if (!_expandedBySearch) return;
			
			_expandedBySearch = false;
			treeList.CollapseAll();
		}

		private void ExpandSingleRoot()
		{
			var tree = Properties.TreeList;
			// A single root is expanded so the list is not shown as one collapsed line.
			if (tree.Nodes.Count == 1) tree.Nodes[0].Expanded = true;
		}
		#endregion

		#region Методы
		/// <summary>
		/// Загрузка данных в контрол после создания его дескриптора окна.
		/// </summary>
		private async void OnHandleCreated(object sender, EventArgs e)
		{
			await LoadDataAsync();
		}

		/// <summary>
		/// Обработка кнопок полей контрола.
		/// </summary>
		private async void OnButtonClick(object sender, ButtonPressedEventArgs e)
		{
			try
			{
				if (ReferenceEquals(e.Button, _openRecordButton)) await OpenRecordAsync();
				else if (ReferenceEquals(e.Button, _addRecordButton)) await AddRecordAsync();
			}
			catch (Exception ex)
			{
				Program.Log.Error(ex);
				XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Открытие карточки просмотра выбранной в поле записи.
		/// </summary>
		private async Task OpenRecordAsync()
		{
			// Only an int value can be opened; when nothing is selected the button does nothing.
			if (EditValue is not (int id)) return;
			using var form = UiExts.GetRecordForm<T>(Options.ViewForm ?? Options.EditForm, Options.CrudService, id, new BaseRecordFormOptions
			{
				Editable = Options.Editable,
			});
			if (form == null) return;
			form.ShowDialog();
			// A null Record after the dialog is treated as the record no longer existing, so the
			// selection is cleared.
			if (form.Record == null) EditValue = null;
			await LoadDataAsync(); // список обновляется с учётом изменений в карточке
		}
		/// <summary>
		/// Создание записи в карточке с последующим выбором её в поле.
		/// </summary>
		private async Task AddRecordAsync()
		{
			if (Properties.ReadOnly) return;
			using var form = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService);
			if (form == null) return;
			if (Options.RecordDefaultValues != null)
				foreach (var (key, value) in Options.RecordDefaultValues)
					form.Options.DefaultValues.AddOrUpdate(key, value);
			form.ShowDialog();
			// Only a saved record with a positive Id is selected; a cancelled dialog leaves the
			// value unchanged.
			if (form.Record is not { Id: > 0 } record) return;

			// Созданная запись может не подойти под отбор списка.
			await LoadDataAsync();
			// The list is checked after reload because QueryConditions may filter the new record
			// out, and choosing a value with no node would show an empty text.
			if ((Properties.DataSource as List<PickerTreeNode>)?.Any(n => n.Value == record.Id) == true)
				EditValue = record.Id;
			else XtraMessageBox.Show("Запись создана, но под отбор этого списка не подходит, поэтому не выбрана.",
				"Создать запись", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		/// <summary>
		/// Иконка узла дерева (группа выводится значком пункта).
		/// </summary>
		private static void TreeOnGetSelectImage(object sender, GetSelectImageEventArgs e)
		{
			if (sender is not TreeList tree || tree.GetDataRecordByNode(e.Node) is not PickerTreeNode node)
				return;
			// Groups reuse the clause image, so NodeImages needs entries only up to the Clause
			// index.
			e.NodeImageIndex = node.Kind == PickerNodeKind.Group ? (int)PickerNodeKind.Clause : (int)node.Kind;
		}
		/// <summary>
		/// Внешний вид узла дерева (наименования ГОСТов и групп – полужирные синие,
		/// пунктов – серые, неактивные узлы – серым цветом).
		/// </summary>
		private static void TreeOnNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
		{
			if (sender is not TreeList tree || tree.GetDataRecordByNode(e.Node) is not PickerTreeNode node)
				return;
			if (e.Column?.FieldName == "Name")
			{
				switch (node.Kind)
				{
					case PickerNodeKind.Gost:
					case PickerNodeKind.Group:
						e.Appearance.FontStyleDelta = FontStyle.Bold;
						e.Appearance.ForeColor = Color.FromArgb(0x00, 0x46, 0x8C);
						break;
					case PickerNodeKind.Clause:
						e.Appearance.ForeColor = Color.FromArgb(0x5A, 0x5A, 0x5A);
						break;
				}
			}
			// Applied last so that grey overrides the kind colours for inactive nodes.
			if (!node.IsActive) e.Appearance.ForeColor = Color.Gray;
		}
		#endregion
	}
}
