using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using JalriTo.Sign;
using SkiaSharp;

namespace Velsabex.Services
{
    /// <summary>
    /// Визуальная отметка усиленной электронной подписи для печатной формы:
    /// рамка 6 × 2,4 см с заголовком, номером сертификата, владельцем и сроком действия.
    /// Рисуется вручную (SkiaSharp).
    /// </summary>
    public static class SignatureMark
    {
        /// <summary>Ширина рамки, см.</summary>
        public const float WidthCm = 6f;
        /// <summary>Высота рамки, см.</summary>
        public const float HeightCm = 2.4f;
        /// <summary>Разрешение изображения, dpi.</summary>
        public const int Dpi = 300;
        /// <summary>Нижняя граница размера шрифта, pt.</summary>
        public const float MinFontPt = 5f;

        public static readonly SKColor Ink = new(31, 78, 168); // #1F4EA8

        /// <summary>Ширина рамки, px.</summary>
        public static int WidthPx => CmToPx(WidthCm);

        /// <summary>Высота рамки, px.</summary>
        public static int HeightPx => CmToPx(HeightCm);

        /// <summary>Сантиметры в пиксели на заданном разрешении с округлением.</summary>
        private static int CmToPx(float cm) => (int)Math.Round(cm / 2.54 * Dpi);

        /// <summary>Размер в пунктах в пиксели на заданном разрешении.</summary>
        private static float PtToPx(float pt) => pt / 72f * Dpi;

        /// <summary>Карточка сертификата подписи.</summary>
        public static byte[] Png(SignCertificateModel certificate) =>
            Png(certificate.SerialNumber, certificate.OwnerName, certificate.ValidFrom, certificate.ValidTo);

        /// <summary>
        /// PNG с прозрачным фоном.
        /// </summary>
        public static byte[] Png(string serialNumber, string ownerName, DateTime validFrom, DateTime validTo)
        {
            // At 300 dpi these are 709 × 283 px (6 / 2.54 × 300 = 708.66 and 2.4 / 2.54 × 300 =
            // 283.46, rounded).
            var width = WidthPx;
            var height = HeightPx;

            using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.Transparent);

            // A 1.2 pt stroke is 5 px.
            var stroke = PtToPx(1.2f);
            using var border = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, Color = Ink, StrokeWidth = stroke };
            // The stroke is centred on the path, so half its width plus 1 px keeps the antialiased
            // edge inside the bitmap; here the inset is 3.5 px.
            var inset = stroke / 2f + 1f;
            canvas.DrawRoundRect(new SKRoundRect(new SKRect(inset, inset, width - inset, height - inset), PtToPx(6f)), border);

            using var fill = new SKPaint { IsAntialias = true, Color = Ink };
            using var bodyTypeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Normal);
            using var titleTypeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold);

            // The side margin equals the minimum font size, 5 pt (about 20.8 px), so the text area
            // is about 667 px wide.
            var inkMargin = PtToPx(MinFontPt);
            var maxWidth = width - 2 * inkMargin;

            var titleLines = new[] { "ДОКУМЕНТ ПОДПИСАН", "ЭЛЕКТРОННОЙ ПОДПИСЬЮ" };
            var certificateLine = "Сертификат " + serialNumber?.Trim();
            var ownerLine = "Владелец " + ownerName?.Trim();
            var validityLine = $"Действителен с {validFrom:dd.MM.yyyy} по {validTo:dd.MM.yyyy}";

            using var titleFont = new SKFont(titleTypeface, PtToPx(8f)) { Subpixel = true };
            using var bodyFont = new SKFont(bodyTypeface, PtToPx(7f)) { Subpixel = true };

            // Строки сертификата и срока не переносятся: кегль уменьшается до нижней границы.
            var widest = Math.Max(bodyFont.MeasureText(certificateLine), bodyFont.MeasureText(validityLine));
            // The font is scaled by maxWidth / widest, but never below MinFontPt. A line that is
            // still too wide at that size is wrapped below.
            if (widest > maxWidth)
                bodyFont.Size = Math.Max(PtToPx(MinFontPt), bodyFont.Size * maxWidth / widest);

            // Wrapping runs after the font size is final, so it measures with the shrunk font. A
            // null serial or owner leaves only the label word on its line.
            var lines = new[] { certificateLine, ownerLine, validityLine }
                .SelectMany(text => Wrap(text, bodyFont, maxWidth)).ToList();

            // Заголовок и строки центрируются по высоте вместе с зазором между ними.
            var titleToBody = PtToPx(2.5f);
            // This vertical centring counts the wrapped lines, so many wraps can push the text
            // past the frame. The code does not clip it.
            var y = (height - (titleLines.Length * titleFont.Spacing + titleToBody + lines.Count * bodyFont.Spacing)) / 2f;

            foreach (var line in titleLines)
            {
                // The ascent is negative, so subtracting it places the glyph tops at y.
                canvas.DrawText(line, (width - titleFont.MeasureText(line)) / 2f, y - titleFont.Metrics.Ascent,
                    titleFont, fill);
                y += titleFont.Spacing;
            }

            y += titleToBody;
            foreach (var line in lines)
            {
                // Body lines are left-aligned at the margin, while the title lines are centred.
                canvas.DrawText(line, inkMargin, y - bodyFont.Metrics.Ascent, bodyFont, fill);
                y += bodyFont.Spacing;
            }

            using var snapshot = surface.Snapshot();
            using var encoded = snapshot.Encode(SKEncodedImageFormat.Png, 100);
            // The Skia PNG encoder writes no resolution, so the image is re-saved with the dpi
            // set.
            return WithDpi(encoded.ToArray(), Dpi);
        }

        /// <summary>
        /// Переносит текст по словам до ширины. Слово шире поля режется посимвольно.
        /// </summary>
        static IEnumerable<string> Wrap(string text, SKFont font, float maxWidth)
        {
            var line = "";
            // Runs of spaces collapse into one. Blank text yields no lines.
            foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (font.MeasureText(candidate) <= maxWidth) { line = candidate; continue; }
                if (line.Length > 0) yield return line;

                line = word;
                // A single character is emitted even if it is wider than maxWidth, which keeps the
                // loop finite.
                while (line.Length > 1 && font.MeasureText(line) > maxWidth)
                {
                    var cut = line.Length - 1;
                    while (cut > 1 && font.MeasureText(line[..cut]) > maxWidth) cut--;
                    yield return line[..cut];
                    line = line[cut..];
                }
            }
            if (line.Length > 0) yield return line;
        }

        /// <summary>
        /// Записывает в PNG разрешение, чтобы отметка печаталась в заданном размере.
        /// </summary>
        static byte[] WithDpi(byte[] png, int dpi)
        {
            using var stream = new MemoryStream(png);
            // Decoding and saving the image through GDI+ re-encodes it; the dpi is stored in the
            // saved PNG.
            using var bitmap = new Bitmap(stream);
            bitmap.SetResolution(dpi, dpi);

            using var tagged = new MemoryStream();
            bitmap.Save(tagged, ImageFormat.Png);
            return tagged.ToArray();
        }
    }
}
