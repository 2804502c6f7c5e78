using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class HappyClientBootstrap
{
    private static readonly string[] ManifestUrls = new[] {
        "https://updates.example/app/v1/releases/bootstrap.json"
    };

    [STAThread]
    private static void Main()
    {
        var tempDir = Path.Combine(Path.GetTempPath(), "happy-client-" + Guid.NewGuid().ToString("N"));
        var installerPath = Path.Combine(tempDir, "Happy-Client-Setup.exe");
        try
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            Directory.CreateDirectory(tempDir);
            string expectedSha;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "HappyClientBootstrap/1.0";
                var manifestJson = DownloadManifest(client);
                var serializer = new JavaScriptSerializer();
                var manifest = serializer.Deserialize<Manifest>(manifestJson);
                if (manifest == null || string.IsNullOrWhiteSpace(manifest.url) || string.IsNullOrWhiteSpace(manifest.sha256))
                    throw new InvalidDataException("Das Update-Manifest ist unvollständig.");
                Uri downloadUri;
                if (!Uri.TryCreate(manifest.url, UriKind.Absolute, out downloadUri) || downloadUri.Scheme != Uri.UriSchemeHttps || !IsAllowedHost(downloadUri.Host))
                    throw new InvalidDataException("Die Download-Adresse ist nicht vertrauenswürdig.");
                client.DownloadFile(downloadUri, installerPath);
                var installer = new FileInfo(installerPath);
                if (manifest.bytes > 0 && installer.Length != manifest.bytes)
                    throw new InvalidDataException("Der Installer wurde nicht vollständig heruntergeladen.");
                expectedSha = manifest.sha256;
            }
            var actualSha = FileSha256(installerPath);
            if (!string.Equals(actualSha, expectedSha, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Die Prüfsumme des Installers stimmt nicht.");
            var startInfo = new ProcessStartInfo(installerPath, "/S");
            startInfo.UseShellExecute = true;
            var process = Process.Start(startInfo);
            if (process == null)
                throw new InvalidOperationException("Der Installer konnte nicht gestartet werden.");
            process.WaitForExit();
            if (process.ExitCode != 0 && process.ExitCode != 3010)
                throw new InvalidOperationException("Das Setup wurde mit Code " + process.ExitCode + " beendet.");
        }
        catch (Exception ex)
        {
            MessageBox.Show("Installation fehlgeschlagen: " + ex.Message, "Happy Client Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { }
        }
    }

    private static string DownloadManifest(WebClient client)
    {
        Exception last = null;
        foreach (var url in ManifestUrls)
        {
            try { return client.DownloadString(url); }
            catch (Exception ex) { last = ex; }
        }
        throw new WebException("Der Update-Server ist momentan nicht erreichbar.", last);
    }

    private static bool IsAllowedHost(string host)
    {
        return string.Equals(host, "updates.example", StringComparison.OrdinalIgnoreCase);
    }

    private static string FileSha256(string file)
    {
        using (var sha = SHA256.Create())
        using (var stream = File.OpenRead(file))
        {
            var hash = sha.ComputeHash(stream);
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    private sealed class Manifest
    {
        public string version { get; set; }
        public string url { get; set; }
        public string sha256 { get; set; }
        public long bytes { get; set; }
    }
}
