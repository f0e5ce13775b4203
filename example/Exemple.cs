/*
 * Runs one Lotas job, named by the first command-line argument, with the remaining arguments
 * passed by position, and prints its result. The two helpers parse theme and status arguments from
 * enum names, and one importer instance serves both ePMSI jobs. Exit code 0 means the job ran, 1
 * means an error or an unreachable platform, and 2 means the job name was missing or unknown, in
 * which case the usage line is printed.
 */
using System;
using System.Linq;
using Quatevia.LotasBase.Domaine;
using Quatevia.LotasBase.Service;

namespace Quatevia.LotasBase.Exemple
{
    /// <summary>
    /// Exemple : lance un travail de la Lotas avec les arguments de la ligne de commande et affiche son résultat.
    /// </summary>
    public static class Exemple
    {
        public static int Main(string[] args)
        {
            // With no arguments this array is empty and FirstOrDefault below yields null, so no
            // case matches and the usage text is printed.
            string[] a = args.Skip(1).ToArray();
            ImporterSrv importeur = new ImporterSrv();
            try
            {
                // Too few arguments raise IndexOutOfRangeException, and a bad number or enum name
                // raises a parse exception; the catch below turns each of these into exit code 1.
                switch (args.FirstOrDefault())
                {
                    case "extension":
                        Console.WriteLine(Tools.GetFileExtensionTheme(Theme(a[0])));
                        return 0;
                    case "archive":
                        Console.WriteLine(Tools.EcrireArchiveEpop(a[0], a[1], a[2], a[3], Theme(a[4]), a[5], a[6], a[7]));
                        return 0;
                    case "sauvegarde":
                        Tools.EcrireSauvegarde(a[0], a[1], a[2], a[3], Theme(a[4]), a[5], a[6]);
                        Console.WriteLine("Sauvegarde écrite dans " + Properties.Settings.Default.RepertoireSauvegarde);
                        return 0;
                    case "transmission":
                        Tools.TransmissionArchive(a[0], a[1], Theme(a[2]));
                        return 0;
                    case "infos":
                        // False means the platform could not be reached, which is reported with
                        // exit code 1.
                        if (!importeur.ChargerInfoPMSI(a[0], int.Parse(a[1]), int.Parse(a[2]), Statut(a[3])))
                        {
                            Console.WriteLine("Plateforme injoignable.");
                            return 1;
                        }
                        Console.WriteLine("Archive : " + importeur.NomArchivePMSI + ", validation régionale : " + importeur.Region_validated);
                        Console.WriteLine("Signature : " + importeur.SignatureArchivePMSI);
                        return 0;
                    case "fichier":
                        Console.WriteLine(importeur.RecupereFichierValiderEPmsi(a[0], int.Parse(a[1]), int.Parse(a[2]), Statut(a[3]), a[4], a[5]));
                        return 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Erreur : " + e.Message);
                return 1;
            }
            Console.WriteLine("Travaux : extension theme | archive fichier finess date statut theme signature annee mois"
                + " | sauvegarde fichierXml fichierTxt finess date theme annee mois | transmission annee nomArchive theme"
                + " | infos finess annee periode statut | fichier finess annee periode statut champ dossierSauvegarde");
            return 2;
        }

        private static Tools.Theme Theme(string theme)
        {
            // Enum.Parse matches names case-sensitively and also accepts a numeric string.
            return (Tools.Theme)Enum.Parse(typeof(Tools.Theme), theme);
        }

        private static Statut Statut(string statut)
        {
            return (Statut)Enum.Parse(typeof(Statut), statut);
        }
    }
}
