namespace Quatevia.LotasBase.IDomaine
{
    /// <summary>
    /// Les types de champ PMSI
    /// </summary>
    public enum champPMSI
    {
        /// <summary>
        /// MCO is the default champPMSI value, so an unset Code reads as MCO.
        /// </summary>
        MCO,
        SSR,
        HAD
    }

    /// <summary>
    /// Permet de savoir à quel format appartient il dans les trois formats.
    /// </summary>
    public interface IChampPMSI
    {
        champPMSI Code { get; set; }  
    }
}
