/*
 * Runs an Hprose HTTP listener at a host read from the "strcon" app setting and publishes the
 * instance methods of two service objects. It then starts the listener and keeps the process alive
 * until a console line is read.
 */
using System;
using System.Configuration;

namespace MyMidService
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Title = "图文识别服务端";
            //发布服务地址
            string httpserver = "http://" + ConfigurationManager.AppSettings["strcon"].ToString() + "/";
            Hprose.Server.HproseHttpListenerServer server = new Hprose.Server.HproseHttpListenerServer(httpserver);
            Console.WriteLine("服务开始启动......");
            server.GlobalMethods.AddInstanceMethods(new BaiduOcrService.PicToText(), "PicToText");
            server.GlobalMethods.AddInstanceMethods(new TestService.StringModels());
            Console.WriteLine("服务地址：" + httpserver);
            server.IsCrossDomainEnabled = true;
            // With GET off, clients must call by POST.
            server.IsGetEnabled = false;
            try
            {
                server.Start();
            }
            catch
            {
                // The listener is closed before the start failure is rethrown.
                server.Close();
                throw;
            }
            // Blocks the main thread; pressing Enter ends the service.
            Console.ReadLine();
        }
    }
}
