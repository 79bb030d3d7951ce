/*
 * Holds the two folders the program uses: a shared data folder under the common application data
 * folder, and the folder of this assembly. Instance stays null until Initialize runs, and each
 * Initialize replaces it.
 */
using System;
using System.IO;

namespace RallaLix.Model.utils
{
    public class Configuration
    {
        private static Configuration instance = null;
        private string applicationData;
        private string installDir;

        private Configuration(bool createDirs)
        {
            applicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorsaLor");
            installDir = Path.GetDirectoryName(typeof(Configuration).Assembly.Location);
            // The data folder is created only on request; with createDirs false the path is set,
            // but the folder may not exist.
            if (createDirs && !Directory.Exists(applicationData))
                Directory.CreateDirectory(applicationData);
        }

        public static void Initialize(bool createDirs)
        {
            instance = new Configuration(createDirs);
        }

        public static Configuration Instance
        {
            get { return instance; }
        }

        public string ApplicationData
        {
            get { return applicationData; }
        }

        public string InstallDir
        {
            get { return installDir; }
        }

        public LeafRegistryManager LeafRegistry
        {
            get { return LeafRegistryManager.Instance; }
        }
    }
}
