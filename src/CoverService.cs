using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace GameExplorerLite;

/// <summary>Bilder der Links: Seitensymbole, Video-Vorschaubilder und eigene Dateien im Ordner „Bilder“.</summary>
public static class CoverService
{
    public static string CoverDir => Path.Combine(App.DataDir, "Bilder");

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>Lädt /favicon.ico der Seite und speichert es; null bei Datei, mailto:, Fehler oder Nicht-Bild.</summary>
    public static async Task<string> SaveFaviconAsync(string url, string name)
    {
        try
        {
            if (!Uri.TryCreate(UrlTools.Normalize(url), UriKind.Absolute, out Uri? u)
                || (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)) return null;
            using var response = await Http.GetAsync(new Uri(u, "/favicon.ico"));
            if (!response.IsSuccessStatusCode) return null;
            byte[] data = await response.Content.ReadAsByteArrayAsync();
            string ext = ImageExtension(data);
            return ext == null ? null : SaveNew(name, ext, s => s.Write(data));
        }
        catch { return null; }
    }

    /// <summary>Dateiendung nach den ersten Bytes; null, wenn es kein Bild ist.</summary>
    private static string ImageExtension(byte[] d)
    {
        bool Starts(params byte[] sig) => d.AsSpan().StartsWith(sig);
        if (Starts(0, 0, 1, 0)) return ".ico";
        if (Starts(0x89, (byte)'P', (byte)'N', (byte)'G')) return ".png";
        if (Starts(0xFF, 0xD8, 0xFF)) return ".jpg";
        if (Starts((byte)'G', (byte)'I', (byte)'F')) return ".gif";
        if (Starts((byte)'B', (byte)'M')) return ".bmp";
        return null;
    }

    /// <summary>Das Vorschaubild, das Windows selbst für die Videodatei zeigt, als PNG; null, wenn es keines gibt.</summary>
    public static string SaveVideoThumbFor(string file, string name)
    {
        IntPtr hBitmap = IntPtr.Zero;
        try
        {
            Guid iid = typeof(IShellItemImageFactory).GUID;
            SHCreateItemFromParsingName(file, IntPtr.Zero, ref iid, out IShellItemImageFactory factory);
            factory.GetImage(new NativeSize { Width = 512, Height = 512 }, ThumbnailOnly, out hBitmap);
            var image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            return SavePng(image, name);
        }
        catch { return null; }
        finally { if (hBitmap != IntPtr.Zero) DeleteObject(hBitmap); }
    }

    /// <summary>Kopiert ein gewähltes Bild unter dem Namen des Links in den Bilder-Ordner.</summary>
    public static string ImportFile(string file, string name)
    {
        using var source = File.OpenRead(file);
        return SaveNew(name, Path.GetExtension(file), source.CopyTo);
    }

    /// <summary>Speichert ein Bild als PNG im Bilder-Ordner (Vorschaubild, Zwischenablage).</summary>
    internal static string SavePng(BitmapSource image, string name)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        return SaveNew(name, ".png", encoder.Save);
    }

    /// <summary>Legt die Datei unter einem freien Namen an („Name.png“, „Name_2.png“ …) –
    /// ein Bild eines anderen Links mit gleichem Namen wird nie überschrieben.</summary>
    private static string SaveNew(string name, string ext, Action<Stream> write)
    {
        Directory.CreateDirectory(CoverDir);
        string stem = string.Concat((name ?? "").Split(Path.GetInvalidFileNameChars())).Trim();
        if (stem.Length == 0) stem = "Bild";
        for (int n = 1; ; n++)
        {
            string path = Path.Combine(CoverDir, n == 1 ? stem + ext : $"{stem}_{n}{ext}");
            FileStream stream;
            try { stream = new FileStream(path, FileMode.CreateNew); }   // gleichzeitige Downloads: erst anlegen, dann schreiben
            catch (IOException) when (File.Exists(path)) { continue; }
            using (stream) write(stream);
            return path;
        }
    }

    // ----- Windows-Shell: Vorschaubild über IShellItemImageFactory -----
    private const int ThumbnailOnly = 0x08;          // SIIGBF_THUMBNAILONLY: kein Symbol als Ersatz

    [StructLayout(LayoutKind.Sequential)]
    private struct NativeSize { public int Width, Height; }

    [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItemImageFactory
    {
        void GetImage(NativeSize size, int flags, out IntPtr phbm);
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void SHCreateItemFromParsingName(string path, IntPtr bindContext, ref Guid riid,
        out IShellItemImageFactory item);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr handle);
}
