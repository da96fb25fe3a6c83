// Stand-in for DevExpress.Pdf and DevExpress.XtraPdfViewer (DevExpress can't be had): PDF load, page
// copy, merge and save over PDFsharp; the viewer shows pages that poppler's pdftoppm renders.
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace DevExpress.Pdf
{
    /// <summary>Signs a PDF (implemented by the caller).</summary>
    public interface IExternalSigner
    {
        string Filter { get; }
        string SubFilter { get; }
        string Type { get; }
        int GetSignatureSize();
        byte[] BuildSignature(Stream stream);
    }

    public class PdfPage
    {
        internal PdfPage(PdfSharp.Pdf.PdfPage page) => Page = page;
        internal PdfSharp.Pdf.PdfPage Page { get; }
    }

    public class PdfDocument
    {
        internal PdfDocument(SharpDocument document)
        {
            Document = document;
            Pages = new PageList(this);
            foreach (var page in document.Pages)
                Pages.Items.Add(new PdfPage(page));
        }
        internal SharpDocument Document { get; }
        public PageList Pages { get; }

        /// <summary>The pages; adding a page of another document copies it here.</summary>
        public class PageList : System.Collections.ObjectModel.Collection<PdfPage>
        {
            readonly PdfDocument owner;
            internal PageList(PdfDocument owner) => this.owner = owner;
            internal IList<PdfPage> Items => base.Items;
            protected override void InsertItem(int index, PdfPage item)
            {
                var copy = owner.Document.InsertPage(index, item.Page);
                base.InsertItem(index, new PdfPage(copy));
            }
            protected override void RemoveItem(int index)
            {
                owner.Document.Pages.RemoveAt(index);
                base.RemoveItem(index);
            }
        }
    }

    public class PdfDocumentProcessor : IDisposable
    {
        string? path;
        readonly List<SharpDocument> sources = new();
        public PdfDocument Document { get; private set; } = null!;

        /// <summary>Opens a PDF to read and copy its pages.</summary>
        public void LoadDocument(string path, bool detach = false)
        {
            using var stream = File.OpenRead(path);
            // The detach flag is ignored, and the file is closed once read; Import mode lets its
            // pages be copied out, but PDFsharp won't save such a document, whereas DevExpress can
            // edit and save a loaded one.
            Document = new PdfDocument(PdfReader.Open(stream, PdfDocumentOpenMode.Import));
            this.path = null;
        }

        public void CreateEmptyDocument() => CreateEmptyDocument(null);

        /// <summary>Starts a new PDF; with a path, <see cref="CloseDocument"/> writes it there.</summary>
        public void CreateEmptyDocument(string? path)
        {
            Document = new PdfDocument(new SharpDocument());
            this.path = path;
        }

        /// <summary>Adds all pages of the PDF at the path to the end.</summary>
        public void AppendDocument(string path)
        {
            using var stream = File.OpenRead(path);
            var source = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
            sources.Add(source);
            foreach (var page in source.Pages)
                Document.Pages.Add(new PdfPage(page));
        }

        public void SaveDocument(Stream stream) => Document.Document.Save(stream, false);

        public void CloseDocument()
        {
            if (path != null && Document != null)
                Document.Document.Save(path);
            path = null;
        }

        public void Dispose()
        {
            Document?.Document.Dispose();
            sources.ForEach(s => s.Dispose());
        }
    }
}

namespace DevExpress.XtraPdfViewer
{
    /// <summary>Shows the pages of a PDF as pictures (poppler's pdftoppm), or its name and page count.</summary>
    public class PdfViewer : Panel
    {
        /// <summary>
        /// Unlike the DevExpress control, the pages here are static 96 dpi pictures, with no zoom,
        /// search, text selection or page navigation.
        /// </summary>
        readonly FlowLayoutPanel pages = new() { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true };

        public PdfViewer()
        {
            AutoScroll = true;
            BackColor = Color.Gray;
            Controls.Add(pages);
        }

        public void LoadDocument(string path)
        {
            foreach (Control c in pages.Controls.Cast<Control>().ToList())
                c.Dispose();
            var dir = Path.Combine(Path.GetTempPath(), "pdfview-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var p = Process.Start(new ProcessStartInfo("pdftoppm", $"-png -r 96 \"{path}\" \"{Path.Combine(dir, "p")}\"") { UseShellExecute = false, CreateNoWindow = true }))
                    p!.WaitForExit();
                foreach (var file in Directory.GetFiles(dir, "*.png").OrderBy(f => f.Length).ThenBy(f => f))
                {
                    using var image = Image.FromFile(file);
                    pages.Controls.Add(new PictureBox { Image = new Bitmap(image), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(8) });
                }
            }
            catch (System.ComponentModel.Win32Exception) { }
            finally { Directory.Delete(dir, true); }
            // When pdftoppm can't be started or renders nothing, only the file name and page count
            // are shown, whereas DevExpress renders the pages itself.
            if (pages.Controls.Count == 0)
            {
                using var stream = File.OpenRead(path);
                using var document = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                pages.Controls.Add(new Label { AutoSize = true, ForeColor = Color.White, Text = $"{Path.GetFileName(path)}: {document.PageCount} стр." });
            }
        }
    }
}
