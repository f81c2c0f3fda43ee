/*
 * Turns a base64-encoded image into OCR result text by passing its bytes to the Baidu OCR client,
 * for either printed or handwritten text. Credentials come from app settings, and a shared counter
 * of successful recognitions is logged.
 */
using System;
using Newtonsoft.Json;
using Baidu.Aip.Ocr;
using System.Configuration;

namespace BaiduOcrService
{
    public class PicToText
    {
        string key = ConfigurationManager.AppSettings["key"].ToString();
        string value = ConfigurationManager.AppSettings["value"].ToString();

        /// <summary>
        /// Shared by all instances; starts at 1 so the logged number equals successes so far.
        /// </summary>
        static int count = 1;

        public PicToText()
        {
            Console.WriteLine("图文识别服务已启动");
        }

        public string PicTo(string base64)
        {
            // Decoding sits outside the try, so malformed base64 throws to the caller instead of
            // returning null.
            byte[] bytes = Convert.FromBase64String(base64);
            string temp = null;
            try
            {
                 temp = new Baidu.Aip.Ocr.Ocr(key, value).GeneralBasic(bytes).ToString();
                // Increment returns the new value, so subtracting 1 logs the old one: the first
                // success prints 1 and leaves count at 2.
                Console.WriteLine("第" + (Interlocked.Increment(ref count) - 1) + "次识别成功");
            }
            catch (Exception e)
            {
                Console.WriteLine("出现异常：" + e.Message);
                // Any recognition error is logged and reported as null.
                return null;
            }
            return temp;
            
        }

        public string HPicTo(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            string temp = null;
            try
            {
                 // Same flow as PicTo, but through the handwriting call, sharing the same counter.
                 temp = new Baidu.Aip.Ocr.Ocr(key, value).Handwriting(bytes).ToString();
                Console.WriteLine("第" + (Interlocked.Increment(ref count) - 1) + "次识别成功");
            }
            catch (Exception e)
            {
                Console.WriteLine("出现异常：" + e.Message);
                return null;
            }
            return temp;
        }


    }
}
