namespace Quatevia.LotasBase.Common
{
    /// <summary>
    /// Textes et valeurs de la Lotas.
    /// </summary>
    public static class StringValue
    {
        /// <summary>
        /// Extensions des thèmes, sans point : l'archive se nomme finess.annee.mois.date.extension.zip.
        /// </summary>
        public const string xtn_AVC = "AVC";
        public const string xtn_CA = "CA";
        public const string xtn_DAN = "DAN";
        public const string xtn_DIA_RSF = "DIA_RSF";
        public const string xtn_DIA_RSS = "DIA_RSS";
        public const string xtn_DPA = "DPA";
        public const string xtn_OBE = "OBE";
        public const string xtn_PPHPP = "PPHPP";
        public const string xtn_RCP = "RCP";
        public const string xtn_ORTHO = "ORTHO";

        public const string epopApplicationCible = "LOTAS";
        public const string epopApplicationGeneratrice = "Quatevia.LotasBase ";
        public const string epopChampPMSI = "MCO";
        public const string epopArchiveID = "LOTAS";
        public const string epopDataFileName = "lotas.txt";
        public const string epopNbPartiesArchive = "1";
        public const string epopNumeroArchive = "1";

        public const string lblTransArchive = "Transmission de l'archive : ";
        public const string LbFicEpopEncours = "Fichier ";
        public const string lblFicEpopTrouve = " trouvé.";
        public const string LbEnvoiEPOk = "L'archive a été transmise à ePMSI.";
        public const string LbEnvoiEPKO = "La transmission de l'archive à ePMSI a échoué.";

        /// <summary>
        /// Motif de recherche des archives, suivi de l'extension du thème.
        /// </summary>
        public const string strPatternPartFile = "*";

        /// <summary>
        /// Séparateurs du nom de l'archive ePMSI, dont le deuxième morceau est la date de l'archive.
        /// </summary>
        public const string strInvicibleCharArray = "\t";

        /// <summary>
        /// Nom du statut définitif (Statut.Active).
        /// </summary>
        public const string EPOP_ARCHIVE_DEFINITIF = "Active";

        /// <summary>
        /// Texte d'une information ePMSI sur la validation régionale, et ses marques oui / non.
        /// </summary>
        public const string EPOP_INFO_PMSI_REGION = "Validation régionale";
        public const string EPOP_INFO_PMSI_REGION_OUI = "Oui";
        public const string EPOP_INFO_PMSI_REGION_NON = "Non";

        public const string EPOP_RETOUR_REPERTOIRE_FICHIER_INCORRECTE = "Le répertoire de sauvegarde ne correspond pas à l'archive ePMSI.";
        public const string EPOP_RETOUR_RECUP_ARCHIVE_IMPOSSIBLE = "La récupération de l'archive ePMSI est impossible.";
    }
}
