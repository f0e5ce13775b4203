namespace Quatevia.LotasBase.Common
{
    /// <summary>
    /// Clés de configuration (appSettings) et extensions de fichier.
    /// </summary>
    public static class Constante
    {
        public const string repEpop = "repEpop";
        public const string repEpopTmp = "repEpopTmp";
        public const string xtn_zip = ".zip";
    }
}
