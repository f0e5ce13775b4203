// Remplaçant de la bibliothèque de compression Quatevia.Outils.ZipLib : seuls les membres appelés,
// qui confient le travail à System.IO.Compression.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Quatevia.Outils.ZipLib
{
    /// <summary>
    /// Construit un zip des fichiers ajoutés.
    /// </summary>
    public class QuateviaZipNetLib
    {
        private readonly List<string> fichiers = new List<string>();

        /// <summary>
        /// Chemin du zip à écrire.
        /// </summary>
        public string ZipFileName { get; set; }

        public void AddFileToZip(string fichier)
        {
            this.fichiers.Add(fichier);
        }

        /// <summary>
        /// Écrit le zip, en remplaçant celui qui existe déjà.
        /// </summary>
        public void Zip()
        {
            using (ZipArchive zip = new ZipArchive(File.Create(this.ZipFileName), ZipArchiveMode.Create))
            {
                foreach (string fichier in this.fichiers)
                {
                    zip.CreateEntryFromFile(fichier, Path.GetFileName(fichier));
                }
            }
        }
    }
}
