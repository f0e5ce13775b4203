using System.Data;

namespace Quatevia.LotasBase.IDomaine
{
    /// <summary>
    /// Correspond aux champs d'un format; la source est la description en donnée texte.
    /// Le format dans l'onglet structure en faisant cela permet de transformer les données dans l'onglet structure en C#
    /// Le contrôle permet de contrôler les saisies
    /// </summary>
    public interface IChampFormat
    {
        string Nom { get; set; }
        /// <summary>
        /// Position and Longueur locate the field in the text line; no check here keeps fields from
        /// overlapping.
        /// </summary>
        int Position { get; set; }
        int Longueur { get; set; }
        /// <summary>
        /// le type des données à afficher pour les tests et les constantes
        /// </summary>
        DbType TypeDonnees { get; set; }  
        /// <summary>
        /// permet de faire les contrôles (notamment sur les rtf)
        /// </summary>
        string Controle { get; set; }
        /// <summary>
        /// l'objet qui va être l'objet source qui peut être modifié
        /// </summary>
        object Valeur { get; set; }  
    }
}
