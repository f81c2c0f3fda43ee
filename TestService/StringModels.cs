/*
 * Two GetString overloads each print a console line and return fixed text; the named overload
 * appends its argument.
 */
using System;



namespace TestService
{
   public class StringModels
    {
        public string GetString()
        {
            Console.WriteLine(DateTime.Now.ToString() + "：" + "客户端连接成功！");
            return "连接成功";
        }
        public string GetString(string name)
        {
          
            Console.WriteLine("有参数方法被调用了");
            // A null name concatenates as empty text.
            return "测试数据" + name;
        }
    }
}
