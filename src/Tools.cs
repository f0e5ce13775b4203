/*
 * Builds, saves and sends the zip archives handled by the ePOP client, one set per Lotas theme.
 * Each theme maps to a file-name extension that is added to every file name produced here. That is
 * how TransmissionArchive finds, by pattern, the archives EcrireArchiveEpop wrote and then parses
 * their names. EcrireArchiveEpop creates an archive in the working ePOP folder, and
 * EcrireSauvegarde zips the XML and text files into the backup folder. TransmissionArchive picks
 * the working archive whose year and timestamp match and passes it to the client transmitter.
 * Folder paths combine application settings with appSettings keys.
 */
using System;
using System.Windows.Forms;
using System.Configuration;

using Quatevia.ePMSI;
using Quatevia.Outils.ZipLib;
using Quatevia.LotasBase.Common;

namespace Quatevia.LotasBase
{
    public static class Tools
    {
        /// <summary>
        /// Each theme has its own file extension, obtained through GetFileExtensionTheme.
        /// </summary>
        public enum Theme
        {
            AVC, CA, DAN, DIA_RSF, DIA_RSS, DPA, OBE, PPHPP, RCP,ORTHO
        }

        /// <summary>
        /// récupère l'extension du fichier en fonction du thème.
        /// </summary>
        /// <param name="theme">Thème de la Lotas.</param>
        /// <returns>L'extension du fichier en fonction du thème.</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetFileExtensionTheme(Theme theme)
        {
            // Every declared theme has a case; the empty default is reached only by a value cast
            // from an integer outside the enum.
            switch (theme)
            {
                case Theme.OBE:
                    return StringValue.xtn_OBE;
                case Theme.AVC:
                    return StringValue.xtn_AVC;
                case Theme.CA:
                    return StringValue.xtn_CA;
                case Theme.PPHPP:
                    return StringValue.xtn_PPHPP;
                case Theme.DIA_RSF:
                    return StringValue.xtn_DIA_RSF;
                case Theme.DIA_RSS:
                    return StringValue.xtn_DIA_RSS;
                case Theme.RCP:
                    return StringValue.xtn_RCP;
                case Theme.DPA:
                    return StringValue.xtn_DPA;
                case Theme.DAN:
                    return StringValue.xtn_DAN;
                case Theme.ORTHO:
                    return StringValue.xtn_ORTHO;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Permet d'écrire l'archivedans le répertoire de travail.
        /// </summary>
        /// <param name="fichier">Fichier à inclure dans l'archive.</param>
        /// <param name="finess">Numéro finess de l'établissement</param>
        /// <param name="date">Date du Fih. Format : jjmmaaaahhmmss</param>
        /// <param name="statut">Statut de la Lotas.</param>
        /// <param name="theme">Thème de la Lotas.</param>
        /// <param name="signature">Signature de l'archive dans ePMSI</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string EcrireArchiveEpop(string fichier, string finess, string date, string statut, Theme theme, string signature, string annee, string mois)
        {
            try
            {
                // The archive folder and its temporary folder are created when absent. Each path
                // is RepertoireTravail followed by the appSettings value for its key.
                if (!System.IO.Directory.Exists(Properties.Settings.Default.RepertoireTravail + ConfigurationManager.AppSettings[Constante.repEpop]))
                {
                    System.IO.Directory.CreateDirectory(Properties.Settings.Default.RepertoireTravail + ConfigurationManager.AppSettings[Constante.repEpop]);
                }
                if (!System.IO.Directory.Exists(Properties.Settings.Default.RepertoireTravail + ConfigurationManager.AppSettings[Constante.repEpopTmp]))
                {
                    System.IO.Directory.CreateDirectory(Properties.Settings.Default.RepertoireTravail + ConfigurationManager.AppSettings[Constante.repEpopTmp]);
                }

                ePOPArchive archive = new ePOPArchive();
                string path = null;
                string nomFichier = null;

                // ajout du fichier principal composant l'archive
                archive.ajoutFichier(fichier);


                // construction du nom du fichier Archive
                path = Properties.Settings.Default.RepertoireTravail + ConfigurationManager.AppSettings[Constante.repEpop];
                // The name follows finess.annee.mois.date, then the theme extension and the zip
                // extension. TransmissionArchive relies on this order: after splitting on dots it
                // reads the year at position 1 and the timestamp at position 3.
                nomFichier = finess + "." + annee + "." + mois + "." + date + "."
                          + GetFileExtensionTheme(theme) + Constante.xtn_zip;
                LogManager.trace("Contenu du path : " + path + nomFichier);

                // chemin du fichier Archive
                archive.Annee = annee;
                archive.ApplicationCible = StringValue.epopApplicationCible;
                archive.ApplicationGeneratrice = StringValue.epopApplicationGeneratrice + Application.ProductVersion;
                archive.ArchiveFilePath = path + nomFichier;
                archive.ChampPMSI = StringValue.epopChampPMSI;
                archive.Statut = statut;
                archive.Finess = finess;
                archive.Periode = mois;
                archive.TypeArchive = StringValue.epopApplicationCible;
                // The tick count is concatenated as text with the constant suffix, so the
                // identifier changes from one call to the next.
                archive.ArchiveID = DateTime.Now.Ticks + StringValue.epopArchiveID;
                archive.DatafileName = StringValue.epopDataFileName;
                archive.Commentaire = "";
                archive.NbPartiesArchive = StringValue.epopNbPartiesArchive;
                archive.NumeroArchive = StringValue.epopNumeroArchive;
                archive.RepertoireTemporaire = Properties.Settings.Default.RepertoireTravail
                            + ConfigurationManager.AppSettings[Constante.repEpopTmp];
                archive.SignatureApplicationGeneratrice = signature;
                // génération de l'archive
                archive.construitArchive();
                // Returns the path the archive was told to write to. When any exception occurs,
                // the method returns an empty string instead, so callers must test for it.
                return path + nomFichier;
            }
            catch (Exception e)
            {
                new LotasException(e.Message, e.StackTrace, e, new System.Diagnostics.StackFrame().GetMethod().Name);
                return string.Empty;
            }
        }

        /// <summary>
        /// Permet d'écrire la sauvegarde du XML et du TQP
        /// </summary>
        /// <param name="fichierXml">fichier au format XML</param>
        /// <param name="fichierTxt">fichier au format TQP</param>
        /// <param name="finess">numéro FINESS de l'établissement</param>
        /// <param name="date">Date au format DDMMYYYhhmmss</param>
        /// <param name="theme">Thème de la Lotas</param>
        /// <param name="annee">Année de la Lotas</param>
        /// <param name="mois">Mois de la Lotas</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void EcrireSauvegarde(string fichierXml, string fichierTxt, string finess, string date,
            Theme theme, string annee, string mois)
        {
            try
            {
                // The backup folder is created when absent, so the zip can be written there
                // directly.
                if (!System.IO.Directory.Exists(Properties.Settings.Default.RepertoireSauvegarde))
                {
                    System.IO.Directory.CreateDirectory(Properties.Settings.Default.RepertoireSauvegarde);
                }

                QuateviaZipNetLib archive = new QuateviaZipNetLib();
                archive.AddFileToZip(fichierXml);
                archive.AddFileToZip(fichierTxt);
                // The backup name is finess.annee.mois followed by the date joined directly to the
                // theme extension, then the zip extension.
                archive.ZipFileName = Properties.Settings.Default.RepertoireSauvegarde
                                      + "\\" + finess + "." + annee + "." + mois + "." + date
                                      + GetFileExtensionTheme(theme) + Constante.xtn_zip;
                archive.Zip();
            }
            catch (Exception e)
            {
                // Unlike EcrireArchiveEpop, any failure here is thrown to the caller as a
                // LotasException.
                throw new LotasException(e.Message, e.StackTrace, e, new System.Diagnostics.StackFrame().GetMethod().Name);
            }
        }

        /// <summary>
        /// Permet de transmettre l'archive
        /// </summary>
        /// <param name="YearOfData">Année dobligation de recueil</param>
        /// <param name="NomArchive">Nom de l'archive</param>
        /// <param name="theme">Thème de la Lotas</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TransmissionArchive(string YearOfData, string NomArchive, Theme theme)
        {
            try
            {
                LogManager.trace(StringValue.lblTransArchive + NomArchive);
                // Lists the working ePOP folder with the part-file pattern plus this theme's
                // extension, so only archives of this theme are candidates.
                string[] Fichiers = System.IO.Directory.GetFiles(Properties.Settings.Default.RepertoireTravail +
                                    ConfigurationManager.AppSettings[Constante.repEpop],
                                    StringValue.strPatternPartFile + GetFileExtensionTheme(theme) + Constante.xtn_zip);

                // Stays empty when no file matches, which later stops the method before any
                // transmission.
                string ChmAbs = string.Empty;
                foreach (string currentFile in Fichiers)
                {
                    // A name that has too few dot parts or a stamp that is too short or not
                    // numeric throws here and is skipped by the empty catch below. A NomArchive
                    // with no second piece is skipped the same way.
                    try
                    {
                        // The folder prefix is removed before splitting on dots. For names built
                        // by EcrireArchiveEpop, element 1 is the year and element 3 starts with
                        // the 14-character stamp ddMMyyyyHHmmss.
                        string[] Split = currentFile.Replace(Properties.Settings.Default.RepertoireTravail +
                                        ConfigurationManager.AppSettings[Constante.repEpop], "").Split(new char[] { '.' });
                        string ts = Split[3].Substring(0, 14);

                        if (Split[1] == YearOfData)
                        {
                            // Characters 0-1 of the stamp give the day, 2-3 the month, 4-7 the
                            // year, 8-9 the hour, 10-11 the minute and 12-13 the second.
                            DateTime Temps = new DateTime(
                                Convert.ToInt32(ts.Substring(4, 4)),
                                Convert.ToInt32(ts.Substring(2, 2)),
                                Convert.ToInt32(ts.Substring(0, 2)),
                                Convert.ToInt32(ts.Substring(8, 2)),
                                Convert.ToInt32(ts.Substring(10, 2)),
                                Convert.ToInt32(ts.Substring(12, 2)));

                            Console.WriteLine(Convert.ToDateTime(NomArchive.Split(StringValue.strInvicibleCharArray.ToCharArray())[1].Trim()));
                            Console.WriteLine(Temps);
                            // NomArchive is split on the characters of strInvicibleCharArray, and
                            // its second piece, trimmed, is parsed as a date. A file is chosen
                            // only when both times are equal to the second, and the first such
                            // file ends the search.
                            if (Temps.CompareTo(Convert.ToDateTime(NomArchive.Split(StringValue.strInvicibleCharArray.ToCharArray())[1].Trim())) == 0)
                            {
                                LogManager.trace(StringValue.LbFicEpopEncours + currentFile + StringValue.lblFicEpopTrouve);
                                ChmAbs = currentFile;
                                break;
                            }
                        }
                    }
                    catch
                    {}
                }

                // When nothing matched, the method ends quietly without contacting the client.
                if (ChmAbs == string.Empty)
                {
                    return;
                }

                // Appel du service EPOP Client pour transmettre l'archive
                EPOPClientConfiguration epopclientcfg = new EPOPClientConfiguration();
                epopclientcfg.LoadFromFile();

                Basket basket = new Basket(string.Empty);
                // The basket holds only the one matched archive.
                basket.AddFile(ChmAbs);

                // The transmitter's result is only logged; a failed send is not reported to the
                // caller.
                if (ClientTransmitter.TransmitBasket(basket, epopclientcfg))
                {
                    LogManager.trace(StringValue.LbEnvoiEPOk);
                }
                else
                {
                    LogManager.trace(StringValue.LbEnvoiEPKO);
                }
            }
            catch
            {
                // Rethrows the original exception unchanged, keeping its stack trace.
                throw;
            }
        }
    }
}
