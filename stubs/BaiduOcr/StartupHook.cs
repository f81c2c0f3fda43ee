// Stand-in for Baidu's OCR cloud, loaded by DOTNET_STARTUP_HOOKS: a listener on 127.0.0.1 reads images with tesseract.
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Web;

/// <summary>
/// Requests to Baidu's API host are rerouted to a local listener that answers every non-OCR path
/// with a fixed token and OCR paths with tesseract's text lines.
/// </summary>
class StartupHook : IWebRequestCreate
{
    const string Local = "http://127.0.0.1:8081/";

    public static void Initialize()
    {
        HttpListener listener = new();
        listener.Prefixes.Add(Local);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                Serve(listener.GetContext());
            }
        });
        WebRequest.RegisterPrefix("https://aip.baidubce.com/", new StartupHook());
    }

    public WebRequest Create(Uri uri)
    {
        return WebRequest.CreateHttp(Local + uri.PathAndQuery[1..]);
    }

    static void Serve(HttpListenerContext c)
    {
        object reply = new { access_token = "stand-in", expires_in = 2592000, scope = "brain_all_scope" };
        if (c.Request.Url.AbsolutePath.Contains("ocr"))
        {
            string image = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd())["image"];
            Process tesseract = Process.Start(new ProcessStartInfo("tesseract", "stdin stdout") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            tesseract.StandardInput.BaseStream.Write(Convert.FromBase64String(image));
            tesseract.StandardInput.Close();
            string[] lines = tesseract.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            tesseract.WaitForExit();
            reply = tesseract.ExitCode != 0 ? new { error_code = 216201, error_msg = "image format error" } : new { words_result_num = lines.Length, words_result = lines.Select(l => new { words = l }) };
        }
        c.Response.Close(JsonSerializer.SerializeToUtf8Bytes(reply), false);
    }
}
