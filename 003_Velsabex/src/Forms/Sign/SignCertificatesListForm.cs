/*
 * Lists signature certificates and adds toolbar actions to import them from files or from the
 * current user's personal store, check a certificate's key and save a signature-mark picture. Both
 * import buttons collect X509Certificate2 objects and pass them to ImportAsync. ImportAsync sends
 * each certificate to the service in turn and records one result line per certificate. It then
 * reloads the grid focused on the last imported id and shows a single summary. Row colors come
 * from SignCertificateColors, as in the other certificate lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Sign;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Sign;

public class SignCertificatesListForm : BaseListForm<SignCertificateModel>
{
    protected BarLargeButtonItem FromFileBtn;
    protected BarLargeButtonItem FromStoreBtn;
    protected BarLargeButtonItem CheckKeyBtn;
    protected BarLargeButtonItem MarkBtn;

    public SignCertificatesListForm() : base(new BaseListFormOptions<SignCertificateModel>()
    {
        CrudService = new SignCertificatesService(),
        AllowCopy = false,
    })
    {
        SignCertificateColors.Attach(GridVw, row => row is SignCertificateModel m ? (m.ValidTo, m.KeyValidTo) : null);
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        // BeginInit and BeginUpdate batch the toolbar changes, so the bar is rebuilt once at
        // EndUpdate and EndInit.
        BarMng.BeginInit();
        Toolbar.BeginUpdate();

        // The plain Add button is hidden, so new rows come from the file and store imports
        // instead.
        AddBtn.Visibility = BarItemVisibility.Never;

        FromFileBtn = NewButton("FromFileBtn", "Из файла", "images/actions/open_16x16.png", "images/actions/open_32x32.png");
        FromFileBtn.ItemClick += FromFileBtnOnItemClick;
        // Inserting at positions 1 to 4 places the four new buttons, in this order, after the
        // first existing link. The true argument starts a new group before From file and before
        // Check key.
        Toolbar.LinksPersistInfo.Insert(1, new LinkPersistInfo(FromFileBtn, true));

        FromStoreBtn = NewButton("FromStoreBtn", "Из хранилища", "images/actions/add_16x16.png", "images/actions/add_32x32.png");
        FromStoreBtn.ItemClick += FromStoreBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(2, new LinkPersistInfo(FromStoreBtn));

        CheckKeyBtn = NewButton("CheckKeyBtn", "Проверить ключ", "images/actions/apply_16x16.png", "images/actions/apply_32x32.png");
        CheckKeyBtn.ItemClick += CheckKeyBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(3, new LinkPersistInfo(CheckKeyBtn, true));

        MarkBtn = NewButton("MarkBtn", "Отметка ЭП", "office2013/actions/download_16x16.png", "office2013/actions/download_32x32.png");
        MarkBtn.ItemClick += MarkBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(4, new LinkPersistInfo(MarkBtn));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private BarLargeButtonItem NewButton(string name, string caption, string smallImage, string largeImage)
    {
        var item = new BarLargeButtonItem(BarMng, caption)
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = name
        };
        // Icon size follows the local small-icons setting. Small icons put the caption to the
        // right of the glyph; large icons put it below.
        item.ImageOptions.Image = ImageResourceCache.Default.GetImage(Program.LocalSettings.ShowSmallIcons ? smallImage : largeImage);
        item.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;

        return item;
    }

    private async void FromFileBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Pick blocks on the file dialog. Read failures come back as errors and are reported in
        // the same summary as the import results.
        var (certificates, errors) = SignCertificateFiles.Pick(this);
        await ImportAsync(certificates, errors);
    }

    private async void FromStoreBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        List<X509Certificate2> certificates;
        try
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Only certificates that have a private key and have not yet expired are offered,
            // sorted by owner name. If the store cannot be read, the handler stops after a
            // warning.
            certificates = store.Certificates.Cast<X509Certificate2>()
                .Where(c => c.HasPrivateKey && c.NotAfter > DateTime.Now)
                .OrderBy(c => SignCertificates.OwnerName(c.SubjectName))
                .ToList();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show($"Не удалось прочитать хранилище сертификатов этого компьютера: {ex.Message}", "Из хранилища",
                buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Warning);
            return;
        }

        if (certificates.Count == 0)
        {
            XtraMessageBox.Show("В хранилище «Личное» пользователя на этом компьютере нет действующих сертификатов с закрытым ключом.", "Из хранилища",
                buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Information);
            return;
        }

        var combo = new CheckedComboBoxEdit();
        combo.Properties.SelectAllItemVisible = true;
        foreach (var cert in certificates)
        {
            // Items are keyed by thumbprint, so the editor's value is a comma-separated list of
            // the chosen thumbprints, which is parsed below.
            combo.Properties.Items.Add(cert.Thumbprint, $"{SignCertificates.OwnerName(cert.SubjectName)} — по {cert.NotAfter:dd.MM.yyyy}, {cert.Thumbprint}");
        }

        var args = new XtraInputBoxArgs
        {
            Caption = "Из хранилища",
            Prompt = "Сертификаты с закрытым ключом",
            Editor = combo,
            DefaultButtonIndex = 0,
        };

        // A result that is not a string means the box was cancelled, and nothing is imported.
        if (XtraInputBox.Show(args) is not string value)
        {
            return;
        }

        // Thumbprints are matched ignoring case, and empty entries from stray commas are dropped.
        // Choosing nothing gives an empty list, which ImportAsync ignores.
        var chosen = value
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        await ImportAsync(certificates.Where(c => chosen.Contains(c.Thumbprint)).ToList(), []);
    }

    private async Task ImportAsync(List<X509Certificate2> certificates, List<string> errors)
    {
        // With no certificates and no file errors there is nothing to report, so the grid is not
        // reloaded and no message is shown.
        if (certificates.Count == 0 && errors.Count == 0)
        {
            return;
        }

        // ImportAsync exists only on SignCertificatesService, so the service from the options is
        // narrowed to that type.
        if (Options.CrudService is not SignCertificatesService crud)
        {
            throw new Exception("Не удалось преобразовать crud");
        }

        var lines = new List<string>();
        // Holds the id of the last certificate imported successfully so the reload can focus it.
        // It stays null if every import failed.
        int? lastId = null;
        try
        {
            GridVw.ShowLoadingPanel();

            foreach (var x509 in certificates)
            {
                // Each certificate is imported on its own, so a failure is logged and listed while
                // the rest continue. The added flag separates a new record from an update of an
                // existing one.
                try
                {
                    var (certificate, added) = await crud.ImportAsync(x509);
                    lastId = certificate.Id;
                    lines.Add(added
                        ? $"{certificate.OwnerName}: заведён"
                        : $"{certificate.OwnerName}: уже был, данные сертификата обновлены");
                }
                catch (Exception ex)
                {
                    Program.Log.Error(ex);
                    errors.Add($"{SignCertificates.OwnerName(x509.SubjectName)}: {ex.Message}");
                }
            }
        }
        finally
        {
            // The finally block hides the loading panel whatever happens inside the loop.
            GridVw.HideLoadingPanel();
        }

        await LoadDataAsync(lastId);
        // Success lines come first, then errors, and any error switches the icon to a warning. For
        // example, two imports and one unreadable file give three lines with a warning icon.
        XtraMessageBox.Show(string.Join(Environment.NewLine, lines.Concat(errors)), "Сертификаты ЭП",
            buttons: MessageBoxButtons.OK,icon: errors.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
    }

    private void CheckKeyBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Only the focused row is checked. With no focused row, nothing happens.
        var model = GridVw.GetFocusedRowData<SignCertificateModel>();
        if (model is null)
        {
            return;
        }

        string error;
        try
        {
            // CheckKey's result is treated as null when the key passes and as an error text
            // otherwise. An exception is reported as the crypto provider being unavailable.
            error = SignExt.CheckKey(model.Thumbprint);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            error = $"КриптоПро на этом компьютере недоступен: {ex.Message}";
        }

		XtraMessageBox.Show(error == null ? $"{model.OwnerName}: подпись прошла проверку на этом компьютере" : $"{model.OwnerName}: {error}", "Проверить ключ",
            buttons: MessageBoxButtons.OK, icon: error == null ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
    }

    private void MarkBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var model = GridVw.GetFocusedRowData<SignCertificateModel>();
        if (model is null)
        {
            return;
        }

        // Characters that file names cannot contain, such as a slash in the owner name, are
        // replaced with underscores in the suggested file name.
        var name = new string($"Отметка ЭП {model.OwnerName}".Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());

        using var dialog = new SaveFileDialog
        {
            Title = "Отметка ЭП",
            Filter = "Картинка PNG (*.png)|*.png",
            FileName = $"{name}.png",
            OverwritePrompt = true
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // Write failures, such as a locked or read-only target, are logged and shown instead
            // of escaping the click handler.
            File.WriteAllBytes(dialog.FileName, SignatureMark.Png(model));
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show($"Не удалось сохранить отметку: {ex.Message}", "Отметка ЭП",
                buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Warning);
        }
    }
}
