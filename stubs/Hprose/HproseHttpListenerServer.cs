// Stand-in for NuGet's Hprose server package, which no registry here serves.
using System.Net;
using System.Reflection;
using System.Text;

namespace Hprose.Server;

public class HproseMethods
{
    internal List<(string Name, object Obj, MethodInfo Method)> All = new();

    public void AddInstanceMethods(object obj, string prefix = null)
    {
        All.AddRange(obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(m => ((prefix == null ? "" : prefix + "_") + m.Name, obj, m)));
    }
}

public class HproseHttpListenerServer
{
    HttpListener listener = new();
    public HproseMethods GlobalMethods = new();
    public bool IsCrossDomainEnabled;
    public bool IsGetEnabled = true;

    public HproseHttpListenerServer(string url)
    {
        listener.Prefixes.Add(url);
    }

    public void Start()
    {
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                Task.Run(() => Handle(c));
            }
        });
    }

    public void Close()
    {
        listener.Close();
    }

    void Handle(HttpListenerContext c)
    {
        string origin = c.Request.Headers["Origin"], method = c.Request.HttpMethod;
        if (IsCrossDomainEnabled && origin != null)
        {
            c.Response.AddHeader("Access-Control-Allow-Origin", origin);
            c.Response.AddHeader("Access-Control-Allow-Credentials", "true");
        }
        c.Response.StatusCode = method == "GET" && !IsGetEnabled ? 403 : 200;
        string body = method == "POST" ? new StreamReader(c.Request.InputStream).ReadToEnd() : "z";
        c.Response.Close(Encoding.UTF8.GetBytes(c.Response.StatusCode == 403 || method == "OPTIONS" ? "" : Reply(body)), false);
    }

    string Reply(string body)
    {
        if (body == "z")
        {
            var names = GlobalMethods.All.Select(m => Write(m.Name)).Distinct();
            return "Fa" + names.Count() + "{" + string.Concat(names) + "}z";
        }
        string reply = "";
        try
        {
            int p = 0;
            while (body[p++] == 'C')
            {
                string name = Read(body, ref p);
                List<object> args = new();
                if (body[p] == 'a')
                {
                    p = body.IndexOf('{', p) + 1;
                    while (body[p] != '}')
                    {
                        args.Add(Read(body, ref p));
                    }
                    p++;
                }
                var found = GlobalMethods.All.Find(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && m.Method.GetParameters().Length == args.Count);
                reply += "R" + Write((found.Method ?? throw new Exception("Can't find this function")).Invoke(found.Obj, args.ToArray()));
            }
        }
        catch (Exception e)
        {
            reply += "E" + Write((e.InnerException ?? e).Message);
        }
        return reply + "z";
    }

    /// <summary>
    /// Only strings, single characters and empty strings are decoded here, and any other tag gives
    /// null, whereas Hprose itself decodes numbers, lists, maps and its other types.
    /// </summary>
    static string Read(string s, ref int p)
    {
        char tag = s[p++];
        if (tag != 's')
        {
            return tag == 'u' ? s[p++].ToString() : tag == 'e' ? "" : null;
        }
        int end = s.IndexOf('"', p), n = int.Parse(s[p..end]);
        p = end + n + 2;
        return s.Substring(end + 1, n);
    }

    /// <summary>
    /// Every result goes out as a string of its ToString text, or n for null, whereas Hprose writes
    /// numbers, booleans and lists with their own tags.
    /// </summary>
    static string Write(object o)
    {
        string s = o?.ToString();
        return s == null ? "n" : s == "" ? "e" : "s" + s.Length + "\"" + s + "\"";
    }
}
