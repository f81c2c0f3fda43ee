// Replaces NuGet's Hprose server package, which no registry here serves: Hprose calls over HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Hprose.Server
{
    public class HproseMethods
    {
        internal List<(string Name, object Obj, MethodInfo Method)> All = new();

        public void AddInstanceMethods(object obj, string prefix = null)
        {
            foreach (MethodInfo m in obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                All.Add((prefix == null ? m.Name : prefix + "_" + m.Name, obj, m));
            }
        }
    }

    public class HproseHttpListenerServer
    {
        HttpListener listener = new HttpListener();
        public HproseMethods GlobalMethods = new HproseMethods();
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
            using (StreamWriter w = new StreamWriter(c.Response.OutputStream))
            {
                if (c.Response.StatusCode == 200 && method != "OPTIONS")
                {
                    w.Write(Reply(method == "GET" ? "z" : new StreamReader(c.Request.InputStream).ReadToEnd()));
                }
            }
        }

        string Reply(string body)
        {
            if (body == "z")
            {
                List<string> names = GlobalMethods.All.Select(m => Write(m.Name)).Distinct().ToList();
                return "Fa" + names.Count + "{" + string.Concat(names) + "}z";
            }
            string reply = "";
            try
            {
                int p = 0;
                while (body[p++] == 'C')
                {
                    string name = Read(body, ref p);
                    List<object> args = new List<object>();
                    if (body[p] == 'a')
                    {
                        p = body.IndexOf('{', p) + 1;
                        while (body[p] != '}')
                        {
                            args.Add(Read(body, ref p));
                        }
                        p += body[p + 1] == 't' ? 2 : 1;
                    }
                    var found = GlobalMethods.All.Find(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && m.Method.GetParameters().Length == args.Count);
                    if (found.Method == null)
                    {
                        throw new Exception("Can't find this function");
                    }
                    string result = Write(found.Method.Invoke(found.Obj, args.ToArray()));
                    reply += "R" + result;
                }
            }
            catch (Exception e)
            {
                reply += "E" + Write((e.InnerException ?? e).Message);
            }
            return reply + "z";
        }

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

        static string Write(object o)
        {
            string s = o?.ToString();
            return s == null ? "n" : s == "" ? "e" : "s" + s.Length + "\"" + s + "\"";
        }
    }
}
