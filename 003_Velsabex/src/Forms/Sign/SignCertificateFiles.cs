/*
 * Lets the user pick several certificate files and loads each one into an X509Certificate2. It
 * returns the loaded certificates together with one error line for each file that could not be
 * read. Cancelling the dialog returns two empty lists, which ImportAsync in the list form treats
 * as nothing to do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Velsabex.Services;

namespace Velsabex.Forms.Sign;

public static class SignCertificateFiles
{
    public static (List<X509Certificate2> Certificates, List<string> Errors) Pick(IWin32Window owner)
    {
        using var dialog = new OpenFileDialog
        {
            Filter = "Сертификаты (*.cer;*.crt;*.pem)|*.cer;*.crt;*.pem|Все файлы (*.*)|*.*",
            Title = "Сертификат электронной подписи",
            Multiselect = true,
            RestoreDirectory = true,
        };

        var certificates = new List<X509Certificate2>();
        var errors = new List<string>();
        if (dialog.ShowDialog(owner) != DialogResult.OK)
        {
            return (certificates, errors);
        }

        foreach (var path in dialog.FileNames)
        {
            // A bad file does not stop the others. Its exception is logged and turned into a
            // message that names the file.
            try
            {
                certificates.Add(SignCertificates.Load(File.ReadAllBytes(path)));
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                errors.Add($"{Path.GetFileName(path)}: не прочитан как сертификат — {ex.Message}");
            }
        }

        return (certificates, errors);
    }
}
