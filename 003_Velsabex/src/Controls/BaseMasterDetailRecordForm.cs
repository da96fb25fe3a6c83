using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using JalriTo;

namespace Velsabex.Controls
{
    public class BaseMasterDetailRecordForm<T> : BaseRecordForm<T> where T : BaseModel
    {
        // Внутренний указатель на первую свободную вкладку для нового детейла
        private int _spareIdx = 0;

        // Список активных страниц-деталей (чтобы потом настроить высоту контейнера)
        private readonly List<DevExpress.XtraTab.XtraTabPage> _detailPages = new();

        public BaseMasterDetailRecordForm(IBaseCrudService<T> crud, BaseRecordFormOptions? parameters = null)
            : base(crud, parameters)
        {
        }

        public BaseMasterDetailRecordForm(IBaseCrudService<T> crud, int id, BaseRecordFormOptions? parameters = null)
            : base(crud, id, parameters)
        { }

        public BaseMasterDetailRecordForm(IBaseCrudService<T> crud, T record, BaseRecordFormOptions? parameters = null)
            : base(crud, record, parameters)
        { }

        /// <summary>
        /// Регистрируем дочерний список (деталь) на свободной вкладке и
        /// автоматически скрываем foreign-key колонку, если она существует.
        /// </summary>
        protected DetailListControl<TChild> RegisterDetail<TChild>(
            string caption,
            string foreignKeyProperty,
            Action<BaseListFormOptions<TChild>>? configure = null)
            where TChild : BaseModel
        {
            // Настройка колбэка через pipeline опций
            BaseListFormOptions<TChild> opts = new()
            {
                CrudService = UiExts.GetCrudService<TChild>(),
                Title = caption,
            };
            // The link column is hidden unconditionally, even if TChild has no property with that
            // name, because adding a missing name to the set is harmless.
            opts.HiddenColumns.Add(foreignKeyProperty);
            //Скрываем столбцы, ссылающиеся на FK
            foreach (var p in typeof(TChild).GetProperties())
            {
                // Properties whose RefSource attribute points at the link property display the
                // same parent and are hidden with it; a property without the attribute gives null
                // and is skipped.
                var refAttr = p.GetCustomAttribute<JalriTo.Attributes.RefSourceAttribute>();
                if (refAttr?.PropertName == foreignKeyProperty)
                    opts.HiddenColumns.Add(p.Name);
            }

            // The caller's configure runs after the hidden columns are filled, so it can still add
            // columns or remove them again.
            if (configure != null)
                configure(opts);

            // 1) Создаём список
            var list = new DetailListControl<TChild>(foreignKeyProperty, opts)
            {
                Dock = DockStyle.Fill,
                LogicalName = caption
            };

            // 2) Берём следующую свободную вкладку или добавляем новую
            var page = TakeDetailPage(caption);
            page.Controls.Add(list);
            // Adding the list to RecordAdds ties the child list to this record form.
            RecordAdds.Add(list);

            // SetParametersTab relies on this list being non-empty and selects its first entry.
            _detailPages.Add(page);
            return list;
        }

        #region ///= Регистрация деталей (ленивый пул вкладок) =
        /// <summary>
        /// Reuses the three designer tab pages in order before creating new ones, so the fourth and
        /// later details get pages built at runtime.
        /// </summary>
        private DevExpress.XtraTab.XtraTabPage TakeDetailPage(string caption)
        {
            // Первые три страницы уже есть
            var initial = new[] { ParametersTabPage, Add2TabPage, Add3TabPage };

            DevExpress.XtraTab.XtraTabPage page;
            if (_spareIdx < initial.Length)
            {
                page = initial[_spareIdx];
            }
            else
            {
                page = new DevExpress.XtraTab.XtraTabPage();
                ParametersTabCtrl.TabPages.Add(page);
            }

            // The index advances on every call, even past the designer pages, so once those run
            // out each further call gets a new page.
            _spareIdx++;                          // сдвинули указатель

            // Настроили видимость/заголовок и очистили старый контент
            page.Text = caption;
            page.PageVisible = true;
            page.Enabled = true;
            // A reused designer page may still hold its designer content; it is removed so that
            // only the detail list remains.
            page.Controls.Clear();

            return page;
        }
        #endregion

        #region ///= SetParametersTab =
        protected override void SetParametersTab() // DataLayout оказывается внутри первой
                                                   //  вкладки, если необходимо, показываем её
        {
            base.SetParametersTab();          // всё, что делал базовый класс

            // With no details registered the base layout is kept as it is and the tab control
            // stays as the base class left it.
            if (_detailPages.Count == 0)
                return;                       // вдруг ни один список не зарегистрирован

            //--- настраиваем контейнер вкладок ------------------------------------
            ParametersTabCtrl.SuspendLayout();
            ParametersTabCtrl.Visible =
            ParametersTabCtrl.Enabled = true;

            // The field layout is shrunk to end 20 pixels below its last item so the tabs get the
            // rest of the height; for example, a last item at Y 200 with height 24 gives 244.
            var lastField = DataLayout.Items.LastOrDefault();
            if (lastField != null)
                DataLayout.Height = lastField.Y + lastField.Height + 20;

            // Docking the fields to the top and the tabs to fill, then bringing the tabs to the
            // front, makes the fields keep their height and the tabs take what is left.
            DataLayout.Dock = DockStyle.Top;
            ParametersTabCtrl.Dock = DockStyle.Fill;      // занимает всё свободное место
            ParametersTabCtrl.BringToFront();

            // переключаемся на первую деталь
            ParametersTabCtrl.SelectedTabPage = _detailPages[0];

            ParametersTabCtrl.ResumeLayout();
        }
        #endregion
    }
}
