/*
 * Reads a text resource embedded in the assembly and returns it as a string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ShareService.Services
{
    public class ResourceLoader
    {
        public static string Load(string templateName)
        {
            // For example, JoinCard.html becomes ShareService.Resources.JoinCard.html. Any name
            // not embedded under exactly that path throws below.
            string name = $"{nameof(ShareService)}.Resources.{templateName}";
            Stream stream = typeof(ResourceLoader).Assembly.GetManifestResourceStream(name);
            if (stream == null)
                throw new Exception($"Не удалось найти шаблон: {templateName}");

            using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("UTF-8")))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
