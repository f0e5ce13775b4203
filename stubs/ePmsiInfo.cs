// Remplaçant de la partie informations de la bibliothèque cliente ePMSI (Quatevia.ePMSI.ePmsiInfo) :
// seuls les membres appelés par la Lotas. Les informations viennent de la plateforme de remplacement.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;

namespace Quatevia.ePMSI.ePmsiInfo
{
    /// <summary>
    /// Erreur de la recherche d'un fichier de sauvegarde.
    /// </summary>
    public class EPmsiInfoException : Exception
    {
        public enum CodErreur
        {
            repertoireNonTrouve, fichierNonTrouve, multiFilePattern, incoherenceDir
        }

        public EPmsiInfoException(CodErreur code, string message)
            : base(message)
        {
            this.CodeErreur = code;
        }

        public CodErreur CodeErreur { get; private set; }
    }

    public class ePmsiInfo
    {
        /// <summary>
        /// Clés connues des informations ePMSI.
        /// </summary>
        public enum EnumInfoPMSI
        {
            NOM_ARCHIVE, SIGNATURE_ARCHIVE
        }

        public static class EnumParamEpmsi
        {
            public enum ChampPMSI
            {
                PMSI_MCO
            }

            public enum StatutEtab
            {
                Actif_Cotise, Alimenation
            }
        }

        public class ParamInfoPMSI
        {
            public string Finess { get; set; }
            public int Annee { get; set; }
            public int Periode { get; set; }
            public EnumParamEpmsi.ChampPMSI ChampDuPMSI { get; set; }
            public EnumParamEpmsi.StatutEtab StatutEtablissement { get; set; }
        }

        /// <summary>
        /// Demande à la plateforme, au premier accès, les informations de l'établissement.
        /// </summary>
        public class GetInfoPMSI
        {
            private readonly ParamInfoPMSI parametres;
            private bool charge;
            private Hashtable infos;

            public GetInfoPMSI(ParamInfoPMSI parametres)
            {
                this.parametres = parametres;
            }

            public WebProxy ProxyParam { get; set; }

            /// <summary>
            /// Informations de l'établissement, null quand la plateforme n'en a pas.
            /// </summary>
            public Hashtable InfosPMSI
            {
                get
                {
                    this.Charger();
                    return this.infos;
                }
            }

            public string SignatureArchive
            {
                get
                {
                    this.Charger();
                    return this.infos == null ? null : this.infos[EnumInfoPMSI.SIGNATURE_ARCHIVE] as string;
                }
            }

            /// <summary>
            /// La plateforme répond une ligne CLE=valeur par information ; la clé est une EnumInfoPMSI quand elle en nomme une.
            /// </summary>
            private void Charger()
            {
                if (this.charge)
                {
                    return;
                }
                EPOPClientConfiguration configuration = new EPOPClientConfiguration();
                configuration.LoadFromFile();
                Basket basket = new Basket(string.Empty);
                ClientTransmitter.Connecter(basket, configuration);
                HttpWebRequest requete = basket.Transmitter.Requete("info?finess=" + Uri.EscapeDataString(this.parametres.Finess)
                    + "&annee=" + this.parametres.Annee + "&periode=" + this.parametres.Periode
                    + "&champ=" + this.parametres.ChampDuPMSI + "&statut=" + this.parametres.StatutEtablissement);
                requete.Proxy = this.ProxyParam;
                string reponse;
                try
                {
                    reponse = Transmitter.Lire(requete);
                }
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    reponse = null;
                }
                this.charge = true;
                if (reponse == null)
                {
                    return;
                }
                this.infos = new Hashtable();
                foreach (string ligne in reponse.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] morceaux = ligne.Split(new[] { '=' }, 2);
                    EnumInfoPMSI cle;
                    this.infos[Enum.TryParse(morceaux[0].Trim(), out cle) ? (object)cle : morceaux[0].Trim()] = morceaux.Length > 1 ? morceaux[1].Trim() : "";
                }
            }
        }

        /// <summary>
        /// Recherche d'un fichier de l'archive dans le dossier de sauvegarde.
        /// </summary>
        public class Archive
        {
            public string DossierSauvegarde { get; set; }
            public string RepertoireTmp { get; set; }

            /// <summary>
            /// Terminaisons des fichiers annexes de l'archive, écartés de la recherche.
            /// </summary>
            public string[] ExtensionsFiltrees { get; set; }

            /// <summary>
            /// Cherche le fichier nomArchive.* qui n'est pas un fichier annexe ; le fichier annexe nomArchive.archive.txt,
            /// quand il existe, doit contenir la signature de l'archive.
            /// </summary>
            public string SearchBackUpFile(string finess, string annee, string periode, string signature, string nomArchive)
            {
                if (!Directory.Exists(this.DossierSauvegarde))
                {
                    throw new EPmsiInfoException(EPmsiInfoException.CodErreur.repertoireNonTrouve, "Répertoire " + this.DossierSauvegarde + " introuvable.");
                }
                string[] fichiers = Directory.GetFiles(this.DossierSauvegarde, nomArchive + ".*")
                    .Where(f => !(this.ExtensionsFiltrees ?? new string[0]).Any(x => f.EndsWith(x, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (fichiers.Length == 0)
                {
                    throw new EPmsiInfoException(EPmsiInfoException.CodErreur.fichierNonTrouve, "Aucun fichier " + nomArchive + ".");
                }
                if (fichiers.Length > 1)
                {
                    throw new EPmsiInfoException(EPmsiInfoException.CodErreur.multiFilePattern, "Plusieurs fichiers " + nomArchive + ".");
                }
                string annexe = Path.Combine(this.DossierSauvegarde, nomArchive + ".archive.txt");
                if (File.Exists(annexe) && !File.ReadAllText(annexe).Contains(signature))
                {
                    throw new EPmsiInfoException(EPmsiInfoException.CodErreur.incoherenceDir, "La signature de " + annexe + " n'est pas " + signature + ".");
                }
                return fichiers[0];
            }
        }
    }
}
