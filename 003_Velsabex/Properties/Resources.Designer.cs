namespace Velsabex.Properties
{
    /// <summary>
    /// The program's resources (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager? resourceMan;

        private static System.Globalization.CultureInfo? resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new System.Resources.ResourceManager("Velsabex.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Globalization.CultureInfo? Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static System.Drawing.Bitmap batch_processing_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("batch_processing_16", resourceCulture)!;

        internal static System.Drawing.Bitmap batch_processing_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("batch_processing_32", resourceCulture)!;

        internal static System.Drawing.Bitmap check_mark_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("check_mark_16", resourceCulture)!;

        internal static System.Drawing.Bitmap checklist_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("checklist_16", resourceCulture)!;

        internal static System.Drawing.Bitmap checklist_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("checklist_32", resourceCulture)!;

        internal static System.Drawing.Bitmap checks_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("checks_16", resourceCulture)!;

        internal static System.Drawing.Bitmap checks_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("checks_32", resourceCulture)!;

        internal static System.Drawing.Bitmap claim_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("claim_16", resourceCulture)!;

        internal static System.Drawing.Bitmap claim_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("claim_32", resourceCulture)!;

        internal static System.Drawing.Bitmap claims_import_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("claims_import_32", resourceCulture)!;

        internal static System.Drawing.Bitmap default_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("default_16", resourceCulture)!;

        internal static System.Drawing.Bitmap default_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("default_32", resourceCulture)!;

        internal static System.Drawing.Bitmap draft_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("draft_16", resourceCulture)!;

        internal static System.Drawing.Bitmap draft_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("draft_32", resourceCulture)!;

        internal static System.Drawing.Bitmap info_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("info_32", resourceCulture)!;

        internal static System.Drawing.Bitmap lock_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("lock_16", resourceCulture)!;

        internal static System.Drawing.Bitmap lock_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("lock_32", resourceCulture)!;

        internal static System.Drawing.Bitmap logo_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("logo_16", resourceCulture)!;

        internal static System.Drawing.Bitmap logo_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("logo_32", resourceCulture)!;

        internal static System.Drawing.Bitmap ml_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("ml_16", resourceCulture)!;

        internal static System.Drawing.Bitmap open_external_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("open_external_16", resourceCulture)!;

        internal static System.Drawing.Bitmap paste_clipboard_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("paste_clipboard_16", resourceCulture)!;

        internal static System.Drawing.Bitmap photoauto_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("photoauto_16", resourceCulture)!;

        internal static System.Drawing.Bitmap protocol_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("protocol_16", resourceCulture)!;

        internal static System.Drawing.Bitmap protocol_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("protocol_32", resourceCulture)!;

        internal static System.Drawing.Bitmap rotate_left_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("rotate_left_16", resourceCulture)!;

        internal static System.Drawing.Bitmap rotate_right_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("rotate_right_16", resourceCulture)!;

        internal static System.Drawing.Bitmap signed_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("signed_16", resourceCulture)!;

        internal static System.Drawing.Bitmap signed_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("signed_32", resourceCulture)!;

        internal static System.Drawing.Bitmap signed_pdf_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("signed_pdf_16", resourceCulture)!;

        internal static System.Drawing.Bitmap signed_pdf_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("signed_pdf_32", resourceCulture)!;

        internal static System.Drawing.Bitmap status_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("status_16", resourceCulture)!;

        internal static System.Drawing.Bitmap status_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("status_32", resourceCulture)!;

        internal static System.Drawing.Bitmap unlock_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("unlock_16", resourceCulture)!;

        internal static System.Drawing.Bitmap unlock_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("unlock_32", resourceCulture)!;

        internal static System.Drawing.Bitmap vehicles_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("vehicles_32", resourceCulture)!;

        internal static System.Drawing.Bitmap viewfile_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("viewfile_16", resourceCulture)!;

        internal static System.Drawing.Bitmap viewfile_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("viewfile_32", resourceCulture)!;

        internal static System.Drawing.Bitmap weather_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("weather_32", resourceCulture)!;

        internal static byte[] preload_docx => (byte[])ResourceManager.GetObject("preload_docx", resourceCulture)!;

        internal static byte[] preload_xlsx => (byte[])ResourceManager.GetObject("preload_xlsx", resourceCulture)!;

        /// <summary>The claims import grid's layout before the user saves one of their own.</summary>
        internal static string ClaimsImportFormGridDefault => ResourceManager.GetString("ClaimsImportFormGridDefault", resourceCulture)!;
    }
}
