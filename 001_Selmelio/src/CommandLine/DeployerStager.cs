/*
 * Gathers the files a deployment ships into one ZipMaker built on the website context. Stage adds
 * the site's binaries first and stops if the bin folder is missing. It then adds the /js and
 * /files/css folders after regenerating minified output, the favicon, a generated allow-all
 * robots.txt and build.json. The owning Deployer later reads ZipMaker to copy everything to its
 * target, and log lines pass through it with a [Stager] prefix.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3;
using Selmelio.Module.WebConfig;
using Selmelio.Sitepages.CMS;
using System.IO;
using System.Linq;
using System;

namespace Selmelio.CommandLine
{
    internal class DeployerStager
    {
        /// <summary>
        /// Filled by Stage and the Add methods. ToFolderDeployer copies its contents into the
        /// target folder.
        /// </summary>
        public ZipMaker ZipMaker { get; }
        public Deployer Deployer { get; }
        public iWebsite WEBSITE { get { return Deployer.WEBSITE; } }

        public DeployerStager(Deployer deployer)
        {
            Deployer = deployer;
            ZipMaker = new ZipMaker(WEBSITE.CONTEXT);
        }

        public static string[] ValidFileTypes { get; } = new string[]
        {
                "js",
                "png",
                "jpg",
                "gif",
                "css",
                "dll",
                "pdb",
                "dic",
                "aspx",
                "xml",
                "map",
                "ttf",
                "woff",
                "woff2",
                "pdf",
                "eot",
                "template",
                "otf",
                "ico",

        };
        /// <summary>
        /// Compared with FileInfo.Extension, which includes the leading dot, so these entries carry
        /// the dot, unlike ValidFileTypes.
        /// </summary>
        private static readonly string[] ValidBinaryExtensions = new string[]
        {
            ".exe",
            ".config",
            ".rsp",
            ".dll",
            ".pdb",
        };

        private void Log(double pct, string text)
        {
            Deployer.Log(pct, "[Stager]" + text);
        }

        /// <summary>
        /// Only a binaries failure is reported; the later steps always run and their outcome is not
        /// checked.
        /// </summary>
        public bool Stage(out string errorMessage)
        {
            if (!StageBinaries(out errorMessage))
            {
                errorMessage = "error staging binaries because " + errorMessage;
                return false;
            }
            JSandCSS();
            AddFile("/favicon.ico");
            ZipMaker.AddTextFile("User-agent: *" + Environment.NewLine + "Allow: /", "/robots.txt");
            AddFile("/build.json");


            return true;
        }

        public void AddFolder(string publicSourceAndTargetPath)
        {
            ZipMaker.AddFolder(publicSourceAndTargetPath, publicSourceAndTargetPath);
        }
        public void AddFolder(string sourcePath, string targetPath)
        {
            ZipMaker.AddFolder(sourcePath, targetPath);
        }
        /// <summary>
        /// The same site-relative path is resolved to a local file for reading and reused as the
        /// path inside the package.
        /// </summary>
        public void AddFile(string publicSourceAndTargetPath)
        {
            ZipMaker.AddFile(WEBSITE.FILESYSTEM.castLocalFile(publicSourceAndTargetPath), publicSourceAndTargetPath);
        }
        public void AddFile(string sourcePath, string targetPath)
        {
            ZipMaker.AddFile(sourcePath, targetPath);
        }

        private bool StageBinaries(out string errorMessage)
        {

            DirectoryInfo dir = new DirectoryInfo(Path.Combine(WEBSITE.CONTEXT.ROOT, "bin"));
            if (dir.Exists is false)
            {
                errorMessage = "Binaries dir does not exist";
                return false;
            }

            StageBinaryDirectory(dir, "/bin");
            errorMessage = null;
            return true;

        }

        /// <summary>
        /// Mirrors the bin tree recursively, so bin\cronjob\x.exe is packaged as
        /// /bin/cronjob/x.exe. Files with other extensions are skipped at every level.
        /// </summary>
        private void StageBinaryDirectory(DirectoryInfo dir, string publicPath)
        {
            FileInfo[] files = dir
                .EnumerateFiles()
                .Where(f => ValidBinaryExtensions.Contains(f.Extension))
                .ToArray();

            foreach (var file in files)
            {
                ZipMaker.AddFile(file, publicPath + "/" + file.Name);
            }
            foreach (var subdir in dir.EnumerateDirectories())
            {
                StageBinaryDirectory(subdir, publicPath + "/" + subdir.Name);
            }
        }
        /// <summary>
        /// Minified files are written before the folders are added, so anything just generated is
        /// packaged as well.
        /// </summary>
        private void JSandCSS()
        {
            WEBSITE.PagesAPI().Pages.WriteMinifiedsIfNecessary();
            AddFolder("/js");
            AddFolder("/files/css");
        }
    }
}
