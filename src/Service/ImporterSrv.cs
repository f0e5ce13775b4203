/*
 * Fetches ePMSI platform information for a facility and period, then uses it to locate the
 * regionalisation file that the platform validated. ChargerInfoPMSI connects using the client
 * configuration. It then stores the returned info table, archive signature, archive name and a
 * region flag in instance fields. The guarded properties expose those fields and throw when they
 * are empty, so ChargerInfoPMSI must have run on the same instance before they are read.
 * RecupereFichierValiderEPmsi chains the two steps: it loads the information, searches the backup
 * folder for the matching archive and returns either a path or an error text.
 */
namespace Quatevia.LotasBase.Service
{
    using Quatevia.ePMSI;
    using Quatevia.ePMSI.ePmsiInfo;
    using Quatevia.LotasBase.Common;
    using Quatevia.LotasBase.Domaine;
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Diagnostics;

    public class ImporterSrv
    {
        /// <summary>
        /// Working-folder prefix; RecupereFichierValiderEPmsi appends the appSettings value for
        /// repEpopTmp to it to build the archive's temporary folder.
        /// </summary>
        private string cheminRepTrav;
        /// <summary>
        /// Empty until ChargerInfoPMSI runs. It then holds EPOP_INFO_PMSI_REGION_OUI or
        /// EPOP_INFO_PMSI_REGION_NON, or stays empty when no info value mentions the region.
        /// </summary>
        private string region_validated;
        /// <summary>
        /// Archive name read from the info table, or the literal "Archive" when the table has no
        /// NOM_ARCHIVE entry.
        /// </summary>
        private string nomMonoArchive;
        /// <summary>
        /// Info table from the last ChargerInfoPMSI call; it is replaced on each call and may end
        /// up null when the platform returns none.
        /// </summary>
        private Hashtable monoInfoPMSI;
        private string monoSignature;

        public string RepTrav
        {
            get
            {
                return this.cheminRepTrav;
            }
            set
            {
                this.cheminRepTrav = value;
            }
        }

        public string Region_validated
        {
            get
            {
                // Throws when read before ChargerInfoPMSI, and also after a load in which no info
                // value carried the region marker.
                if (string.IsNullOrEmpty(this.region_validated))
                {
                    throw new Exception("Impossible de lancer la validation locale. Il faut au préalable obtenir des informations ePMSI");
                }
                return this.region_validated;
            }
        }

        public string NomArchivePMSI
        {
            get
            {
                if (string.IsNullOrEmpty(this.nomMonoArchive))
                {
                    throw new Exception("Impossible de lancer la validation locale. Il faut au préalable obtenir des informations ePMSI");
                }
                return this.nomMonoArchive;
            }
        }

        public Hashtable InfoPMSI
        {
            get
            {
                return this.monoInfoPMSI;
            }
            set
            {
                this.monoInfoPMSI = value;
            }
        }

        public string SignatureArchivePMSI
        {
            get
            {
                // The signature is stored as the platform gave it, so an empty signature makes
                // this getter throw even after a successful load.
                if (string.IsNullOrEmpty(this.monoSignature))
                {
                    throw new Exception("Impossible de lancer la validation locale. Il faut au préalable obtenir des informations ePMSI");
                }
                return this.monoSignature;
            }
        }

        /// <summary>
        /// Permet de récupérer les informations ePMSI.
        /// </summary>
        /// <param name="finess">Numéro finess de l'établissement.</param>
        /// <param name="annee">Année du FIH.</param>
        /// <param name="periode">Période du FIH.</param>
        /// <param name="statut">Statut de la Lotas.</param>
        /// <returns>Validé ou non</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ChargerInfoPMSI(string finess, int annee, int periode, Statut statut)
        {
            // A failed connection produces false; every other failure is wrapped in a
            // LotasException that carries this method's name.
            try
            {
                LogManager.trace("Import des informations ePMSI...");
                ePmsiInfo.ParamInfoPMSI paramInfoPMSI = new ePmsiInfo.ParamInfoPMSI();
                // Initialisation de la hashtable
                this.InfoPMSI = new Hashtable();
                paramInfoPMSI.Annee = annee;
                paramInfoPMSI.Finess = finess;
                paramInfoPMSI.Periode = periode;
                // The PMSI field is always MCO, whatever the caller passes.
                paramInfoPMSI.ChampDuPMSI = ePmsiInfo.EnumParamEpmsi.ChampPMSI.PMSI_MCO;
                // The status is compared through its string form: only a status equal to
                // EPOP_ARCHIVE_DEFINITIF selects Actif_Cotise, and any other status selects
                // Alimenation.
                if (statut.ToString() == StringValue.EPOP_ARCHIVE_DEFINITIF)
                {
                    paramInfoPMSI.StatutEtablissement = ePmsiInfo.EnumParamEpmsi.StatutEtab.Actif_Cotise;
                }
                else
                {
                    paramInfoPMSI.StatutEtablissement = ePmsiInfo.EnumParamEpmsi.StatutEtab.Alimenation;
                }

                ePmsiInfo.GetInfoPMSI getInfo;
                // The request object is built before the connection test. The proxy is attached to
                // it afterwards, and only when the configuration enables one.
                getInfo = new ePmsiInfo.GetInfoPMSI(paramInfoPMSI);

                EPOPClientConfiguration epopclientcfg = new EPOPClientConfiguration();
                // These client settings decide both the connection mode below and whether the
                // request uses a proxy.
                epopclientcfg.LoadFromFile();

                Basket basket = new Basket(string.Empty);

                try
                {
                    // Direct mode connects to the ePMSI URL with an optional proxy and proxy
                    // credentials. Otherwise the basket goes through the EPOP server address and
                    // port, with the encryption flag.
                    if (epopclientcfg.DirectConnect)
                    {
                        basket.Connect(epopclientcfg.EpmsiURL
                                      , epopclientcfg.EpmsiUser
                                      , epopclientcfg.EpmsiPassword
                                      , epopclientcfg.UseProxy
                                      , epopclientcfg.ProxyHost
                                      , epopclientcfg.ProxyPort
                                      , epopclientcfg.UseProxyAutentification
                                      , epopclientcfg.ProxyUser
                                      , epopclientcfg.ProxyPassword
                                      );
                    }
                    else
                    {
                        basket.Connect(epopclientcfg.EpopServerIP
                                      , epopclientcfg.EpopServerPort
                                      , epopclientcfg.EpmsiUser
                                      , epopclientcfg.EpmsiPassword
                                      , epopclientcfg.EncryptTransmission
                                      );
                    }
                    // TestURL checks that the link is usable. Any exception from connecting or
                    // testing is logged and becomes a false result instead of being thrown.
                    basket.Transmitter.TestURL();
                    LogManager.trace("Connexion effecutée.");
                }
                catch (Exception e)
                {
                    LogManager.trace("Connexion impossible : " + e.Message);
                    return false;
                }

                if (epopclientcfg.UseProxy)
                {
                    getInfo.ProxyParam = Quatevia.ePMSI.Tools.Library.CreateProxy(epopclientcfg.UseProxy, epopclientcfg.ProxyHost, epopclientcfg.ProxyPort
                                , epopclientcfg.UseProxyAutentification, epopclientcfg.ProxyUser, epopclientcfg.ProxyPassword);
                    LogManager.trace("Configuration d'un proxy : " + getInfo.ProxyParam.Address.AbsoluteUri);
                }

                // Numbers the logged entries starting at 1.
                int i = 1;
                LogManager.trace("Informations ePMSI :");

                if (getInfo.InfosPMSI != null)
                {
                    foreach (DictionaryEntry info in getInfo.InfosPMSI)
                    {
                        LogManager.trace("Info " + i + " " + info.Key.ToString() + " : " + info.Value.ToString());
                        i++;
                    }
                }
                else
                {
                    LogManager.trace("Aucune information ePMSI !");
                }

                // Récupération des information Archive
                InfoPMSI = getInfo.InfosPMSI;
                this.monoSignature = getInfo.SignatureArchive;
                this.nomMonoArchive = string.Empty;
                // The fallback name "Archive" is what RecupereFichierValiderEPmsi reads as no
                // archive being named.
                if ((InfoPMSI != null) && InfoPMSI.Contains(ePmsiInfo.EnumInfoPMSI.NOM_ARCHIVE))
                {
                    this.nomMonoArchive = InfoPMSI[ePmsiInfo.EnumInfoPMSI.NOM_ARCHIVE].ToString();
                }
                else
                {
                    this.nomMonoArchive = "Archive";
                }

                // Récupération des informations Région
                this.region_validated = string.Empty;
                // Every entry whose value contains the region marker overwrites the flag, so the
                // last matching entry wins. For example, if the first matching value contains
                // EPOP_INFO_PMSI_REGION_OUI and the second does not, the flag ends as NON. A null
                // table gives NON, while a non-null table with no match leaves the flag empty.
                if (InfoPMSI != null)
                {
                    foreach (DictionaryEntry info in this.InfoPMSI)
                    {
                        if (info.Value.ToString().Contains(StringValue.EPOP_INFO_PMSI_REGION))
                        {
                            this.region_validated = info.Value.ToString().Contains(StringValue.EPOP_INFO_PMSI_REGION_OUI) ? StringValue.EPOP_INFO_PMSI_REGION_OUI : StringValue.EPOP_INFO_PMSI_REGION_NON;
                        }
                    }
                }
                else
                {
                    this.region_validated = StringValue.EPOP_INFO_PMSI_REGION_NON;
                }
                LogManager.trace("Fin de l'import des informations ePMSI.");
                return true;
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception.
                throw new LotasException(e.Message, e.StackTrace, e, new StackFrame().GetMethod().Name);
            }
        }

        /// <summary>
        /// Permet de récupérer le fichier de régionalisation validé par ePMSI;
        /// </summary>
        /// <returns>Chemin vers le fichier récupéré</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string RecupereFichierValiderEPmsi(string finess, int annee, int periode, Statut statut, string champpmsi, string dossiersauvegarde)
        {

            // Returns one of three kinds of string: the located file path, an empty string when
            // the platform named no archive, or a readable message when the archive search raises
            // an EPmsiInfoException. Other failures surface as a LotasException.
            LogManager.trace("Récupération du fichier de réqionalisation validé...");

            ePmsiInfo.Archive archiveEPMSI = null;
            string epmsiArchiveName = "";

            try
            {
                // Fills this instance's fields. A false result becomes a LotasException, which the
                // outer handler then wraps once more.
                if (!this.ChargerInfoPMSI(finess, annee, periode, statut))
                {
                    throw new LotasException("Vos informations ePMSI sont incorrectes", string.Empty, null, new StackFrame().GetMethod().Name);
                }

                // "Archive" is the fallback of the archive name when the platform gave none.
                if (NomArchivePMSI == "Archive")
                {
                    // This return happens before any archive object is built, so the empty result
                    // skips the final emptiness check that would otherwise throw.
                    LogManager.trace("Pas de signature ePMSI.");
                    LogManager.trace("Fin de la récupération du fichier de réqionalisation validé.");
                    return epmsiArchiveName;
                }

                // Objet archive
                archiveEPMSI = new ePmsiInfo.Archive();

                // Configuration du répertoire de sauvegarde
                archiveEPMSI.DossierSauvegarde = dossiersauvegarde;

                // Configuration du répertoire temporaire
                archiveEPMSI.RepertoireTmp = RepTrav + ConfigurationManager.AppSettings[Constante.repEpopTmp];

                // Reading SignatureArchivePMSI, NomArchivePMSI or Region_validated inside this
                // block throws a plain Exception when the loaded value is empty. The general
                // handler below wraps that exception.
                try
                {
                    // Configuration du filtre de recherche sur terminaison .txt, .xml
                    string[] filtreExtensions = new string[] { ".xml.txt", ".idf.txt", ".archive.txt", ".anonyme.txt" };
                    // Only backup files ending with one of these four suffixes are considered by
                    // the search.
                    archiveEPMSI.ExtensionsFiltrees = filtreExtensions;

                    // Recherche du fichier sur disque pour un type d'archive donné
                    // [cas pour les archives envoyées en mode aperçu local] 
                    // et qui correspodent à la dernière archive transmise au serveur
                    epmsiArchiveName = archiveEPMSI.SearchBackUpFile(finess, annee.ToString(), periode.ToString(),
                                                                     SignatureArchivePMSI, NomArchivePMSI);

                    // When the region is not validated, the search result is replaced by a fixed
                    // path whether or not a file was found. For an archive named N it becomes
                    // DossierSauvegarde\N_anonyme.txt.
                    if (Region_validated != StringValue.EPOP_INFO_PMSI_REGION_OUI)
                    {
                        epmsiArchiveName = archiveEPMSI.DossierSauvegarde + "\\" + NomArchivePMSI + "_anonyme.txt";
                    }
                }
                //catch de l'exception en cas de non récupération du fichier validé
                catch (Quatevia.ePMSI.ePmsiInfo.EPmsiInfoException epmsiexp)
                {
                    // Each error code from the archive search maps to a message that is returned
                    // as the method result rather than thrown.
                    string errpmsi = "";

                    if (epmsiexp.CodeErreur == Quatevia.ePMSI.ePmsiInfo.EPmsiInfoException.CodErreur.incoherenceDir)
                    {
                        errpmsi = StringValue.EPOP_RETOUR_REPERTOIRE_FICHIER_INCORRECTE;
                    }
                    else if (epmsiexp.CodeErreur == Quatevia.ePMSI.ePmsiInfo.EPmsiInfoException.CodErreur.fichierNonTrouve)
                    {
                        errpmsi = "Le fichier " + NomArchivePMSI + " n'a pas été retrouvé sur disque dans le répertoire de sauvegarde " + Environment.NewLine +
                              "ou bien le fichier " + NomArchivePMSI + " ne fait pas partie du lot envoyé par EPMSI.";
                    }
                    else if (epmsiexp.CodeErreur == Quatevia.ePMSI.ePmsiInfo.EPmsiInfoException.CodErreur.multiFilePattern ||
                             epmsiexp.CodeErreur == Quatevia.ePMSI.ePmsiInfo.EPmsiInfoException.CodErreur.repertoireNonTrouve)
                    {
                        if (NomArchivePMSI != string.Empty)
                        {
                            errpmsi = "Le fichier de correspondance (" + NomArchivePMSI + ") n'a pas été retrouvé sur disque dans le répertoire de sauvegarde ";
                        }
                        else
                        {
                            errpmsi = StringValue.EPOP_RETOUR_RECUP_ARCHIVE_IMPOSSIBLE;
                        }
                    }
                    else
                    {
                        // Any other error code falls back to a generic message that includes the
                        // library's own text.
                        errpmsi = "La récupération des informations ePMSI a échouée pour la raison suivante." + Environment.NewLine + epmsiexp.Message;
                    }

                    LogManager.trace("Fin de la récupération du fichier de réqionalisation validé.");
                    return errpmsi;
                }
                catch (Exception exception)
                {
                    // This LotasException is caught again by the outer handler, so the caller
                    // receives it wrapped a second time.
                    throw new LotasException(exception.Message, exception.StackTrace, exception, new StackFrame().GetMethod().Name);
                }

                // The name can only be empty here when the search returned nothing and the region
                // flag is OUI; that case becomes an exception.
                if (string.IsNullOrEmpty(epmsiArchiveName))
                {
                    throw new Exception(StringValue.EPOP_RETOUR_RECUP_ARCHIVE_IMPOSSIBLE);
                }
                else
                {
                    LogManager.trace("Fin de la récupération du fichier de réqionalisation validé.");
                }
            }
            catch (Exception exception)
            {
                throw new LotasException(exception.Message, exception.StackTrace, exception, new StackFrame().GetMethod().Name);
            }
            return epmsiArchiveName;
        }
    }
}
