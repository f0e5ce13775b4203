using System.Collections.Generic;

namespace Quatevia.LotasBase.IDomaine
{
    /// <summary>
    /// Structure la description d'un format ; contient les champs.
    /// </summary>
    public interface IFormat
    {
        /// <summary>
        /// Le type de format : MCO HAD ou SSR
        /// </summary>
        IChampPMSI ChampPMSI { get; set; }       
        /// <summary>
        /// Contient une liste de champ : le nom le type le contrôle..
        /// </summary>
        List<IChampFormat> ChampFormat { get; set; }
    }
}
