using System;
using System.IO;
using LormeRia.AppConfiguration;
using LormeRia.Models;

namespace LormeRia.Tests
{
    /// <summary>
    /// A fresh local templates folder for LocalTemplates: the sample templates of stubs/Templates
    /// plus a copy of Basic Cleanup under another file name, so its id is taken twice. Every test
    /// that reaches LocalTemplates reads Folder first.
    /// </summary>
    internal static class TestData
    {
        public static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");

        public static readonly string Folder = CreateFolder();

        public static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LormeRiaTests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string CreateFolder()
        {
            string folder = NewTempFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(Stubs, "Templates")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(Stubs, "Templates", "Obrotro_Basic_Cleanup.xml"), Path.Combine(folder, "Copy_Of_Basic_Cleanup.xml"));

            AppConfig.LocalTemplatesDir = folder;
            LocalTemplates.Instance.GetMetaDataList(true);
            return folder;
        }
    }
}
