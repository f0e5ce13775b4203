namespace Quatevia.LotasBase.Domaine
{
    /// <summary>
    /// Le statut de l'exécution des requêtes
    /// </summary>
    public enum Statut
    { 
        /// <summary>
        /// Declared first, so Inactive is the enum's default value, taken by any unassigned Statut
        /// field.
        /// </summary>
        Inactive,
        Active
    }
}
