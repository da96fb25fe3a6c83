/*
 * Extends the customer record form with a "fill" toolbar button that looks up company and bank
 * details through DaDataService and copies the chosen result into the current Record. SetToolbar
 * adds a split button whose main part fills company fields from INN or OGRN, plus a popup menu
 * with one item that fills bank fields from the BIC. Both handlers show a loading panel and offer
 * the service results in a ChooseItemForm. They copy fields only when the user confirms and a
 * first result exists. Any exception is logged and shown in a message box, and the panel is always
 * hidden in finally.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.XtraBars;
using JalriTo;
using DevExpress.XtraEditors;
using Velsabex.Services.Interfaces;

namespace Velsabex.Forms.Refs
{
    public class CustomersRecordForm : BaseRecordForm<CustomerModel>
    {
        protected BarLargeButtonItem FillBtn;
        protected PopupMenu FillBtnPopUpMenu;
        protected BarButtonItem FillBankBtn;

        public CustomersRecordForm(IBaseCrudService<CustomerModel> crud, BaseRecordFormOptions? parameters = null) : base(crud, parameters)
        {
        }

        public CustomersRecordForm(IBaseCrudService<CustomerModel> crud, int id,
            BaseRecordFormOptions? parameters = null) : base(crud, id, parameters)
        {
        }

        public CustomersRecordForm(IBaseCrudService<CustomerModel> crud, CustomerModel record,
            BaseRecordFormOptions? parameters = null) : base(crud, record, parameters)
        {
        }

        protected override void SetToolbar()
        {
            // The base toolbar items are added first, so the insert at index 3 below places the
            // button relative to them.
            base.SetToolbar();

            // The BeginInit/BeginUpdate calls are closed by EndUpdate/EndInit at the end of the
            // method, in reverse order, so all toolbar changes are applied as one batch.
            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            FillBtn = new BarLargeButtonItem(BarMng, "Заполнить")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "FillBtn",
            };
            // The icon size and caption placement both follow the ShowSmallIcons setting: small
            // icons get the caption on the right, large ones below.
            FillBtn.ImageOptions.Image =
                Program.LocalSettings.ShowSmallIcons
                    ? ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png")
                    : ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");
            FillBtn.CaptionAlignment =
                Program.LocalSettings.ShowSmallIcons
                    ? BarItemCaptionAlignment.Right
                    : BarItemCaptionAlignment.Bottom;
            FillBtn.ItemClick += FillBtnOnItemClick;
            // DropDown style with ActAsDropDown false makes a split button: clicking its body
            // raises ItemClick (company lookup), and the arrow opens the popup menu.
            FillBtn.ButtonStyle = BarButtonStyle.DropDown;
            FillBtn.ActAsDropDown = false;
            FillBtnPopUpMenu = new PopupMenu(BarMng)
            {
                Name = "FillBtnPopUpMenu",
            };
            FillBtn.DropDownControl = FillBtnPopUpMenu;
            // The true argument starts a new group, so a separator is drawn before the button.
            Toolbar.LinksPersistInfo.Insert(3, new LinkPersistInfo(FillBtn, true));

            FillBankBtn = new BarButtonItem()
            {
                Name = "FillBankBtn",
                Caption = "Заполнить банк по БИК"
            };
            FillBankBtn.ItemClick += FillBankBtnOnItemClick;

            // The menu's link list is changed inside BeginInit/EndInit, so it is rebuilt once.
            FillBtnPopUpMenu.BeginInit();
            FillBtnPopUpMenu.LinksPersistInfo.Add(new LinkPersistInfo(FillBankBtn));
            FillBtnPopUpMenu.EndInit();

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        private async void FillBankBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            // The handle is kept so the finally block can close this panel on every exit,
            // including the early returns and the thrown exception.
            var handle = ShowLoadingPanel();
            try
            {
                // A null Record also lands here, because Record?.BankBik is then null; past this
                // check Record is known to be non-null.
                if (string.IsNullOrWhiteSpace(Record?.BankBik))
                    throw new ArgumentException("Поле Банк, БИК не заполнено");

                var form = new ChooseItemForm<BankModel>(
                    await DaDataService.GetBanksAsync(Record.BankBik))
                {
                    Text = "Поиск Банка по БИК"
                };
                if (form.ShowDialog() != DialogResult.OK)
                    return;

                // Only the first chosen item is used; an empty result leaves the record unchanged.
                var obj = form.Result.FirstOrDefault();
                if (obj == null)
                    return;

                Record.BankBik = obj.Bik;
                Record.BankName = obj.Name;
                Record.BankCA = obj.Account;
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }

        /// <summary>
        /// Virtual so a derived form can replace the company lookup while keeping the toolbar
        /// wiring.
        /// </summary>
        protected async virtual void FillBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            var handle = ShowLoadingPanel();
            try
            {
                // The nested checks throw only when both INN and OGRN are blank, and also when
                // Record is null.
                if (string.IsNullOrWhiteSpace(Record?.Inn))
                    if (string.IsNullOrWhiteSpace(Record?.Ogrn))
                        throw new ArgumentException("Поле ИНН или ОГРН не заполнено");

                // INN takes priority. With INN blank and OGRN "123", the query sent is "123"; with
                // both filled, only INN is sent.
                var form =
                    new ChooseItemForm<CustomerModel>(
                        await DaDataService.GetCustomersAsync(string.IsNullOrWhiteSpace(Record.Inn)
                            ? Record.Ogrn
                            : Record.Inn))
                    {
                        Text = "Поиск ЮрЛица по ИНН/ОГРН"
                    };
                if (form.ShowDialog() != DialogResult.OK)
                    return;

                var obj = form.Result.FirstOrDefault();
                if (obj == null)
                    return;

                // All thirteen fields are overwritten without condition, so empty values in the
                // chosen result replace existing ones, including Inn and Ogrn themselves.
                Record.Name = obj.Name;
                Record.FullName = obj.FullName;
                Record.Inn = obj.Inn;
                Record.Kpp = obj.Kpp;
                Record.Ogrn = obj.Ogrn;
                Record.Okpo = obj.Okpo;
                Record.Address = obj.Address;
                Record.Boss = obj.Boss;
                Record.BossRod = obj.BossRod;
                Record.BossPosition = obj.BossPosition;
                Record.BossPositionRod = obj.BossPositionRod;
                Record.BossShort = obj.BossShort;
                Record.BossShortRod = obj.BossShortRod;
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }
    }
}
